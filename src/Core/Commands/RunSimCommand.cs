/*
 * Starts the engine's simulation run, and any arguments are ignored.
 */
namespace Core;

public class RunSimCommand : ICommand
{
    private Engine _engine;

    public RunSimCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[] input)
    {
        _engine.RunSimulation();
    }
}
