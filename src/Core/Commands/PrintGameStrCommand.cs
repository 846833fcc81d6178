/*
 * Prints the game string the engine builds from its current game state to the console.
 */
namespace Core;

public class PrintGameStrCommand : ICommand
{
    private Engine _engine;

    public PrintGameStrCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[]? input = null)
    {
        Console.WriteLine(Engine.GetGameString(_engine.GetGameState()));
    }
}
