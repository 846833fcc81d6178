/*
 * Plays or undoes moves on the engine's current game.
 */
namespace Core;

public class PlayCommand : ICommand
{
    private Engine _engine;

    public PlayCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[] input)
    {
        if (input == null)
        {
            _engine.Play(null);
            return;
        }

        _engine.Play(Move.NormalizeString(input));
    }

    public void UnExecute(string[]? input)
    {
        // Undo is refused when one turn is recorded and the white player is an AI.
        if (_engine.GetGameState().GameHistory.GetTurnCount() == 1 && _engine.GetGameState().PlayerWhite.IsAI())
        {
            throw new ArgumentException("Can not undo move of the opponent!");
        }

        // No argument means one move, while "2" repeats the undo twice, each time with no reviewer
        // cache.
        int moveCount = input == null ? 1 : int.Parse(input[0]);
        for (int i = 0; i < moveCount; i++) 
        {
            Engine.UndoLastMove(_engine.GetGameState(), null);
        }
    }
}
