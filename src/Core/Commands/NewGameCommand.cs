/*
 * Passes all arguments unchanged to the engine to start a new game.
 */
namespace Core;

public class NewGameCommand : ICommand
{
    private Engine _engine;

    public NewGameCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[] input)
    {
        _engine.CreateNewGame(input);
    }
}
