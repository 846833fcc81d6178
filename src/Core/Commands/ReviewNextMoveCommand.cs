/*
 * Steps a reviewed game forward by playing the move popped from the engine's reviewer cache, and
 * back by undoing with that cache passed along.
 */
namespace Core;

public class ReviewNextMoveCommand : ICommand
{
    private Engine _engine;

    public ReviewNextMoveCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[]? input)
    {
        Engine.PlayMove(_engine.GetGameState(), _engine.GetReviewerCache().Pop());
    }


    public void UnExecute(string[]? input)
    {
        Engine.UndoLastMove(_engine.GetGameState(), _engine.GetReviewerCache());
    }
}
