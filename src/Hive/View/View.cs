/*
 * Drives the game's window by turning each user action into a UHP text line for the handler, so
 * clicks, buttons and console input reach the engine by one route and produce the same messages. A
 * background thread queues console lines, and Update drains them on the game thread before it
 * reads the mouse, ages the messages and recentres the board. A click is tried against the buttons
 * first, then against marked destinations, which play their stored move, then against a piece of
 * the side to move, which marks where that piece can go. Run drops that selection after every
 * command. While the settings page shows, its buttons are rebuilt from GameSettings' Description
 * attributes on each click and frame.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hive;

// The game's window: the board, both hands, the buttons and the settings page, every action going through the UHPMessageHandler
public class View : Game
{
    /// <summary>
    /// This is the hexagon's centre-to-corner radius in pixels; the texture, the cell spacing in
    /// Offset and the click radius in IsInside all derive from it.
    /// </summary>
    private const float HexSize = 32f;
    private static readonly Point ButtonSize = new Point(122, 34);

    private readonly UHPMessageHandler _messageHandler;
    private readonly GameSettings _settings;
    /// <summary>
    /// The reader thread fills this queue and Update empties it; the concurrent queue lets the two
    /// threads share it without locks here.
    /// </summary>
    private readonly ConcurrentQueue<string> _typedLines = new ConcurrentQueue<string>();
    /// <summary>
    /// Messages are kept oldest first, and AddMessage shifts older ones up so they stack above the
    /// newest.
    /// </summary>
    private readonly List<Message> _messages = new List<Message>();
    private readonly List<Button> _mainButtons;
    private SpriteBatch _spriteBatch = null!;
    private SpriteFont _font = null!;
    private Texture2D _pixel = null!;
    private Texture2D _hexagon = null!;
    /// <summary>
    /// The state from the previous Update lets a click fire once on the press rather than on every
    /// frame the button is held.
    /// </summary>
    private MouseState _previousMouse;
    /// <summary>
    /// This is the screen position of cell (0, 0), recomputed on every Update.
    /// </summary>
    private Vector2 _boardOrigin;
    private bool _isSettingsPage;

    // The selected piece and the cells where its valid moves put it
    private Piece _selectedPiece = Piece.NullPiece;
    /// <summary>
    /// Only one move is kept per destination cell; the dictionary is replaced when a piece is
    /// selected, and cleared by Run and by a missed click.
    /// </summary>
    private Dictionary<HexCoord, Move> _markedCells = new Dictionary<HexCoord, Move>();

    public View(UHPMessageHandler messageHandler, GameSettings settings)
    {
        _messageHandler = messageHandler;
        _settings = settings;
        // The 1200x800 back buffer matches the fixed positions used below: centre x 600, hands at
        // x 50 and 1150, and the status line at y 775.
        new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 1200, PreferredBackBufferHeight = 800 };
        Content.RootDirectory = "Content";
        IsMouseVisible = true;
        Window.Title = "TheHiveDark";

        // Undo asks for "undo 2" when GetPlayer reports the side not to move as AI, so the AI's
        // last reply and the human move before it both go.
        _mainButtons = new List<Button>
        {
            new Button { Text = "New game", SelectedAction = () => Run("newgame") },
            new Button { Text = "Pass", SelectedAction = () => Run("pass") },
            new Button { Text = "Undo", SelectedAction = () => Run(Engine.GetPlayer(GameState, 1 - GameState.Turn).IsAI() ? "undo 2" : "undo") },
            new Button { Text = "Save", SelectedAction = () => Run("save") },
            new Button { Text = "Load", SelectedAction = () => Run("load " + Path.Combine("SaveFiles", "Hive")) },
            new Button { Text = "Next", SelectedAction = () => Run("reviewnext") },
            new Button { Text = "Prev", SelectedAction = () => Run("reviewprev") },
            new Button { Text = "Settings", SelectedAction = () => _isSettingsPage = true },
            new Button { Text = "Exit", SelectedAction = () => Run("exit") },
        };

        // Typed lines are read on a background thread and handed over to the game's thread in Update
        new Thread(() =>
        {
            string? line;
            // ReadLine gives null at the end of input, which ends the loop and the thread;
            // IsBackground keeps the thread from holding the process open after Exit.
            while ((line = Console.ReadLine()) != null)
            {
                _typedLines.Enqueue(line);
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// The state is not cached; each use asks the handler again.
    /// </summary>
    private GameState GameState => _messageHandler.GetGameState();

    protected override void LoadContent()
    {
        _spriteBatch = new SpriteBatch(GraphicsDevice);
        _font = Content.Load<SpriteFont>("Font");
        _pixel = new Texture2D(GraphicsDevice, 1, 1);
        // This 1x1 white texture is stretched and tinted to draw the button rectangles.
        _pixel.SetData(new[] { Color.White });

        // A pointy-top hexagon of radius HexSize
        int size = (int)HexSize * 2;
        Color[] pixels = new Color[size * size];
        for (int i = 0; i < pixels.Length; i++)
        {
            // i % size is the pixel's column and i / size its row, and +0.5 moves to the pixel's
            // centre, so x and y are distances from the texture centre (size 64 for HexSize 32).
            float x = Math.Abs(i % size - HexSize + 0.5f), y = Math.Abs(i / size - HexSize + 0.5f);
            // A pixel is inside when it lies within the flat sides' half-width (32·√3/2 ≈ 27.7)
            // and under the slanted edges y + x/√3 ≤ 32, which meet at the points y = 32, x = 0.
            pixels[i] = x <= HexSize * MathF.Sqrt(3) / 2 && y + x / MathF.Sqrt(3) <= HexSize ? Color.White : Color.Transparent;
        }
        _hexagon = new Texture2D(GraphicsDevice, size, size);
        _hexagon.SetData(pixels);
    }

    // Runs a command as a typed one and shows its error or result
    private void Run(string command)
    {
        string? error = _messageHandler.ParseMessage(command);
        // The message is the error, otherwise a fixed confirmation for save, load and runsim,
        // otherwise "", which AddMessage ignores.
        AddMessage(_messages, error ?? command.Split(' ')[0] switch
        {
            "save" => "Saved",
            "load" => "Loaded, step through it with Next and Prev",
            "runsim" => "Simulation finished",
            _ => ""
        });
        // This is checked after every command, so on a finished game each later command restarts
        // the game-over message's timer through AddMessage.
        if (Engine.IsGameOverBoardState(GameState))
        {
            AddMessage(_messages, $"Game over: {GameState.BoardState}");
        }
        // The marks were computed for the position before the command, so they are dropped.
        _selectedPiece = Piece.NullPiece;
        _markedCells.Clear();
    }

    // A text already showing has its duration reset, and no more than Message.MaxCurrentMessages show at once
    public static void AddMessage(List<Message> messages, string text)
    {
        Message? shown = messages.Find(message => message.Text == text);
        // Empty text never shows; a duplicate only restarts its timer and keeps its place.
        if (text == "" || shown != null)
        {
            shown?.ResetDuration();
            return;
        }
        if (messages.Count >= Message.MaxCurrentMessages)
        {
            // The oldest message is dropped first to make room.
            messages.RemoveAt(0);
        }
        foreach (Message message in messages)
        {
            // Each older message moves up 28 pixels, so the newest always appears at (600, 740).
            message.Position -= new Vector2(0, 28);
        }
        messages.Add(new Message(text, new Vector2(600, 740), TimeSpan.FromSeconds(4)));
    }

    protected override void Update(GameTime gameTime)
    {
        // Typed lines run before the mouse is read, so a click in the same frame acts on the
        // position they left.
        while (_typedLines.TryDequeue(out string? line))
        {
            Run(line);
        }

        MouseState mouse = Mouse.GetState();
        if (mouse.LeftButton == ButtonState.Pressed && _previousMouse.LeftButton == ButtonState.Released)
        {
            OnClick(mouse.Position.ToVector2());
        }
        _previousMouse = mouse;

        foreach (Message message in _messages)
        {
            message.Update(gameTime);
        }
        _messages.RemoveAll(message => message.IsExpired);

        // The board is centred on its pieces
        List<HexCoord> cells = GameState.Grid.Keys.ToList();
        // The mean pixel offset of the occupied cells is subtracted, e.g. for cells (0,0) and
        // (1,0) the mean x is 27.7, so the origin is about (572.3, 420) and the pair straddles x
        // 600. An empty board puts (0,0) at the centre.
        _boardOrigin = new Vector2(600, 420) - (cells.Count == 0 ? Vector2.Zero : cells.Aggregate(Vector2.Zero, (sum, cell) => sum + Offset(cell)) / cells.Count);

        // Exit is set by "exit", whether it came from the button or the console.
        if (_messageHandler.IsExitRequested)
        {
            Exit();
        }
        base.Update(gameTime);
    }

    private void OnClick(Vector2 position)
    {
        // This is the same list Draw shows, so index i hits the rectangle drawn for button i.
        List<Button> buttons = _isSettingsPage ? GetSettingsButtons() : _mainButtons;
        for (int i = 0; i < buttons.Count; i++)
        {
            if (GetButtonArea(i).Contains(position))
            {
                buttons[i].SelectedAction();
                return;
            }
        }
        if (_isSettingsPage)
        {
            return;
        }

        // A marked cell wins over the piece under it, so a move onto an occupied cell is played
        // instead of selecting that piece.
        HexCoord? cell = GetCellAt(_markedCells.Keys, position);
        if (cell != null)
        {
            // Move.ToString yields the MoveString, so the stored move is replayed as typed text.
            Run("play " + _markedCells[cell.Value]);
            return;
        }

        Piece piece = GetPieceAt(position);
        // Clicking the already selected piece, an opponent's piece or empty space falls through to
        // the else branch, which deselects.
        if (piece != Piece.NullPiece && Enums.GetColor(piece) == GameState.Turn && piece != _selectedPiece)
        {
            _selectedPiece = piece;
            // GroupBy keeps the first valid move for each destination.
            _markedCells = Engine.GetValidMoves(GameState).Where(move => move.Start == piece)
                .GroupBy(GetDestination).ToDictionary(group => group.Key, group => group.First());
            AddMessage(_messages, _markedCells.Count == 0 ? $"{piece} has no valid move" : "");
        }
        else if (_selectedPiece != Piece.NullPiece)
        {
            AddMessage(_messages, $"Not a valid move for {_selectedPiece}");
            _selectedPiece = Piece.NullPiece;
            _markedCells.Clear();
        }
    }

    private HexCoord GetDestination(Move move)
    {
        // End NullPiece is a first placement, which goes to (0,0). Otherwise the move goes to
        // End's cell stepped in Direction: "bS1 wS1-" is Right of wS1, so (1,0) when wS1 is at
        // (0,0). NullDirection's offset (0,0) gives End's own cell.
        return move.End == Piece.NullPiece ? new HexCoord(0, 0) : Engine.GetPiecePosition(GameState, move.End).GetNeighbour((int)move.Direction);
    }

    // The piece in a hand, or on top of a stack, under the mouse
    private Piece GetPieceAt(Vector2 position)
    {
        // Hand pieces are tested before board cells.
        foreach (var (piece, centre) in GetHandPieces())
        {
            if (IsInside(position, centre))
            {
                return piece;
            }
        }
        HexCoord? cell = GetCellAt(GameState.Grid.Keys, position);
        // On a stack, only the top piece can be picked.
        return cell == null ? Piece.NullPiece : Engine.GetTopPieceAtPosition(GameState, cell.Value);
    }

    private HexCoord? GetCellAt(IEnumerable<HexCoord> cells, Vector2 position)
    {
        foreach (HexCoord cell in cells)
        {
            // The first cell within the click radius wins. Neighbouring centres are 32·√3 ≈ 55.4
            // apart, and two radii of 27.2 add up to 54.4, so the circles never overlap.
            if (IsInside(position, CellCentre(cell)))
            {
                return cell;
            }
        }
        return null;
    }

    // Each player's pieces not yet played, in a column beside the board
    private IEnumerable<(Piece Piece, Vector2 Centre)> GetHandPieces()
    {
        foreach (TeamColor color in new[] { TeamColor.White, TeamColor.Black })
        {
            int index = 0;
            // A colour's pieces are the 11 consecutive Piece values from color × 11, and only
            // those not in play count. The column therefore closes up, 56 pixels a step from y
            // 110.
            foreach (Piece piece in Enumerable.Range((int)color * 11, 11).Select(i => (Piece)i).Where(piece => !Engine.IsPieceInPlay(GameState, piece)))
            {
                yield return (piece, new Vector2(color == TeamColor.White ? 50 : 1150, 110 + 56 * index++));
            }
        }
    }

    private static bool IsInside(Vector2 position, Vector2 centre)
    {
        return Vector2.Distance(position, centre) < HexSize * 0.85f;
    }

    // UHP's directions hold on the screen: Right (+1, 0) is to the right, RightTop (+1, -1) above it
    private static Vector2 Offset(HexCoord coord)
    {
        // For example, (1, -1) maps to (27.7, -48), up and to the right of (0, 0).
        return new Vector2(HexSize * MathF.Sqrt(3) * (coord.Q + coord.R / 2f), HexSize * 1.5f * coord.R);
    }

    private Vector2 CellCentre(HexCoord coord)
    {
        return _boardOrigin + Offset(coord);
    }

    private Rectangle GetButtonArea(int index)
    {
        // The settings page uses one column of 360-wide buttons, 50 apart from y 160; the main
        // page uses one row along the top, 132 apart.
        return _isSettingsPage
            ? new Rectangle(new Point(420, 160 + 50 * index), new Point(360, ButtonSize.Y))
            : new Rectangle(new Point(12 + (ButtonSize.X + 10) * index, 12), ButtonSize);
    }

    // One button per option showing its value, a click sets the next value within its range
    private List<Button> GetSettingsButtons()
    {
        var buttons = new List<Button>();
        foreach (PropertyInfo property in typeof(GameSettings).GetProperties())
        {
            // option[0] is the name, option[1] the type, and entries from index 4 on are the
            // allowed values; a property without a Description gets no button.
            string[]? option = property.GetCustomAttribute<DescriptionAttribute>()?.Description.Split(';');
            if (option == null)
            {
                continue;
            }
            string value = property.GetValue(_settings)?.ToString() ?? "";
            string[] values = option.Skip(4).ToArray();
            // An int steps up and wraps from values[1] back to values[0], e.g. 10 with ["1","10"]
            // gives "1". Other types take the next listed value, and a value not in the list gives
            // index -1 + 1, the first.
            string next = option[1] == "int"
                ? (int.Parse(value) + 1 > int.Parse(values[1]) ? values[0] : (int.Parse(value) + 1).ToString())
                : values[(Array.IndexOf(values, value) + 1) % values.Length];
            // next is fixed when the button is built, but the list is rebuilt on every click, so
            // it follows the current value.
            buttons.Add(new Button { Text = $"{option[0]}: {value}", SelectedAction = () => Run($"options set {option[0]} {next}") });
        }
        buttons.Add(new Button { Text = "Run simulation", SelectedAction = () => Run("runsim") });
        buttons.Add(new Button { Text = "Back", SelectedAction = () => _isSettingsPage = false });
        return buttons;
    }

    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(new Color(18, 18, 26));
        _spriteBatch.Begin();
        // Settings buttons are rebuilt each frame, so their labels show values changed by typed
        // "options set" lines as well.
        List<Button> buttons = _isSettingsPage ? GetSettingsButtons() : _mainButtons;
        if (_isSettingsPage)
        {
            DrawText("Settings", new Vector2(600, 120), Color.White);
        }
        else
        {
            GameState gameState = GameState;
            foreach (var (coord, stack) in gameState.Grid)
            {
                // A stack shows its top piece and its height, e.g. "wB1:2".
                DrawPiece(stack.Peek(), CellCentre(coord), stack.Count > 1 ? $"{stack.Peek()}:{stack.Count}" : stack.Peek().ToString());
            }
            foreach (HexCoord coord in _markedCells.Keys)
            {
                // The marks are drawn over the pieces, so a mark on an occupied cell is still
                // visible.
                DrawHexagon(CellCentre(coord), Color.LimeGreen * 0.45f);
            }
            foreach (var (piece, centre) in GetHandPieces())
            {
                DrawPiece(piece, centre, piece.ToString());
            }
            DrawText($"{gameState.Turn} to move   Turn {gameState.GameHistory.GetTurnCount()}   {gameState.BoardState}", new Vector2(600, 775), Color.White);
        }

        for (int i = 0; i < buttons.Count; i++)
        {
            Rectangle area = GetButtonArea(i);
            _spriteBatch.Draw(_pixel, area, new Color(58, 58, 84));
            DrawText(buttons[i].Text, area.Center.ToVector2(), Color.White);
        }
        foreach (Message message in _messages)
        {
            DrawText(message.Text, message.Position, Color.Orange * message.Opacity);
        }
        _spriteBatch.End();
        base.Draw(gameTime);
    }

    private void DrawPiece(Piece piece, Vector2 centre, string label)
    {
        bool isWhite = Enums.GetColor(piece) == TeamColor.White;
        // Gold for the selected piece overrides its colour, and its label turns black.
        Color fill = piece == _selectedPiece ? Color.Gold : isWhite ? new Color(225, 220, 205) : new Color(70, 70, 78);
        DrawHexagon(centre, fill);
        DrawText(label, centre, isWhite || piece == _selectedPiece ? Color.Black : Color.White);
    }

    private void DrawHexagon(Vector2 centre, Color color)
    {
        // The origin (HexSize, HexSize) centres the 64-pixel texture on centre, and the scale of
        // 0.94 leaves a thin gap between neighbouring cells.
        _spriteBatch.Draw(_hexagon, centre, null, color, 0f, new Vector2(HexSize), 0.94f, SpriteEffects.None, 0f);
    }

    private void DrawText(string text, Vector2 centre, Color color)
    {
        // Subtracting half the measured size centres the text on the given point.
        _spriteBatch.DrawString(_font, text, centre - _font.MeasureString(text) / 2, color);
    }
}
