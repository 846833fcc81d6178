/*
 * Loads a saved game through the engine, naming it by the first argument or "Hive" by default.
 */
namespace Core;

public class LoadCommand : ICommand
{
    private Engine _engine;

    public LoadCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[]? input = null)
    {
        _engine.LoadGameFile(input == null ? "Hive" : input[0]);
    }
}
