using System.Security.Cryptography;
using Core;

public class ZobristHash
{
    private static ThreadLocal<Random> _random;
    private ulong[,,,] zobristTable;  // [Q, R, Piece, Height]
    private ulong[] _turnHash;

    private const int _maxPieceNum = 22;
    private const int _maxStackHeight = 5;  // Range 0-4
    private const int dimension = _maxPieceNum * 2 + 1;


    // Constructor
    public ZobristHash()
    {
        // Initialize the ThreadLocal Random object
        _random = new ThreadLocal<Random>(() =>
        {
            // Seeding from the cryptographic generator gives every run different keys, so hash
            // values cannot be compared between processes.
            using var rng = RandomNumberGenerator.Create();
            byte[] seed = new byte[4];  // 4 bytes for an int
            rng.GetBytes(seed);
            int seedValue = BitConverter.ToInt32(seed, 0);
            return new Random(seedValue);
        });
        // Axial coordinates are shifted by 22, so Q and R must each lie in -22..22 to fit the 45
        // slots; for example Q = -3 maps to index 19.
        zobristTable = new ulong[dimension, dimension, _maxPieceNum, _maxStackHeight];
        InitializeZobristTable();
        _turnHash = new ulong[2];
        InitializeTurnHash();
    }

    private void InitializeZobristTable()
    {
        for (int q = 0; q < dimension; q++)
        {
            for (int r = 0; r < dimension; r++)
            {
                for (int piece = 0; piece < _maxPieceNum; piece++)
                {
                    for (int height = 0; height < _maxStackHeight; height++)
                    {
                        zobristTable[q, r, piece, height] = GetRandomUlong();
                    }
                }
            }
        }
    }

    private void InitializeTurnHash()
    {

        for (int i = 0; i < 2; i++)
        {
            _turnHash[i] = GetRandomUlong();
        }
    }
    private static ulong GetRandomUlong()
    {
        byte[] bytes = new byte[8]; // 8 bytes for a ulong
        _random.Value.NextBytes(bytes);
        return BitConverter.ToUInt64(bytes, 0);
    }

    // methods
    public ulong UpdateTurnHash(ulong hash, TeamColor turn)
    {
        // xor the turn hash for team
        return (hash ^ _turnHash[(int)turn]);
    }

    // Update the Zobrist Hash for a move (adding or removing a piece)
    public ulong UpdateMoveHash(ulong hash, HexCoord coord, Piece piece, int height)
    {
        // coordinates are mapped to a 2d array
        int q = coord.Q + _maxPieceNum;
        int r = coord.R + _maxPieceNum;

        try
        {

            // XOR is its own inverse, so the same call both adds and removes a piece. A coordinate
            // out of range, a piece index of 22 or more, or a height above 4 throws
            // IndexOutOfRangeException.
            return hash ^ zobristTable[q, r, (int)piece, height];
        }
        catch
        {
            throw;
        }

    }
}
