namespace Core;

public enum Piece
{
    wQ, wS1, wS2, wB1, wB2, wG1, wG2, wG3, wA1, wA2, wA3,
    bQ, bS1, bS2, bB1, bB2, bG1, bG2, bG3, bA1, bA2, bA3,
    NullPiece
}

public enum PieceType { QueenBee, Spider, Beetle, Grasshopper, SoldierAnt }

public enum TeamColor { White = 0, Black = 1 }

public enum BoardType { Base }

public enum BoardState { NotStarted, InProgress, Draw, WhiteWins, BlackWins }

public enum Strategies { Human, AlphaBeta }

// Round the hexagon, so that direction - 1 and direction + 1 (mod 6) are the two cells beside a move
public enum Directions { LeftBottom, Left, LeftTop, RightTop, Right, RightBottom, NullDirection }

public static class Enums
{
    // Piece types of one player's pieces, in the order of Piece
    private static readonly PieceType[] _pieceTypes =
    {
        PieceType.QueenBee, PieceType.Spider, PieceType.Spider, PieceType.Beetle, PieceType.Beetle,
        PieceType.Grasshopper, PieceType.Grasshopper, PieceType.Grasshopper,
        PieceType.SoldierAnt, PieceType.SoldierAnt, PieceType.SoldierAnt
    };

    public static PieceType GetPieceType(Piece piece)
    {
        return _pieceTypes[(int)piece % 11];
    }

    public static TeamColor GetColor(Piece piece)
    {
        return (int)piece < 11 ? TeamColor.White : TeamColor.Black;
    }

    // The direction of the straight line from 'from' to 'to' (a neighbour, or farther as a Grasshopper jumps),
    // NullDirection when they are not on one
    public static Directions GetDirectionOfHexDifference(HexCoord from, HexCoord to)
    {
        int distance = Math.Max(Math.Abs(to.Q - from.Q), Math.Max(Math.Abs(to.R - from.R), Math.Abs(to.Q - from.Q + to.R - from.R)));
        for (Directions direction = Directions.LeftBottom; direction < Directions.NullDirection; ++direction)
        {
            HexCoord neighbour = from.GetNeighbour((int)direction);
            if (distance > 0 && new HexCoord(from.Q + (neighbour.Q - from.Q) * distance, from.R + (neighbour.R - from.R) * distance) == to)
            {
                return direction;
            }
        }
        return Directions.NullDirection;
    }

    public static Strategies GetStrategy(IEngineStrategy strategy)
    {
        return strategy is AlphaBetaStrategy ? Strategies.AlphaBeta : Strategies.Human;
    }
}
