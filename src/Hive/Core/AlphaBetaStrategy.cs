namespace Core;

// Searches the valid moves MaxDepth plies deep with alpha-beta pruning, scoring a position by how surrounded each Queen is
public class AlphaBetaStrategy : IEngineStrategy
{
    private const int WinScore = 1000;

    public int MaxDepth { get; set; } = 3;

    public Move CalculateBestMove(GameState gameState)
    {
        List<Move> moves = Engine.GetValidMoves(gameState);
        if (moves.Count == 0)
        {
            return Move.PASS;
        }

        Move bestMove = moves[0];
        int alpha = -int.MaxValue;
        foreach (Move move in moves)
        {
            int score = ScoreMove(gameState, move, MaxDepth - 1, -int.MaxValue, -alpha);
            if (score > alpha)
            {
                alpha = score;
                bestMove = move;
            }
        }
        return bestMove;
    }

    // Plays the move, scores it for the side that made it and takes it back
    private static int ScoreMove(GameState gameState, Move move, int depth, int alpha, int beta)
    {
        Engine.PlayMove(gameState, move);
        int score = -Search(gameState, depth, alpha, beta);
        Engine.UndoLastMove(gameState);
        return score;
    }

    // Negamax: the score of the position for the side to move
    private static int Search(GameState gameState, int depth, int alpha, int beta)
    {
        // PlayMove has set the BoardState; a pass can't be taken back, so a side without moves is scored as it stands
        List<Move> moves = depth == 0 ? new List<Move>() : Engine.GetValidMoves(gameState);
        if (moves.Count == 0)
        {
            return Evaluate(gameState, depth);
        }

        foreach (Move move in moves)
        {
            alpha = Math.Max(alpha, ScoreMove(gameState, move, depth - 1, -beta, -alpha));
            if (alpha >= beta)
            {
                break;
            }
        }
        return alpha;
    }

    private static int Evaluate(GameState gameState, int depth)
    {
        int score = gameState.BoardState switch
        {
            BoardState.WhiteWins => WinScore + depth,
            BoardState.BlackWins => -WinScore - depth,
            BoardState.Draw => 0,
            _ => CountNeighbours(gameState, Piece.bQ) - CountNeighbours(gameState, Piece.wQ)
        };
        return gameState.Turn == TeamColor.White ? score : -score;
    }

    // How surrounded the Queen is
    private static int CountNeighbours(GameState gameState, Piece queen)
    {
        return Engine.GetPiecePosition(gameState, queen).GetNeighbours().Count(gameState.Grid.ContainsKey);
    }
}
