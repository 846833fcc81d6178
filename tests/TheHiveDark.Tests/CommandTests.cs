/*
 * Builds the handler with one engine and checks the text each command prints by redirecting
 * Console.Out around ParseMessage. Within a case, the earlier '|'-separated lines set up the
 * position that the last line's answer is checked against, and that answer must end with "ok".
 */
using Core;
using Xunit;

public class CommandTests
{
    // Built as Program.cs builds it
    public static UHPMessageHandler Start(GameSettings? settings = null)
    {
        // One engine is shared by every command, so they all act on the same game.
        var engine = new Engine(settings ?? new GameSettings());
        return new UHPMessageHandler(
            new PlayCommand(engine), new InfoCommand(engine), new NewGameCommand(engine), new PrintGameStrCommand(engine),
            new SaveCommand(engine), new LoadCommand(engine), new ValidMovesCommand(engine), new RunSimCommand(engine),
            new OptionsCommand(engine), new BestMoveCommand(engine), new ReviewNextMoveCommand(engine), new GetGameStateCommand(engine));
    }

    // The lines, separated by '|', go in one after another; what the last one prints comes back
    public static string Run(UHPMessageHandler handler, string lines)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        foreach (string line in lines.Split('|'))
        {
            // The buffer is cleared before each line, so only the last line's output remains.
            output.GetStringBuilder().Clear();
            Console.SetOut(output);
            try
            {
                handler.ParseMessage(line);
            }
            finally
            {
                // Restored in finally, so later tests write to the real console even if
                // ParseMessage throws.
                Console.SetOut(console);
            }
        }
        // ParseMessage writes "ok" after its catch, so this holds even for error answers.
        Assert.EndsWith("ok" + Environment.NewLine, output.ToString());
        return output.ToString();
    }

    /// <summary>
    /// Each case starts from a fresh handler. For example, "undo 2" after two plays returns to
    /// NotStarted, White[1], with no moves, and setting ExperimentAmount to 0 is rejected while the
    /// value stays 1.
    /// </summary>
    [Theory]
    [InlineData("help", "List of all available commands:")]
    [InlineData("info", "id HiveEngineRENTELIO v0.1")]
    [InlineData("newgame Base;InProgress;White[2];wS1;bS1 wS1-", "Base;InProgress;White[2];wS1;bS1 wS1-\n")]
    [InlineData("newgame Foo", "err Invalid BoardType")]
    [InlineData("play wS1|play bS1 wS1-", "Base;InProgress;White[2];wS1;bS1 wS1-\n")]
    [InlineData("play wS1|play wQ wS1-", "invalidmove Not your turn!")]
    [InlineData("play xyz", "invalidmove Invalid piece 'xyz'")]
    [InlineData("pass", "invalidmove Can't pass while having valid moves!")]
    [InlineData("validmoves", "wS1;wB1;wG1;wA1\n")]
    [InlineData("bestmove depth 9", "err Invalid depth")]
    [InlineData("bestmove time 00:00:05", "err Sorry, AlphaBeta does not support time limit")]
    [InlineData("play wS1|play bS1 wS1-|undo 2", "Base;NotStarted;White[1];\n")]
    [InlineData("undo", "err There are no moves to undo!")]
    [InlineData("options", "WhiteStrategy;enum;Human;Human;Human;AlphaBeta\nBlackStrategy;enum;Human;Human;Human;AlphaBeta\nExperimentAmount;int;1;1;1;10\n")]
    [InlineData("options set ExperimentAmount 3|options get ExperimentAmount", "ExperimentAmount;int;3;1;1;10\n")]
    [InlineData("options set ExperimentAmount 0", "Error setting option: Value out of range")]
    [InlineData("options set ExperimentAmount 0|options get ExperimentAmount", "ExperimentAmount;int;1;1;1;10\n")]
    [InlineData("options set Nonsense 1", "err Unknown option name")]
    [InlineData("load nosuchfile", "err File Name was not found during the Loading!")]
    [InlineData("reviewnext", "err Stack empty.")]
    [InlineData("runsim", "err Can not run simulations when one of the players is not AI")]
    [InlineData("nonsense", "err Unknown command 'nonsense'")]
    public void CommandAnswers(string lines, string expected)
    {
        // Console.WriteLine ends lines with Environment.NewLine, so "\n" in the expected text is
        // converted to match.
        Assert.Contains(expected.Replace("\n", Environment.NewLine), Run(Start(), lines));
    }

    [Fact]
    public void SavedGameIsReviewedMoveByMove()
    {
        UHPMessageHandler handler = Start();
        Run(handler, "newgame Base;InProgress;Black[2];wS1;bS1 wS1-;wQ -wS1|save commandtest");
        Assert.Equal("Base;InProgress;Black[2];wS1;bS1 wS1-;wQ -wS1", File.ReadAllText(Path.Combine("SaveFiles", "commandtest")).Trim());

        // After the load, two reviewnext steps and one reviewprev leave only wS1, Black to move in
        // turn 1.
        Assert.Contains("Base;InProgress;Black[1];wS1" + Environment.NewLine, Run(handler, "load " + Path.Combine("SaveFiles", "commandtest") + "|reviewnext|reviewnext|reviewprev"));

        // A second load reviews only its own moves
        Run(handler, "newgame Base;InProgress;Black[1];wG1|save commandtest2");
        // commandtest2 holds the single move wG1, so the second reviewnext already finds nothing
        // to replay.
        Assert.Contains("err Stack empty.", Run(handler, "load " + Path.Combine("SaveFiles", "commandtest") + "|load " + Path.Combine("SaveFiles", "commandtest2") + "|reviewnext|reviewnext"));
    }

    [Fact]
    public void ExitIsRequested()
    {
        UHPMessageHandler handler = Start();
        Run(handler, "exit");
        // exit runs no command; it only sets this flag.
        Assert.True(handler.IsExitRequested);
    }
}
