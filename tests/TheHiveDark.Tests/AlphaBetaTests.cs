/*
 * Checks the AlphaBeta engine through the text commands on a handler built by CommandTests:
 * bestmove finds a win in one, a search leaves the game string, hash and valid moves unchanged,
 * and AI players move on their own after play and newgame and in a simulation.
 */
using Core;
using Xunit;

public class AlphaBetaTests
{
    [Fact]
    public void BestMoveFindsTheWinningMove()
    {
        UHPMessageHandler handler = CommandTests.Start();
        CommandTests.Run(handler, "newgame " + EngineTests.WinInOne);
        // The first output line is the move; "ok" follows it.
        string move = CommandTests.Run(handler, "bestmove depth 1").Split(Environment.NewLine)[0];
        // play answers with the GameString, whose second field is the BoardState.
        Assert.Contains(";WhiteWins;", CommandTests.Run(handler, "play " + move));
    }

    [Fact]
    public void SearchLeavesTheGameAsItFoundIt()
    {
        UHPMessageHandler handler = CommandTests.Start();
        CommandTests.Run(handler, "newgame Base;InProgress;White[4];wS1;bS1 wS1-;wQ -wS1;bQ bS1-;wA1 /wQ;bA1 bQ/");
        GameState gameState = handler.GetGameState();
        string gameString = Engine.GetGameString(gameState);
        // The hash is compared too, since every move played during the search must be undone
        // exactly.
        ulong hash = gameState.Hash;
        string validMoves = CommandTests.Run(handler, "validmoves");

        string move = CommandTests.Run(handler, "bestmove").Split(Environment.NewLine)[0];

        // Splitting on ';' and newline characters makes the move match a whole entry.
        Assert.Contains(move, validMoves.Split(';', '\n', '\r'));
        Assert.Equal(gameString, Engine.GetGameString(gameState));
        Assert.Equal(hash, gameState.Hash);
        Assert.Equal(validMoves, CommandTests.Run(handler, "validmoves"));
    }

    [Fact]
    public void AIPlayersMoveByThemselves()
    {
        // Black's AI answers each human move
        UHPMessageHandler handler = CommandTests.Start(new GameSettings { BlackStrategy = Strategies.AlphaBeta });
        Assert.Contains(";White[2];wS1;bS1 ", CommandTests.Run(handler, "play wS1"));

        // White's AI opens the game, and its move can't be taken back
        handler = CommandTests.Start(new GameSettings { WhiteStrategy = Strategies.AlphaBeta });
        // After newgame, White's AI has already moved, and undoing that move fails with this
        // error.
        Assert.Contains("err Can not undo move of the opponent!", CommandTests.Run(handler, "newgame|undo"));

        // or answers once a given history is replayed
        Assert.Contains(";Black[2];wA1;bA1 wA1-;w", CommandTests.Run(handler, "newgame Base;InProgress;White[2];wA1;bA1 wA1-"));

        // Both AI play a whole game in the simulation, which is saved
        handler = CommandTests.Start(new GameSettings { WhiteStrategy = Strategies.AlphaBeta, BlackStrategy = Strategies.AlphaBeta });
        // The earlier save is removed so the read below sees this run's file.
        if (Directory.Exists("SaveFiles"))
        {
            File.Delete(Path.Combine("SaveFiles", "Game[0]_AlphaBetavsAlphaBeta"));
        }
        Assert.Contains("Finished experiment 0", CommandTests.Run(handler, "runsim"));
        Assert.Matches("^Base;(WhiteWins|BlackWins|Draw);", File.ReadAllText(Path.Combine("SaveFiles", "Game[0]_AlphaBetavsAlphaBeta")));
    }
}
