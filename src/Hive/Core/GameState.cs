/*
 * Holds the mutable position that moves are played on and undone in place: the piece stacks on
 * each cell, each piece's cell, the side to move, the result and the move history.
 */
using System.Collections.Concurrent;

namespace Core;

public class GameState
{
    public ConcurrentDictionary<HexCoord, Stack<Piece>> Grid { get; set; } = new ConcurrentDictionary<HexCoord, Stack<Piece>>();
    public HexCoord[] PiecePositions { get; set; } = new HexCoord[22];
    public TeamColor Turn { get; set; }
    public BoardType BoardType { get; set; }
    public BoardState BoardState { get; set; }
    public Player PlayerWhite { get; set; } = new Player(TeamColor.White);
    public Player PlayerBlack { get; set; } = new Player(TeamColor.Black);
    public GameHistory GameHistory { get; set; } = new GameHistory();
    public ulong Hash { get; set; }
}
