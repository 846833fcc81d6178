/*
 * Maps a typed line to one of the injected commands by its first word and writes the UHP answer:
 * an "err" or "invalidmove" line on failure, the new GameString after the game-changing commands,
 * and "ok" last in every case. play, pass and undo share one command object, as do reviewnext and
 * reviewprev. undo and reviewprev call UnExecute; the others call Execute. exit runs no command
 * and only sets a flag that the caller polls.
 */
namespace Core;

// Reads one typed line as the help lists it, runs its command and answers as in UHP
public class UHPMessageHandler
{
    // After these the game's GameString is printed
    private static readonly string[] _gameStringCommands = { "newgame", "play", "pass", "undo", "reviewnext", "reviewprev" };

    /// <summary>
    /// Several names map to one command object, and ParseMessage tells them apart by the name.
    /// </summary>
    private readonly Dictionary<string, ICommand> _commands;
    private readonly ICommand _printGameStrCommand;
    private readonly IGetGameStateCommand _getGameStateCommand;

    public bool IsExitRequested { get; private set; }

    public UHPMessageHandler(ICommand playCommand, ICommand infoCommand, ICommand newGameCommand, ICommand printGameStrCommand,
        ICommand saveCommand, ICommand loadCommand, ICommand validMovesCommand, ICommand runSimCommand, ICommand optionsCommand,
        ICommand bestMoveCommand, ICommand reviewNextMoveCommand, IGetGameStateCommand getGameStateCommand)
    {
        _printGameStrCommand = printGameStrCommand;
        _getGameStateCommand = getGameStateCommand;
        _commands = new Dictionary<string, ICommand>
        {
            ["help"] = new HelpCommand(),
            ["info"] = infoCommand,
            ["newgame"] = newGameCommand,
            ["play"] = playCommand,
            ["pass"] = playCommand,
            ["validmoves"] = validMovesCommand,
            ["bestmove"] = bestMoveCommand,
            ["undo"] = playCommand,
            ["options"] = optionsCommand,
            ["save"] = saveCommand,
            ["load"] = loadCommand,
            ["runsim"] = runSimCommand,
            ["reviewnext"] = reviewNextMoveCommand,
            ["reviewprev"] = reviewNextMoveCommand,
        };
    }

    public GameState GetGameState()
    {
        return _getGameStateCommand.Execute();
    }

    // Returns the error's message, null when the command went through
    public string? ParseMessage(string message)
    {
        // A count of 2 keeps everything after the first word together, e.g. "play bS1 wS1-" gives
        // ["play", "bS1 wS1-"]; a blank line yields the name "", which is then reported as
        // unknown.
        string[] words = message.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string name = words.Length > 0 ? words[0] : "";
        string[]? input = null;
        if (words.Length > 1)
        {
            // A GameString is separated by ';', while every other argument is split on white
            // space.
            input = name == "newgame" ? words[1].Split(';') : words[1].Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        }

        string? error = null;
        try
        {
            if (name == "exit")
            {
                IsExitRequested = true;
            }
            else if (!_commands.TryGetValue(name, out ICommand? command))
            {
                throw new ArgumentException($"Unknown command '{name}', type 'help' for the list of commands");
            }
            else
            {
                if (name == "pass")
                {
                    // The shared play command receives the MoveString "pass" rather than no
                    // argument.
                    input = new[] { "pass" };
                }

                if (name == "undo" || name == "reviewprev")
                {
                    command.UnExecute(input);
                }
                else
                {
                    command.Execute(input);
                }

                if (_gameStringCommands.Contains(name))
                {
                    // This is reached only when the command did not throw, so the new GameString
                    // comes before "ok".
                    _printGameStrCommand.Execute();
                }
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            // Only play and pass report "invalidmove"; undo uses the same play command but reports
            // "err".
            Console.WriteLine($"{(name == "play" || name == "pass" ? "invalidmove" : "err")} {error}");
        }
        // This is written after an error too, so every answer ends with "ok".
        Console.WriteLine("ok");
        return error;
    }
}
