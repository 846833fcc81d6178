namespace Core;

// Axial coordinate (Q, R) of a cell on the hexagonal grid
public readonly record struct HexCoord(int Q, int R)
{
    // Where a piece that is still in the hand stands, far away from any cell of the board
    public static readonly HexCoord HandCoord = new HexCoord(1000, 1000);

    // Offsets in the order of Directions, NullDirection being the cell itself
    private static readonly (int Q, int R)[] _offsets = { (-1, 1), (-1, 0), (0, -1), (1, -1), (1, 0), (0, 1), (0, 0) };

    public HexCoord GetNeighbour(int direction)
    {
        return new HexCoord(Q + _offsets[direction].Q, R + _offsets[direction].R);
    }

    public IEnumerable<HexCoord> GetNeighbours()
    {
        for (int direction = 0; direction < 6; direction++)
        {
            yield return GetNeighbour(direction);
        }
    }

    public static bool IsAdjacent(HexCoord a, HexCoord b)
    {
        return a.GetNeighbours().Contains(b);
    }
}
