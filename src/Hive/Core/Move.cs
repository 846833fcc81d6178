namespace Core;

public class Move
{
    // The one pass move, PlayMove tells it apart by reference
    public static readonly Move PASS = new Move(Piece.NullPiece, Piece.NullPiece, Directions.NullDirection);

    // UHP symbols in the order of Directions: before the piece for the left side, after it for the right side
    private const string _symbols = "/-\\/-\\";

    public Piece Start { get; }
    public Piece End { get; }
    public Directions Direction { get; }

    // Where the piece stood before the move, HandCoord when it was placed from the hand
    public HexCoord OriginalPosition { get; set; } = HexCoord.HandCoord;

    public Move(Piece start, Piece end, Directions direction)
    {
        Start = start;
        End = end;
        Direction = direction;
    }

    // Reads the UHP MoveString split on white space: ["wS1"], ["bS1", "wS1-"], ["wB1", "wQ"] or ["pass"]
    public static Move NormalizeString(string[] tokens)
    {
        if (tokens.Length == 1 && tokens[0] == "pass")
        {
            return PASS;
        }
        if (tokens.Length < 1 || tokens.Length > 2)
        {
            throw new ArgumentException($"Invalid MoveString '{string.Join(' ', tokens)}'");
        }

        Piece start = ParsePiece(tokens[0]);
        if (tokens.Length == 1)
        {
            return new Move(start, Piece.NullPiece, Directions.NullDirection);
        }

        string end = tokens[1];
        Directions direction = Directions.NullDirection;
        if (end.Length > 0 && _symbols.IndexOf(end[0], 0, 3) >= 0)
        {
            direction = (Directions)_symbols.IndexOf(end[0], 0, 3);
            end = end.Substring(1);
        }
        else if (end.Length > 0 && _symbols.IndexOf(end[^1], 3) >= 0)
        {
            direction = (Directions)_symbols.IndexOf(end[^1], 3);
            end = end.Substring(0, end.Length - 1);
        }
        return new Move(start, ParsePiece(end), direction);
    }

    private static Piece ParsePiece(string name)
    {
        if (name == nameof(Piece.NullPiece) || !Enum.GetNames<Piece>().Contains(name))
        {
            throw new ArgumentException($"Invalid piece '{name}'");
        }
        return Enum.Parse<Piece>(name);
    }

    public override string ToString()
    {
        if (ReferenceEquals(this, PASS))
        {
            return "pass";
        }
        if (End == Piece.NullPiece)
        {
            return Start.ToString();
        }
        if (Direction == Directions.NullDirection)
        {
            return $"{Start} {End}";
        }
        return Direction < Directions.RightTop ? $"{Start} {_symbols[(int)Direction]}{End}" : $"{Start} {End}{_symbols[(int)Direction]}";
    }
}
