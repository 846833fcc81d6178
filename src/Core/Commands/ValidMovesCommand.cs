/*
 * Prints the valid moves for the engine's current game state on one line, separated by semicolons.
 */
using System.Linq;
namespace Core;
public class ValidMovesCommand : ICommand
{
    private Engine _engine;

    public ValidMovesCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[]? input = null)
    {
        Console.WriteLine(string.Join(';', Engine.GetValidMoves(_engine.GetGameState())));
    }
}
