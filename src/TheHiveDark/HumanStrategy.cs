/// <summary>
/// Engine strategy that never computes a move; every request throws.
/// </summary>
public class HumanStrategy : IEngineStrategy
{
    public Core.Move CalculateBestMove(Core.GameState gameState)
    {
        // Fails for any game state, including null.
        throw new Exception("no brain to calculate with");
    }
}
