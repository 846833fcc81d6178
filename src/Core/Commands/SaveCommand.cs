/*
 * Saves the current game to a file, named by the first argument or "Hive" by default.
 */
namespace Core;

public class SaveCommand : ICommand
{
    private Engine _engine;

    public SaveCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[]? input = null)
    {
        Engine.SaveGameToFile(_engine.GetGameState(), input == null ? "Hive" : input[0], false);
    }
}
