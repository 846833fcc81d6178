namespace Core;

public class GameHistory
{
    private readonly List<Move> _moves = new List<Move>();

    public void AddMove(Move move)
    {
        _moves.Add(move);
    }

    // Takes the last move off the history
    public Move GetLastMove()
    {
        if (_moves.Count == 0)
        {
            throw new InvalidOperationException("There are no moves to undo!");
        }
        Move move = _moves[^1];
        _moves.RemoveAt(_moves.Count - 1);
        return move;
    }

    // 1 during each side's first move, 2 during their second, ...
    public int GetTurnCount()
    {
        return _moves.Count / 2 + 1;
    }

    public override string ToString()
    {
        return string.Join(';', _moves);
    }
}
