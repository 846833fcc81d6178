using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Owns one current GameState. Most rule methods are static and take the GameState to act on,
    /// so they also work on states other than _currentGameState.
    /// </summary>
    public class Engine
    {
        private GameState _currentGameState = new GameState();
        private GameSettings _gameSettings;
        private int _maxExperimentAmount;

        /// <summary>
        /// Static, so every Engine and every static helper update hashes through the same instance.
        /// </summary>
        private static ZobristHash _zobristHash = new ZobristHash();

        /// <summary>
        /// Moves waiting to be replayed, with the next one on top; LoadGameFile and UndoLastMove
        /// fill it.
        /// </summary>
        private Stack<Move> _reviewerCache = new Stack<Move>();

        public Engine(GameSettings gameSettings)
        {
            _gameSettings = gameSettings;
            InitializeGame();
        }

        public void InitializeGame(bool isAIToStart = true)
        {
            // Create new ConcurrentDictionary to store the grid to make sure that ParallelForLoop is Thread safe
            // Create Array to keep track of piece positions to improve speed efficiency from O(n) to O(1)
            // Default Player is White
            _currentGameState.Grid = new ConcurrentDictionary<HexCoord, Stack<Piece>>();
            // One slot per piece, indexed by (int)Piece. The 22 slots form the two 11-slot blocks
            // that AddNewPieceMoves scans.
            _currentGameState.PiecePositions = new HexCoord[22];
            _currentGameState.Turn = TeamColor.White;
            _currentGameState.BoardType = BoardType.Base;
            _currentGameState.BoardState = BoardState.NotStarted;
            // Every slot starts at HandCoord, which IsPieceInPlay and AddNewPieceMoves treat as
            // off the board.
            InitPieces(_currentGameState);

            _currentGameState.PlayerWhite = new Player(TeamColor.White) { Strategy = _gameSettings.GetStrategy(TeamColor.White) };
            _currentGameState.PlayerBlack = new Player(TeamColor.Black) { Strategy = _gameSettings.GetStrategy(TeamColor.Black) };

            _maxExperimentAmount = _gameSettings.ExperimentAmount;

            _currentGameState.GameHistory = new GameHistory();

            // Used when PlayerWhite is AI and PlayerBlack is Player
            // This is to avoid the AI locking or loading when waiting for the move of the PlayerBlack
            if (isAIToStart && _currentGameState.PlayerWhite.IsAI() && !_currentGameState.PlayerBlack.IsAI())
            {
                Play();
            }
        }

        public void RunSimulation()
        {
            InitializeGame();
            // InitializeGame runs first so both players carry the strategies from the current
            // settings before this check.
            if (!_currentGameState.PlayerWhite.IsAI() || !_currentGameState.PlayerBlack.IsAI())
            {
                throw new Exception("Can not run simulations when one of the players is not AI");
            }

            Console.WriteLine($"Started a total of {_maxExperimentAmount} experiments");
            for (int i = 0; i < _maxExperimentAmount; i++)
            {
                InitializeGame();
                Console.WriteLine($"Running experiment {i}...");

                while (!GameOverCheck(_currentGameState))
                {
                    Play(_currentGameState.PlayerWhite.Strategy.CalculateBestMove(_currentGameState));
                }
                Console.WriteLine($"Finished experiment {i}...");

                string fileName = $"Game[{i}]_{Enums.GetStrategy(_currentGameState.PlayerWhite.Strategy)}vs{Enums.GetStrategy(_currentGameState.PlayerBlack.Strategy)}";
                SaveGameToFile(_currentGameState, fileName);
                string text = $"Simulation[{i}] | {_currentGameState.BoardState} | {GetGameString(_currentGameState)}";
                Console.WriteLine("Writing to " + fileName + " | " + text);
            }
        }
        public static void SaveGameToFile(GameState gameState, string? fileName = "Hive.hivesave.txt", bool append = false)
        {
            // OutputPath = bin/Debug/net6.0/SaveFiles
            string folderPath = Path.Combine(".", "SaveFiles");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // With append false, an earlier save of the same name is overwritten. The folder is
            // relative to the current working directory.
            using (StreamWriter outputFile = new StreamWriter(Path.Combine(folderPath, fileName ?? ""), append))
            {
                outputFile.WriteLine(GetGameString(gameState).Trim());
            }
        }
        public void LoadGameFile(string fileName)
        {
            try
            {
                using (StreamReader inputFile = new StreamReader(fileName))
                {
                    // Both strategies are set to Human before InitializeGame so that no AI moves
                    // during the reset. This changes the shared settings object.
                    _reviewerCache.Clear();
                    _gameSettings.WhiteStrategy = Strategies.Human;
                    _gameSettings.BlackStrategy = Strategies.Human;
                    InitializeGame();

                    // [0] - BoardType
                    // [1] - BoardState
                    // [2] - Turn
                    string[] split = inputFile.ReadLine().Split(';');

                    // Walking from the last field down to index 3 pushes the first move last. It
                    // then sits on top of the stack and is popped first. Fields 0 to 2 are not
                    // used.
                    for (int i = split.Length - 1; i > 2; i--)
                    {
                        // We dont want empty moves to be added **obviously**
                        if (split[i] != "")
                        {
                            _reviewerCache.Push(Move.NormalizeString(split[i].Split()));
                        }
                    }
                }

            }
            catch
            {
                // Every failure, not only a missing file, surfaces as this ArgumentException; an
                // empty file makes ReadLine return null and ends here too.
                throw new ArgumentException("File Name was not found during the Loading!");
            }
        }
        public Stack<Move> GetReviewerCache()
        {
            return _reviewerCache;
        }
        public void CreateNewGame(string[]? input = null)
        {
            // With a history to replay, the White AI starts only after the history is replayed
            bool hasHistory = input != null && input.Skip(3).Any(move => move != "");
            InitializeGame(!hasHistory);

            if (input == null)
            {
                return;
            }

            // input uses the GetGameString layout split on ';': [0] BoardType, [1] BoardState, [2]
            // Turn, [3..] moves. Turn is never read; it follows from replaying the moves.
            if (Enum.TryParse(input[0], out BoardType boardType))
            {
                _currentGameState.BoardType = boardType;
            }
            else
            {
                throw new ArgumentException("Invalid BoardType or BoardType not supported!");
            }

            // Everything from the input after position 3 should be list of history
            for (int i = 3; i < input.Length; i++)
            {
                if (input[i] != "")
                {
                    // PlayMove enforces turn order, so the moves must alternate colours starting
                    // with White. An illegal move throws out of this method with the board only
                    // partly replayed.
                    PlayMove(_currentGameState, Move.NormalizeString(input[i].Split()));
                }
            }

            // Nothing more needs to be done within game state (Turn, History, etc...)
            if (input.Length == 1)
            {
                return;
            }

            // This is parsed after the replay, so it overrides whatever GameOverCheck set while
            // replaying.
            if (Enum.TryParse(input[1], out BoardState boardState))
            {
                _currentGameState.BoardState = boardState;
            }
            else
            {
                throw new ArgumentException("Invalid BoardState!");
            }

            // The White AI moves here only after a replay and with White to move. Without a
            // history, InitializeGame has already made that move.
            if (hasHistory && _currentGameState.Turn == TeamColor.White && _currentGameState.PlayerWhite.IsAI() && !_currentGameState.PlayerBlack.IsAI() && !GameOverCheck(_currentGameState))
            {
                Play();
            }
        }

        public string GetInfoString()
        {
            return "id HiveEngineRENTELIO v0.1";
        }

        public static string GetGameString(GameState gameState)
        {
            // This layout is read back by LoadGameFile and CreateNewGame:
            // BoardType;BoardState;Turn[turnCount];history.
            return $"{gameState.BoardType};{gameState.BoardState};{gameState.Turn}[{gameState.GameHistory.GetTurnCount()}];{gameState.GameHistory.ToString()}";
        }

        public static List<Move> GetValidMoves(GameState gameState)
        {
            List<Move> validMoves = new List<Move>();
            // GameOverCheck may set BoardState here as a side effect.
            if (GameOverCheck(gameState))
            {
                return validMoves;
            }

            Player curPlayer = GetPlayer(gameState, gameState.Turn);

            // No moves can be made before placing QueenBee from the inventory
            // Counts amount of QueenBee left in the inventory, if 0 then it wasn't played
            if (PeekPlayerInventoryPiece(gameState, PieceType.QueenBee, gameState.Turn) == Piece.NullPiece)
            {
                AddValidPieceMoves(gameState, curPlayer, validMoves);
            }

            // If player can play pieces on the grid then add new valid pieces moves
            if (curPlayer.HasUnusedPieces())
            {
                AddNewPieceMoves(gameState, curPlayer, validMoves);
            }
            return validMoves;
        }

        private static void AddNewPieceMoves(GameState gameState, Player player, List<Move> validMoves)
        {
            // On White's first move, every unused non-QueenBee piece is offered with no anchor,
            // and PlayMove places it at the origin.
            if (gameState.GameHistory.GetTurnCount() == 1 && gameState.Turn == TeamColor.White)
            {
                foreach (Piece piece in player.GetFirstUnusedPieces())
                {

                    if (Enums.GetPieceType(piece) != PieceType.QueenBee)
                    {
                        validMoves.Add(new Move(piece, Piece.NullPiece, Directions.NullDirection));
                    }
                }
            }
            else
            {
                int pieceAmountPerPlayer = 11;
                // PiecePositions holds two blocks of 11 slots, and player.Number selects which
                // block to scan; for example, Number 1 scans slots 11 to 21. At turn count 1,
                // Black instead anchors on slots 0 to 10.
                int pieceStartingIndex = gameState.GameHistory.GetTurnCount() == 1 && player.TeamColor == TeamColor.Black ? 0 : player.Number;

                for (int pieceIndex = pieceStartingIndex * pieceAmountPerPlayer; pieceIndex < pieceAmountPerPlayer + (pieceAmountPerPlayer * pieceStartingIndex); pieceIndex++)
                {
                    HexCoord coord = gameState.PiecePositions[pieceIndex];
                    if (coord == HexCoord.HandCoord)
                    {
                        continue;
                    }

                    foreach (HexCoord neighbour in coord.GetNeighbours())
                    {
                        // CanAddPieceTo checks the anchor's colour. On Black's first turn the
                        // anchor has the other colour, which is accepted because the neighbour
                        // rule applies only from turn count 2.
                        if (!gameState.Grid.ContainsKey(neighbour) && CanAddPieceTo(gameState, (Piece)pieceIndex, neighbour))
                        {
                            // The same empty cell can be reached from several anchors, so the list
                            // may hold several moves that place on one cell.
                            foreach (Piece nextPlayerPiece in player.GetFirstUnusedPieces())
                            {
                                Directions direction = Enums.GetDirectionOfHexDifference(coord, neighbour);
                                Move move = new Move(nextPlayerPiece, (Piece)pieceIndex, direction);
                                if (IsValidQueenIntroduction(gameState, move))
                                {
                                    validMoves.Add(move);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void AddValidPieceMoves(GameState gameState, Player player, List<Move> validMoves)
        {
            // IsBreakingHive removes and re-adds keys while this loop runs. ConcurrentDictionary's
            // enumerator tolerates that, where a Dictionary would throw.
            foreach (KeyValuePair<HexCoord, Stack<Piece>> kvp in gameState.Grid)
            {
                // Only the top piece of a stack can move; the pieces beneath it are skipped.
                Piece piece = kvp.Value.Peek();
                if (Enums.GetColor(piece) == gameState.Turn && !IsBreakingHive(gameState, kvp.Key))
                {
                    foreach (HexCoord neighbour in GenerateValidPieceDestinations(gameState, piece, kvp.Key))
                    {
                        foreach (HexCoord destinationCoord in neighbour.GetNeighbours())
                        {
                            Piece destinationPiece = GetTopPieceAtPosition(gameState, destinationCoord);
                            // Moves are written relative to an occupied cell next to the
                            // destination. The mover is excluded because it still sits on its
                            // source cell. Only the first other piece found is used, so each
                            // destination yields at most one move, and a destination whose only
                            // neighbour is the mover yields none.
                            if (destinationPiece != Piece.NullPiece && destinationPiece != piece)
                            {
                                Directions direction = Enums.GetDirectionOfHexDifference(destinationCoord, neighbour);
                                validMoves.Add(new Move(piece, destinationPiece, direction));
                                break;
                            }
                        }
                    }
                }
            }
        }

        private static IEnumerable<HexCoord> GenerateValidPieceDestinations(GameState gameState, Piece piece, HexCoord from)
        {
            switch (Enums.GetPieceType(piece))
            {
                case PieceType.QueenBee:
                    return GenerateValidQueenDestinations(gameState, from);
                case PieceType.Beetle:
                    return GenerateValidBeetleDestinations(gameState, from);
                case PieceType.Grasshopper:
                    return GenerateValidGrasshopperDestinations(gameState, from);
                case PieceType.SoldierAnt:
                    return (HashSet<HexCoord>)ExistsValidPath(gameState, from);
                case PieceType.Spider:
                    return (HashSet<HexCoord>)ExistsValidPath(gameState, from, null, 3);
                default:
                    return new List<HexCoord>();
            }
        }

        private static IEnumerable<HexCoord> GenerateValidQueenDestinations(GameState gameState, HexCoord from)
        {
            foreach (HexCoord neighbour in from.GetNeighbours())
            {
                if (IsValidQueenMove(gameState, from, neighbour))
                {
                    yield return neighbour;
                }
            }
        }

        private static IEnumerable<HexCoord> GenerateValidBeetleDestinations(GameState gameState, HexCoord from)
        {
            foreach (HexCoord neighbour in from.GetNeighbours())
            {
                if (IsValidBeetleMove(gameState, from, neighbour))
                {
                    yield return neighbour;
                }
            }
        }
        private static IEnumerable<HexCoord> GenerateValidGrasshopperDestinations(GameState gameState, HexCoord from)
        {
            // Loops over the six directions, relying on NullDirection coming right after the last
            // real one.
            for (Directions direction = Directions.LeftBottom; direction < Directions.NullDirection; ++direction)
            {
                HexCoord neighbour = from.GetNeighbour((int)direction);
                // The first step must land on a piece. The hop ends on the first empty cell in
                // that line, however many pieces it crosses.
                if (!gameState.Grid.ContainsKey(neighbour))
                {
                    continue;
                }
                while (gameState.Grid.ContainsKey(neighbour))
                {
                    neighbour = neighbour.GetNeighbour((int)direction);
                }
                yield return neighbour;
            }
        }


        private void InitPieces(GameState gameState)
        {
            for (int i = 0; i < 22; i++)
            {
                gameState.PiecePositions[i] = HexCoord.HandCoord;
            }
        }

        public static void SwitchTurn(GameState gameState)
        {
            // Remove Hash of old Turn
            gameState.Hash = _zobristHash.UpdateTurnHash(gameState.Hash, gameState.Turn);

            // Relies on White and Black being 0 and 1: 1 - 0 = 1, and 1 - 1 = 0.
            gameState.Turn = (TeamColor)(1 - (int)gameState.Turn);

            // Add Hash of new Turn
            gameState.Hash = _zobristHash.UpdateTurnHash(gameState.Hash, gameState.Turn);

            // This resets any end state, so callers call GameOverCheck after switching to restore
            // WhiteWins, BlackWins or Draw. The move must already be in the history for the state
            // to become InProgress.
            gameState.BoardState = gameState.GameHistory.ToString() != "" ? BoardState.InProgress : BoardState.NotStarted;
        }

        // Even if the draw is reached by looping infinitely back and forth both players can still quit
        // This is much easier than trying to find the condition for endless loop
        public static bool GameOverCheck(GameState gameState)
        {
            // Assume that all neighbours exist in the grid
            bool whiteQueenCheck = true;
            bool blackQueenCheck = true;
            // A queen counts as surrounded only when all six neighbour cells are keys in Grid.
            // That is why empty stacks must never be left as keys.
            foreach (HexCoord neighbourHexCoord in GetPiecePosition(gameState, Piece.wQ).GetNeighbours())
            {
                if (!gameState.Grid.ContainsKey(neighbourHexCoord))
                {
                    whiteQueenCheck = false;
                }
            }

            foreach (HexCoord neighbourHexCoord in GetPiecePosition(gameState, Piece.bQ).GetNeighbours())
            {
                if (!gameState.Grid.ContainsKey(neighbourHexCoord))
                {
                    blackQueenCheck = false;
                }
            }

            // Besides answering, this writes BoardState on every end result; when the game is not
            // over it leaves BoardState untouched.
            if (whiteQueenCheck && blackQueenCheck)
            {
                gameState.BoardState = BoardState.Draw;
                return true;
            }
            else if (whiteQueenCheck)
            {
                gameState.BoardState = BoardState.BlackWins;
                return true;
            }
            else if (blackQueenCheck)
            {
                gameState.BoardState = BoardState.WhiteWins;
                return true;
            }
            else if (gameState.GameHistory.GetTurnCount() >= 100)
            {
                gameState.BoardState = BoardState.Draw;
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool IsGameOverBoardState(GameState gameState)
        {
            return gameState.BoardState == BoardState.WhiteWins || gameState.BoardState == BoardState.BlackWins || gameState.BoardState == BoardState.Draw;
        }

        public GameState GetGameState()
        {
            return _currentGameState;
        }

        public GameSettings GetGameSettings()
        {
            return _gameSettings;
        }

        public void UpdateGameSettings(GameSettings newSettings)
        {
            _gameSettings = newSettings;
        }

        public static int GetStackCountAt(GameState gameState, HexCoord coord)
        {
            // Throws KeyNotFoundException for an empty cell, since empty cells have no key.
            return gameState.Grid[coord].Count;
        }


        // The amount of pieces above the target piece (0 indexed depth)
        public static int GetPieceHeightAt(GameState gameState, Piece piece, HexCoord coord)
        {
            if (!gameState.Grid.ContainsKey(coord))
            {
                throw new ArgumentException("Coordinate is empty!");
            }

            int height = 0;

            // Stack doesnt support reverse iteration
            foreach (Piece stackedPiece in gameState.Grid[coord].Reverse())
            {
                if (piece == stackedPiece)
                {
                    return height;
                }
                ++height;
            }

            throw new ArgumentException("Piece is not in the stack");
        }

        public static HexCoord GetPiecePosition(GameState gameState, Piece piece) { return gameState.PiecePositions[(int)piece]; }

        public static Piece GetTopPieceAtPosition(GameState gameState, HexCoord coord)
        {
            if (!gameState.Grid.ContainsKey(coord))
            {
                return Piece.NullPiece;
            }
            return gameState.Grid[coord].Peek();
        }

        public static Player GetPlayer(GameState gameState, TeamColor color)
        {
            if (color == TeamColor.White)
            {
                return gameState.PlayerWhite;
            }
            return gameState.PlayerBlack;
        }

        public static Piece PeekPlayerInventoryPiece(GameState gameState, PieceType pieceType, TeamColor color)
        {
            Player player = GetPlayer(gameState, color);
            return player.PeekInventoryPiece(pieceType);
        }

        public static bool IsPieceInPlay(GameState gameState, Piece piece)
        {
            return piece != Piece.NullPiece && gameState.PiecePositions[(int)piece] != HexCoord.HandCoord;
        }

        // Helper function for IsBreakingHive()
        private static void DFS(GameState gameState, HexCoord coord, HashSet<HexCoord> visited)
        {
            if (visited.Contains(coord))
            {
                return;
            }
            visited.Add(coord);
            foreach (HexCoord hexCoord in coord.GetNeighbours())
            {
                if (gameState.Grid.ContainsKey(hexCoord))
                {
                    DFS(gameState, hexCoord, visited);
                }
            }
        }

        private static bool TryAddPieceToBoard(GameState gameState, HexCoord coord, Piece piece)
        {
            // Returns true or throws; it never returns false.
            try
            {
                AddPieceToBoard(gameState, coord, piece);
                return true;
            }
            catch
            {
                throw;
            }
        }

        private static void AddPieceToBoard(GameState gameState, HexCoord coord, Piece piece)
        {
            if (gameState.Grid.ContainsKey(coord))
            {
                throw new InvalidOperationException("The coordinate you are trying to add to is already occupied!");
            }
            else if (!CanAddPieceTo(gameState, piece, coord))
            {
                throw new InvalidOperationException("Can't add to a cell that is adjacent to an enemy cell!");
            }

            gameState.Grid[coord] = new Stack<Piece>();
            gameState.Grid[coord].Push(piece);
            gameState.PiecePositions[(int)piece] = coord;
            // The inventory is taken from the player whose Turn it is, so placing must happen
            // before SwitchTurn.
            Engine.GetPlayer(gameState, gameState.Turn).RemovePieceFromInventory(piece);

            // Adding Piece to grid position
            gameState.Hash = _zobristHash.UpdateMoveHash(gameState.Hash, coord, piece, Engine.GetPieceHeightAt(gameState, piece, coord));
        }

        private static bool TryMovePieceOnBoard(GameState gameState, HexCoord sourceCoord, HexCoord destinationCoord)
        {
            // Returns true or throws; it never returns false.
            try
            {
                MovePieceOnBoard(gameState, sourceCoord, destinationCoord);
                return true;
            }
            catch
            {
                throw;
            }
        }

        private static void MovePieceOnBoard(GameState gameState, HexCoord sourceCoord, HexCoord destinationCoord)
        {
            // This checks the mover's own QueenBee through Turn, so it must run before SwitchTurn.
            if (Engine.PeekPlayerInventoryPiece(gameState, PieceType.QueenBee, gameState.Turn) != Piece.NullPiece)
            {
                throw new InvalidOperationException("Queen Bee needs to be added to the board before moving any piece!");
            }
            else if (!IsValidMove(gameState, sourceCoord))
            {
                throw new InvalidOperationException("Move is Invalid!");
            }

            Piece piece = gameState.Grid[sourceCoord].Peek();
            if (!IsPieceNotPinned(gameState, piece))
            {
                throw new InvalidOperationException("There are pieces on top of the moving piece");
            }
            else if (!IsValidPieceMove(gameState, piece, sourceCoord, destinationCoord))
            {
                throw new InvalidOperationException("Move is Invalid!");
            }

            // Removing Piece from Grid Position
            gameState.Hash = _zobristHash.UpdateMoveHash(gameState.Hash, sourceCoord, piece, Engine.GetPieceHeightAt(gameState, piece, sourceCoord));

            // The hash removal above reads the piece's height while it is still in the stack, so
            // it must come before this Pop.
            gameState.Grid[sourceCoord].Pop();
            if (!gameState.Grid.ContainsKey(destinationCoord))
            {
                gameState.Grid[destinationCoord] = new Stack<Piece>();
            }
            gameState.Grid[destinationCoord].Push(piece);
            gameState.PiecePositions[(int)piece] = destinationCoord;

            // Adding Piece to Grid Position
            gameState.Hash = _zobristHash.UpdateMoveHash(gameState.Hash, destinationCoord, piece, Engine.GetPieceHeightAt(gameState, piece, destinationCoord));

            // No more pieces left in stack, remove empty handler to save space (Require for GameOverCheck())
            if (gameState.Grid[sourceCoord].Count == 0)
            {
                gameState.Grid.Remove(sourceCoord, out _);
            }
        }

        public void Play(Move? move = null)
        {
            Player currentPlayer = GetPlayer(_currentGameState, _currentGameState.Turn);
            if (currentPlayer.IsAI())
            {
                // An AI uses a supplied move as it is and computes one only when none is given.
                move ??= currentPlayer.Strategy.CalculateBestMove(_currentGameState);
            }
            else if (move == null)
            {
                throw new ArgumentNullException(nameof(move));
            }

            PlayMove(_currentGameState, move);

            // Weird check to make the player not making a move while PlayerWhite is AI and PlayerBlack is human:
            // When the game is started, we check for IsAI() which results to true, continue on with the play, even though after
            // the 2nd move the player could be Human.
            if (!GameOverCheck(_currentGameState) && GetPlayer(_currentGameState, _currentGameState.Turn).IsAI())
            {
                // Recursive + PlayerWhite == AI && PlayerBlack == AI
                Play();
            }
        }

        public static void PlayMove(GameState gameState, Move move)
        {
            if (move == null)
            {
                throw new InvalidOperationException("Move can't be null!");
            }
            else if (ReferenceEquals(move, Move.PASS))
            {
                if (GetValidMoves(gameState).Count > 0)
                {
                    throw new InvalidOperationException("Can't pass while having valid moves!");
                }

                gameState.GameHistory.AddMove(move);
                SwitchTurn(gameState);
                return;
            }

            // GameOverCheck also writes BoardState, so a finished game is marked as such when a
            // move is rejected.
            if (GameOverCheck(gameState))
            {
                throw new InvalidOperationException("Game has ended, can't play more moves!");
            }
            else if (!IsValidColor(gameState, Enums.GetColor(move.Start)))
            {
                throw new InvalidOperationException($"Not your turn! Current player = {gameState.Turn}");
            }
            else if (!IsValidQueenIntroduction(gameState, move))
            {
                throw new InvalidOperationException("Invalid Queen introduction!");
            }

            // Pieces that are not in play yet get placed from the inventory
            if (!IsPieceInPlay(gameState, move.Start))
            {
                try
                {
                    // A placement with no End piece goes to the origin.
                    HexCoord destinationCoord = new HexCoord(0, 0);

                    // If End Piece is not present we can assume its the first '{Piece}' notation
                    if (move.End != Piece.NullPiece)
                    {
                        if (GetPiecePosition(gameState, move.End) == HexCoord.HandCoord)
                        {
                            throw new InvalidOperationException("End Piece is still in hand!");
                        }
                        // The new cell is the End piece's neighbour in move.Direction.
                        destinationCoord = GetPiecePosition(gameState, move.End).GetNeighbour((int)move.Direction);
                    }
                    if (TryAddPieceToBoard(gameState, destinationCoord, move.Start))
                    {
                        gameState.GameHistory.AddMove(move);
                        SwitchTurn(gameState);
                        GameOverCheck(gameState); // Changes BoardState
                        return;
                    }
                }
                catch
                {
                    throw;
                }
            }

            // Normal Piece Moving

            // End Piece cant be null and cant be outside the grid
            if (!IsPieceInPlay(gameState, move.End))
            {
                throw new InvalidOperationException("End piece is not on the Grid!");
            }
            // Start Piece cant have other pieces above it in the stack
            else if (!IsPieceNotPinned(gameState, move.Start))
            {
                throw new InvalidOperationException($"There are pieces above the {move.Start} in the stack!");
            }

            try
            {
                HexCoord sourceCoord = GetPiecePosition(gameState, move.Start);
                if (TryMovePieceOnBoard(gameState, sourceCoord, GetPiecePosition(gameState, move.End).GetNeighbour((int)move.Direction)))
                {
                    // Only board moves record OriginalPosition here. UndoLastMove treats HandCoord
                    // there as a placement to return to the inventory.
                    move.OriginalPosition = sourceCoord;
                    gameState.GameHistory.AddMove(move);
                    SwitchTurn(gameState);
                    GameOverCheck(gameState); // changes BoardState
                }
            }
            catch
            {
                throw;
            }
        }

        public static void UndoLastMove(GameState gameState, Stack<Move>? reviewerCache = null)
        {
            Move move = gameState.GameHistory.GetLastMove();
            // Undone moves are pushed here so they come back out in reverse order of undoing.
            if (reviewerCache != null)
            {
                reviewerCache.Push(move);
            }

            HexCoord moveTo = move.OriginalPosition;
            Piece from = move.Start;
            HexCoord moveFrom = GetPiecePosition(gameState, from);

            // Switching first makes Turn the colour that made the move, which the inventory return
            // below relies on. The piece is taken from the top of its stack, so only the last
            // applied move can be undone this way.
            SwitchTurn(gameState);

            // Removing Piece from Hash
            gameState.Hash = _zobristHash.UpdateMoveHash(gameState.Hash, moveFrom, from, Engine.GetPieceHeightAt(gameState, from, moveFrom));

            // Same order as in MovePieceOnBoard: hash with the height first, then Pop.
            gameState.Grid[moveFrom].Pop();

            // No more pieces left in stack, remove empty handler to save space (Require for GameOverCheck())
            if (gameState.Grid[moveFrom].Count == 0)
            {
                gameState.Grid.Remove(moveFrom, out _);
            }

            gameState.PiecePositions[(int)from] = moveTo;
            // Player placed it, simply add it back to the inventory and call it a day
            if (moveTo == HexCoord.HandCoord)
            {
                GetPlayer(gameState, gameState.Turn).AddPieceToInventory(from);
                return;
            }

            // Add the piece back to the Grid
            if (!gameState.Grid.ContainsKey(moveTo))
            {
                gameState.Grid[moveTo] = new Stack<Piece>();
            }

            // Adding Piece Back to the Legacy Grid Position
            gameState.Grid[moveTo].Push(from);
            gameState.Hash = _zobristHash.UpdateMoveHash(gameState.Hash, moveTo, from, GetPieceHeightAt(gameState, from, moveTo));
        }

        /// Checks if a valid path exists from point 'from' to optional point 'to'
        /// 'to' being optional is for some pieces that have flexsibility of multiple valid targets
        private static object ExistsValidPath(GameState gameState, HexCoord from, HexCoord? to = null, int? pathMaxLen = null)
        {
            int length = 0;
            Queue<(HexCoord, int, HexCoord)> Q = new Queue<(HexCoord, int, HexCoord)>(); // level order traversal, with the node each step came from
            Q.Enqueue((from, length, from));

            // Piece needs to be popped before checking for GetNeighbours due to AntMove Path needing to start and end at the same position
            Piece fromPiece = gameState.Grid[from].Pop();

            HashSet<HexCoord> visited = new HashSet<HexCoord>{
                from
            };

            // Multiple possible End Nodes (Valid Destinations)
            HashSet<HexCoord> validDestinations = new HashSet<HexCoord>();

            while (Q.Count != 0)
            {
                (HexCoord hexCoord, length, HexCoord previous) = Q.Dequeue();
                // Levels leave the queue in order, so the first entry longer than pathMaxLen means
                // every path of the exact length has already been seen.
                if (pathMaxLen != null && length > pathMaxLen)
                {
                    break;
                }

                if (to != null && hexCoord == to)
                {
                    if (pathMaxLen == null || length == pathMaxLen)
                    {
                        // Every exit has to push the popped piece back; a return that skips this
                        // leaves the piece off the board.
                        gameState.Grid[from].Push(fromPiece);
                        return true;
                    }
                }

                foreach (HexCoord neighbour in hexCoord.GetNeighbours())
                {
                    // Skip Nodes that are already visited, a path of pathMaxLen (3) only may not step back onto its own nodes
                    bool isUnvisited = pathMaxLen == null ? !visited.Contains(neighbour) : neighbour != previous && neighbour != from;

                    // Skip Nodes that are not free
                    bool isFree = !gameState.Grid.ContainsKey(neighbour) || gameState.Grid[neighbour].Count == 0;

                    // Make sure is not an invalid IsIsolated situation
                    bool hasSlideIn = CanSlideIn(gameState, hexCoord, neighbour);

                    // Make sure piece will not be isolated from the hive
                    bool isNotIsolated = IsNotIsolated(gameState, hexCoord, neighbour);

                    if (isUnvisited && isFree && hasSlideIn && isNotIsolated)
                    {
                        Q.Enqueue((neighbour, length + 1, hexCoord));
                        visited.Add(neighbour);

                        // For an Ant, every reachable cell is a destination. For a Spider, only
                        // cells reached on the third step count. Example: from -> a -> b -> c adds
                        // only c.
                        if (to == null && (pathMaxLen == null || length + 1 == pathMaxLen))
                        {
                            validDestinations.Add(neighbour);
                        }
                    }
                }
            }

            gameState.Grid[from].Push(fromPiece);

            // Check if 'to' has been declared and is only reachable in a path of pathMaxLen
            // Advantages of checking for pathMaxLen: BFS and thus no RAM issues
            // Disadvantages of checking for pathMaxLen: Could have been a DFS and found it sooner without going through the entire Grid
            if (to != null)
            {
                return false;
            }

            // Return all valid destinations
            return validDestinations;
        }

        // If the destination position is suroundned by any pieces of its own neighbours then its not isolated
        private static bool IsNotIsolated(GameState gameState, HexCoord from, HexCoord to)
        {
            // Two adjacent hexes share exactly two neighbours. One of them must be occupied so the
            // piece keeps contact with the hive during the step.
            foreach (HexCoord next in from.GetNeighbours().Intersect(to.GetNeighbours()))
            {
                if (gameState.Grid.ContainsKey(next) && gameState.Grid[next].Count > 0)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Applies to all single and double stacked pieces.
        /// 
        /// Checks if the move Destination is not Empty and the source is not breaking the hive.
        /// </summary>
        private static bool IsValidMove(GameState gameState, HexCoord source)
        {
            // Grid doesnt contain the source prompted OR the source is empty ==> source out of bounds
            if (!gameState.Grid.ContainsKey(source) || gameState.Grid[source].Count == 0)
            {
                return false;
            }
            // Source cant break the hive by moving out
            else if (IsBreakingHive(gameState, source))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// A piece that is being moved can't have any other piece above it in the stack in order for it to move.
        /// </summary>
        public static bool IsPieceNotPinned(GameState gameState, Piece piece)
        {
            HexCoord source = gameState.PiecePositions[(int)piece];
            return GetTopPieceAtPosition(gameState, source) == piece;
        }

        /// <summary>
        /// Applies to all single stacked pieces and double stacked's climbing and jumping ontop of other pieces.
        /// 
        /// Checks if the move Wont Climb Ontop of another pieces Stack
        /// </summary>
        private static bool IsValidGroundHeight(GameState gameState, HexCoord destination)
        {
            // Only an empty destination counts as ground level.
            int end = gameState.Grid.ContainsKey(destination) ? gameState.Grid[destination].Count : 0;
            return end == 0;
        }

        /// <summary>
        /// Applies to pieces that can climb (Beetle).
        /// 
        /// Checks if the move is not blocked by a higher gate of the two pieces beside it AND
        /// the move is not made on the ground level
        /// 
        /// Does not include that the source has any pieces above it in the stack, if that is the case
        /// then  it means that he climbing piece is pinned from moving by an another piece, this is not the job of the move validator
        /// </summary>
        private static bool IsValidClimbMove(GameState gameState, HexCoord source, HexCoord destination)
        {
            Directions direction = Enums.GetDirectionOfHexDifference(source, destination);
            HexCoord leftOfSource = source.GetNeighbour((((int)direction - 1) + 6) % 6);
            HexCoord rightOfSource = source.GetNeighbour((((int)direction + 1) + 6) % 6);
            int leftEnd = gameState.Grid.ContainsKey(leftOfSource) ? gameState.Grid[leftOfSource].Count : 0;
            int rightEnd = gameState.Grid.ContainsKey(rightOfSource) ? gameState.Grid[rightOfSource].Count : 0;
            int start = gameState.Grid[source].Count - 1;
            int end = gameState.Grid.ContainsKey(destination) ? gameState.Grid[destination].Count : 0;
            // The gate blocks only when both side stacks are taller than both the mover's height
            // after leaving (start) and the destination height (end). Example: start 0, end 1 with
            // sides 2 and 2 is blocked, while sides 2 and 1 pass. The second clause leaves
            // ground-to-ground moves to the slide rules.
            return (start >= leftEnd || start >= rightEnd || end >= leftEnd || end >= rightEnd) && (start != 0 || end != 0);
        }

        /// <summary>
        /// Checks if the move Destination height is the same as the source height           
        /// </summary>
        private static bool IsSameHeight(GameState gameState, HexCoord source, HexCoord destination)
        {
            // start is the mover's height once it leaves. Examples: a single piece moving to an
            // empty cell gives 0 == 0, and a beetle on one piece moving onto one piece gives 1 ==
            // 1.
            int start = gameState.Grid[source].Count - 1;
            int end = gameState.Grid.ContainsKey(destination) ? gameState.Grid[destination].Count : 0;
            if (start != end)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies to all not double stacked pieces.
        /// 
        /// Checks that the piece is not squeezed between two surrounding pieces on its way to the destination
        /// </summary>
        private static bool CanSlideIn(GameState gameState, HexCoord source, HexCoord destination)
        {
            Directions direction = Enums.GetDirectionOfHexDifference(source, destination);
            // The flanking cells wrap modulo 6, so direction 0 is flanked by 5 and 1, since (0 - 1
            // + 6) % 6 = 5.
            HexCoord leftOfSource = source.GetNeighbour((((int)direction - 1) + 6) % 6);
            HexCoord rightOfSource = source.GetNeighbour((((int)direction + 1) + 6) % 6);
            // Blocked only when both flanking cells hold pieces; one free side lets the piece
            // slide.
            return !(gameState.Grid.ContainsKey(leftOfSource) && gameState.Grid[leftOfSource].Count > 0 && gameState.Grid.ContainsKey(rightOfSource) && gameState.Grid[rightOfSource].Count > 0);
        }

        /// <summary>
        /// Checks if the hive gets split when the piece moves out of the source
        /// </summary>
        public static bool IsBreakingHive(GameState gameState, HexCoord source)
        {
            // Pop the piece out and count amount of coordinates to not get off by 1
            Piece piece = gameState.Grid[source].Pop();
            int lengthOffset = 0;
            // An emptied cell is taken out of Grid so DFS cannot walk through it. It is re-added
            // before the final count, and lengthOffset accounts for that extra key.
            if (gameState.Grid[source].Count == 0)
            {
                gameState.Grid.Remove(source, out _);
                lengthOffset = 1;
            }

            // We just need to cross check if
            // 0 -> Grid.Count == 0       (Entire Grid is empty) -> Game start OR only 0 or 1 pieces left in the entire game
            // 1 -> Can go from any point in the Grid except the missing piece and check if it goes through the entire Grid
            HexCoord firstCoord = gameState.Grid.Keys.FirstOrDefault(coord => coord != source);
            if (firstCoord == HexCoord.HandCoord)
            {
                // Refreeze and leave the Grid as it was prompted
                gameState.Grid[source].Push(piece);
                return false;
            }

            HashSet<HexCoord> visited = new HashSet<HexCoord>();
            DFS(gameState, firstCoord, visited);

            // Reinsert the coordinate and push the piece back in
            if (!gameState.Grid.ContainsKey(source))
            {
                gameState.Grid[source] = new Stack<Piece>();
            }
            gameState.Grid[source].Push(piece);

            // Example: cells A, B and C in a row. Lifting B, DFS from A reaches 1 cell, and 1 + 1
            // != 3, so the hive breaks. Lifting A, DFS from B reaches 2 cells, and 2 + 1 == 3, so
            // the hive holds.
            return visited.Count + lengthOffset != gameState.Grid.Count;
        }
        /// <summary>
        /// Checks the turn color is the same as the passed color
        /// </summary>
        public static bool IsValidColor(GameState gameState, TeamColor color)
        {
            return color == gameState.Turn;
        }

        public static bool CanAddPieceTo(GameState gameState, Piece piece, HexCoord to)
        {
            // From turn count 2 on, every occupied neighbour's top piece must share the new
            // piece's colour. At turn count 1 any cell is accepted, so Black can place next to
            // White. Whether 'to' itself is empty is left to the caller.
            if (gameState.GameHistory.GetTurnCount() > 1)
            {
                foreach (var coord in to.GetNeighbours())
                {
                    if (gameState.Grid.ContainsKey(coord) && Enums.GetColor(Engine.GetTopPieceAtPosition(gameState, coord)) != Enums.GetColor(piece))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool IsPieceImmobile(GameState gameState, HexCoord piecePos)
        {
            PieceType pieceType = Enums.GetPieceType(GetTopPieceAtPosition(gameState, piecePos));
            int neighbourCount = 0;

            bool isFreeable = false;

            // Outcomes: one neighbour means movable. No matching direction and fewer than 5
            // neighbours means movable. No match with 5 or 6 neighbours means movable only for
            // Beetle and Grasshopper. Any match with 2 or more neighbours means immobile.
            for (Directions direction = Directions.LeftBottom; direction < Directions.NullDirection; ++direction)
            {
                HexCoord neighbourPosition = piecePos.GetNeighbour((int)direction);
                HexCoord leftPosition = piecePos.GetNeighbour((((int)direction - 1) + 6) % 6);
                HexCoord rightPosition = piecePos.GetNeighbour((((int)direction + 1) + 6) % 6);

                if (gameState.Grid.ContainsKey(neighbourPosition))
                {
                    ++neighbourCount;
                }

                // A direction matches when its cell is occupied with both flanks empty, or when it
                // is empty with both flanks occupied.
                bool turtledFromLeft = gameState.Grid.ContainsKey(neighbourPosition) && !gameState.Grid.ContainsKey(leftPosition) && !gameState.Grid.ContainsKey(rightPosition);
                bool turtledFromRight = !gameState.Grid.ContainsKey(neighbourPosition) && gameState.Grid.ContainsKey(leftPosition) && gameState.Grid.ContainsKey(rightPosition);

                if (turtledFromLeft || turtledFromRight)
                {
                    isFreeable = true;
                }
            }

            // Single neighbour, free to move
            if (neighbourCount == 1)
            {
                return false;
            }

            // Not turtled, free to move
            if (!isFreeable && neighbourCount < 5)
            {
                return false;
            }

            // Beetles and Grasshoppers can still climb or jump out
            if (!isFreeable)
            {
                if (pieceType == PieceType.Beetle || pieceType == PieceType.Grasshopper)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsValidQueenIntroduction(GameState gameState, Move move)
        {
            // End of the 4th turn without a QueenBee in play
            if (gameState.GameHistory.GetTurnCount() == 4 && Enums.GetPieceType(move.Start) != PieceType.QueenBee && PeekPlayerInventoryPiece(gameState, PieceType.QueenBee, gameState.Turn) != Piece.NullPiece)
            {
                // At turn count 4, a player whose QueenBee is still in the inventory may only play
                // the QueenBee.
                return false;
            }

            // Starting Move can't be made with the QueenBee
            if (gameState.GameHistory.GetTurnCount() == 1 && Enums.GetPieceType(move.Start) == PieceType.QueenBee)
            {
                // Neither colour may open with the QueenBee.
                return false;
            }
            return true;
        }

        private static bool IsValidPieceMove(GameState gameState, Piece piece, HexCoord from, HexCoord to)
        {
            switch (Enums.GetPieceType(piece))
            {
                case PieceType.QueenBee:
                    return IsValidQueenMove(gameState, from, to);
                case PieceType.Spider:
                    return IsValidSpiderMove(gameState, from, to);
                case PieceType.Beetle:
                    return IsValidBeetleMove(gameState, from, to);
                case PieceType.Grasshopper:
                    return IsValidGrasshopperMove(gameState, from, to);
                case PieceType.SoldierAnt:
                    return IsValidAntMove(gameState, from, to);
                default:
                    return false;
            }
        }

        private static bool IsValidQueenMove(GameState gameState, HexCoord from, HexCoord to)
        {
            return HexCoord.IsAdjacent(from, to) && IsNotIsolated(gameState, from, to) && IsValidGroundHeight(gameState, to) && CanSlideIn(gameState, from, to);
        }

        private static bool IsValidBeetleMove(GameState gameState, HexCoord from, HexCoord to)
        {
            // Same-height moves need contact and room to slide; any change of height goes through
            // the climb gate instead.
            return HexCoord.IsAdjacent(from, to) && ((IsSameHeight(gameState, from, to) && IsNotIsolated(gameState, from, to) && CanSlideIn(gameState, from, to)) || IsValidClimbMove(gameState, from, to));
        }

        private static bool IsValidSpiderMove(GameState gameState, HexCoord from, HexCoord to)
        {
            return (bool)ExistsValidPath(gameState, from, to, 3);
        }

        private static bool IsValidAntMove(GameState gameState, HexCoord from, HexCoord to)
        {
            return (bool)ExistsValidPath(gameState, from, to);
        }

        private static bool IsValidGrasshopperMove(GameState gameState, HexCoord from, HexCoord to)
        {
            Directions direction = Enums.GetDirectionOfHexDifference(from, to);
            if (direction == Directions.NullDirection)
            {
                return false;
            }
            HexCoord lastPosition = from.GetNeighbour((int)direction);
            if (!gameState.Grid.ContainsKey(lastPosition))
            {
                return false;
            }
            while (gameState.Grid.ContainsKey(lastPosition))
            {
                lastPosition = lastPosition.GetNeighbour((int)direction);
            }
            return lastPosition == to;
        }
    }
}
