/*
 * Runs an AlphaBeta search on the engine's current game state and prints the move it picks. Only a
 * "depth" argument is accepted, and "time" is refused with an error.
 */
namespace Core;

public class BestMoveCommand : ICommand
{
    private Engine _engine;

    public BestMoveCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[] input)
    {
        // Without arguments the AlphaBeta agent decides with depth 3
        input ??= new[] { "depth", "3" };

        if (input[0] == "time")
        {
            throw new ArgumentException("Sorry, AlphaBeta does not support time limit");
        }

        if (input[0] == "depth")
        {
            int depth;
            // The bounds are exclusive, so depths 1 to 5 search, while "depth 0", "depth 6" or a
            // non-number throws.
            if (int.TryParse(input[1], out depth) && depth > 0 && depth < 6)
            {
                Console.WriteLine(new AlphaBetaStrategy() { MaxDepth = depth }.CalculateBestMove(_engine.GetGameState()));
            }

            else
            {
                throw new ArgumentException("Invalid depth");
            }
        }
    }
}
