/*
 * Tracks one side's color, its chosen strategy and the pieces still in hand, and hands out the
 * lowest-numbered piece of each type first.
 */
namespace Core;

public class Player
{
    // The pieces still in the hand
    private readonly SortedSet<Piece> _inventory;

    public TeamColor TeamColor { get; }
    public int Number => (int)TeamColor;
    public IEngineStrategy Strategy { get; set; } = new HumanStrategy();

    public Player(TeamColor teamColor)
    {
        TeamColor = teamColor;
        // White gets the Piece values 0 to 10 (wQ to wA3) and Black 11 to 21, which the sorted set
        // keeps in enum order.
        _inventory = new SortedSet<Piece>(Enumerable.Range(Number * 11, 11).Select(i => (Piece)i));
    }

    public bool IsAI()
    {
        return Strategy is not HumanStrategy;
    }

    public bool HasUnusedPieces()
    {
        return _inventory.Count > 0;
    }

    // For each piece type still in the hand, its lowest-numbered piece
    public IEnumerable<Piece> GetFirstUnusedPieces()
    {
        // Grouping keeps the set's ascending order, so once wS1 is placed the Spider group yields
        // wS2.
        return _inventory.GroupBy(Enums.GetPieceType).Select(group => group.First());
    }

    public Piece PeekInventoryPiece(PieceType pieceType)
    {
        return _inventory.FirstOrDefault(piece => Enums.GetPieceType(piece) == pieceType, Piece.NullPiece);
    }

    public void RemovePieceFromInventory(Piece piece)
    {
        _inventory.Remove(piece);
    }

    public void AddPieceToInventory(Piece piece)
    {
        _inventory.Add(piece);
    }
}
