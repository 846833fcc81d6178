/// <summary>
/// Chooses the next move for a game state; AlphaBetaStrategy and HumanStrategy implement it.
/// </summary>
public interface IEngineStrategy
{
    Core.Move CalculateBestMove(Core.GameState gameState);
}
