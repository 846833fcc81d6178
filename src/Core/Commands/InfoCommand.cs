/*
 * Prints the engine's information string to the console, using the engine passed at construction.
 */
namespace Core;

public class InfoCommand : ICommand
{
    public void Execute(string[]? input = null)
    {
        Console.WriteLine(_engine.GetInfoString());
    }
    private Engine _engine;

    public InfoCommand(Engine engine)
    {
        _engine = engine;
    }

}
