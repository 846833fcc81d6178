/*
 * Loads settings from config.json in the working directory and builds one Engine that every
 * command object shares. It registers those commands with a UHP message handler, runs the help
 * command once, then hands the handler and settings to the view. The engine must exist before the
 * commands, and the handler before the view.
 */
using Hive;

static class Program
{
    private static void Main(string[] args)
    {

        var fullConfigPath = Path.Combine(".", "config.json");
        var settings = Core.GameSettings.Load(fullConfigPath);

        var gameEngine = new Core.Engine(settings);
        Core.UHPMessageHandler messageCommandHandler = new Core.UHPMessageHandler(
            new Core.PlayCommand(gameEngine),
            new Core.InfoCommand(gameEngine),
            new Core.NewGameCommand(gameEngine),
            new Core.PrintGameStrCommand(gameEngine),
            new Core.SaveCommand(gameEngine),
            new Core.LoadCommand(gameEngine),
            new Core.ValidMovesCommand(gameEngine),
            new Core.RunSimCommand(gameEngine),
            new Core.OptionsCommand(gameEngine),
            new Core.BestMoveCommand(gameEngine),
            new Core.ReviewNextMoveCommand(gameEngine),
            new Core.GetGameStateCommand(gameEngine)
            );
        messageCommandHandler.ParseMessage("help");
        // The using block disposes the view after Run returns.
        using (var gameView = new Hive.View(messageCommandHandler, settings))
        {
            gameView.Run();
        }
    }
}
