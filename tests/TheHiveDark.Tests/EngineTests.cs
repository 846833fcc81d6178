/*
 * Exercises the rules engine through game strings. Each test loads a game from a ';'-separated
 * string, then checks the moves the engine offers, where pieces end up, and the board state. Moves
 * are played and undone on the same GameState, so each undo reverses the latest move still in
 * place. Destinations are compared as "q,r" text built from the engine's hex coordinates.
 */
using Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
    // Queens and Spiders in a line: wQ(-1,0) wS1(0,0) bS1(1,0) bQ(2,0), White to move
    private const string Line = "Base;InProgress;White[3];wS1;bS1 wS1-;wQ -wS1;bQ bS1-";

    // Black's Queen surrounded but for (2,-1), which White's Ant reaches with "wA1 bS1/"
    public const string WinInOne = "Base;InProgress;White[7];wS1;bS1 wS1-;wQ -wS1;bQ bS1-;wA1 -wQ;bA1 bQ-;wS2 /wQ;bA2 bQ/;wG1 /wS2;bA3 bQ\\;wG2 /wG1;bG1 /bQ";

    /// <summary>
    /// Each call builds a new engine with default settings and loads the game one ';'-separated
    /// token at a time, such as "Base", "InProgress", "White[3]" and then each move.
    /// </summary>
    private static GameState Start(string gameString)
    {
        var engine = new Engine(new GameSettings());
        engine.CreateNewGame(gameString.Split(';'));
        return engine.GetGameState();
    }

    /// <summary>
    /// Split() with no arguments splits on whitespace, so "bS1 wS1-" becomes the moving piece and
    /// its placement relative to wS1.
    /// </summary>
    private static Move Parse(string moveString) => Move.NormalizeString(moveString.Split());

    /// <summary>
    /// A move with no reference piece, like the opening placement, lands at the origin. Otherwise
    /// it lands on the reference piece's neighbour in the move's direction: with wS1 at (0,0), "bS1
    /// wS1-" gives (1,0).
    /// </summary>
    private static HexCoord Destination(GameState gameState, Move move) =>
        move.End == Piece.NullPiece ? new HexCoord(0, 0) : Engine.GetPiecePosition(gameState, move.End).GetNeighbour((int)move.Direction);

    /// <summary>
    /// Distinct merges moves that name different neighbours as the reference but land on the same
    /// cell.
    /// </summary>
    private static List<HexCoord> Destinations(GameState gameState, Piece piece) =>
        Engine.GetValidMoves(gameState).Where(move => move.Start == piece).Select(move => Destination(gameState, move)).Distinct().ToList();

    [Fact]
    public void Placements_FirstMovesThenOnlyBesideOwnPieces()
    {
        GameState gameState = Start("Base");
        Assert.Equal("wS1;wB1;wG1;wA1", string.Join(';', Engine.GetValidMoves(gameState)));
        Assert.Throws<InvalidOperationException>(() => Engine.PlayMove(gameState, Parse("wQ")));

        // Black's first piece goes beside White's, the Queen not yet
        Engine.PlayMove(gameState, Parse("wS1"));
        List<Move> blackMoves = Engine.GetValidMoves(gameState);
        // 24 fits the six cells around wS1 times the four piece kinds other than the Queen.
        Assert.Equal(24, blackMoves.Count);
        Assert.All(blackMoves, move => Assert.True(move.End == Piece.wS1 && Enums.GetPieceType(move.Start) != PieceType.QueenBee));

        // Later no piece is placed next to an enemy piece
        Engine.PlayMove(gameState, Parse("bS1 wS1-"));
        // (1,0) is bS1's cell, so no offered destination may touch it.
        Assert.All(Engine.GetValidMoves(gameState), move =>
            Assert.DoesNotContain(new HexCoord(1, 0), Destination(gameState, move).GetNeighbours()));
        Assert.Throws<InvalidOperationException>(() => Engine.PlayMove(gameState, Parse("wQ wS1/")));
        Assert.Throws<InvalidOperationException>(() => Engine.PlayMove(gameState, Parse("bQ bS1-")));
    }

    [Fact]
    public void QueenMustBePlacedByTheFourthTurn()
    {
        // This is White's fourth turn with three pieces down and no Queen, so every valid move
        // places the Queen.
        GameState gameState = Start("Base;InProgress;White[4];wS1;bS1 wS1-;wS2 -wS1;bS2 bS1-;wB1 -wS2;bB1 bS2-");
        Assert.All(Engine.GetValidMoves(gameState), move => Assert.Equal(Piece.wQ, move.Start));
        Assert.Throws<InvalidOperationException>(() => Engine.PlayMove(gameState, Parse("wA1 -wB1")));
    }

    [Fact]
    public void MoveSplittingTheHiveIsRefused()
    {
        GameState gameState = Start(Line);
        // In Line, wS1 is the only link between wQ and the black pieces, so lifting it would split
        // the hive.
        Assert.Empty(Destinations(gameState, Piece.wS1));
        Assert.Throws<InvalidOperationException>(() => Engine.PlayMove(gameState, Parse("wS1 \\wQ")));
    }

    [Theory]
    [InlineData(Line, Piece.wQ, "-1,1 0,-1")]
    [InlineData(Line + ";wB1 -wQ;bB1 bQ-", Piece.wB1, "-1,-1 -1,0 -2,1")]
    [InlineData(Line + ";wG1 -wQ;bB1 bQ-", Piece.wG1, "4,0")]
    [InlineData(Line + ";wS2 -wQ;bB1 bQ-", Piece.wS2, "0,1 1,-1")]
    [InlineData("Base;InProgress;Black[6];wA1;bS1 /wA1;wA2 wA1/;bB1 /bS1;wA3 wA2-;bS2 \\bB1;wQ \\wA2;bQ -bB1;wA3 /wQ;bG1 -bS2;wB1 -wA3", Piece.bS2, "-1,-2 -2,-1 -3,0 -4,1")]
    [InlineData(Line + ";wA1 -wQ;bB1 bQ-", Piece.wA1, "-1,-1 -1,1 -2,1 0,-1 0,1 1,-1 1,1 2,-1 2,1 3,-1 3,1 4,-1 4,0")]
    public void EachPieceMovesByItsRule(string gameString, Piece piece, string expected)
    {
        GameState gameState = Start(gameString);
        List<HexCoord> destinations = Destinations(gameState, piece);
        // Cells are compared as ordinal-sorted "q,r" strings, so "-1,1" sorts before "0,-1"
        // because '-' comes before the digits.
        Assert.Equal(expected, string.Join(' ', destinations.Select(coord => $"{coord.Q},{coord.R}").Order(StringComparer.Ordinal)));

        // The move goes where it was shown, the Beetle climbing on top of the Queen
        foreach (Move move in Engine.GetValidMoves(gameState).Where(move => move.Start == piece))
        {
            // Rebuilding the move from its own string also checks that ToString and parsing agree.
            Engine.PlayMove(gameState, Parse(move.ToString()));
            Assert.Equal(Destination(gameState, move), Engine.GetPiecePosition(gameState, piece));
            Assert.Equal(piece, Engine.GetTopPieceAtPosition(gameState, Engine.GetPiecePosition(gameState, piece)));
            // Undoing before the next candidate lets every move start from the same position.
            Engine.UndoLastMove(gameState);
        }
    }

    [Fact]
    public void BeetleOnTopPinsThePieceBelow()
    {
        // "wB1 wQ" has no direction, so the Beetle climbs onto the Queen at (-1,0), making a stack
        // of two.
        GameState gameState = Start(Line + ";wB1 -wQ;bB1 bQ-;wB1 wQ;bB1 bQ");
        Assert.Equal(2, Engine.GetStackCountAt(gameState, new HexCoord(-1, 0)));
        Assert.Empty(Destinations(gameState, Piece.wQ));
        Assert.Throws<InvalidOperationException>(() => Engine.PlayMove(gameState, Parse("wQ \\wS1")));
    }

    [Fact]
    public void UndoRestoresBoardAndHand()
    {
        GameState gameState = Start(Line);
        string gameString = Engine.GetGameString(gameState);
        // The hash is captured as well, so undo must restore it, not just the board text.
        ulong hash = gameState.Hash;

        Engine.PlayMove(gameState, Parse("wQ \\wS1"));
        Engine.PlayMove(gameState, Parse("bA1 bQ-"));
        Engine.UndoLastMove(gameState);
        Engine.UndoLastMove(gameState);

        Assert.Equal(gameString, Engine.GetGameString(gameState));
        Assert.Equal(hash, gameState.Hash);
        Assert.Equal(new HexCoord(-1, 0), Engine.GetPiecePosition(gameState, Piece.wQ));
        Assert.Equal(Piece.bA1, Engine.PeekPlayerInventoryPiece(gameState, PieceType.SoldierAnt, TeamColor.Black));
        // A new game has no move to undo.
        Assert.Throws<InvalidOperationException>(() => Engine.UndoLastMove(Start("Base")));
    }

    [Fact]
    public void GameEndsWithASurroundedQueenOrAtTurnHundred()
    {
        GameState gameState = Start(WinInOne);
        // The Ant fills (2,-1), the last open cell around Black's Queen.
        Engine.PlayMove(gameState, Parse("wA1 bS1/"));
        Assert.Equal(BoardState.WhiteWins, gameState.BoardState);
        Assert.Empty(Engine.GetValidMoves(gameState));
        Assert.Throws<InvalidOperationException>(() => Engine.PlayMove(gameState, Parse("bA1 bQ/")));

        // Queens going back and forth
        gameState = Start(Line);
        string[] shuffle = { "wQ \\wS1", "bQ bS1/", "wQ -wS1", "bQ bS1-" };
        // These four moves keep returning the Queens to their starting cells, and the loop stops
        // only when the engine declares a draw, which the assertion expects at turn 100.
        for (int i = 0; gameState.BoardState != BoardState.Draw; i++)
        {
            Engine.PlayMove(gameState, Parse(shuffle[i % 4]));
        }
        Assert.Equal(100, gameState.GameHistory.GetTurnCount());
    }
}
