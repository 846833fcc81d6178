/*
 * Returns the game state held by the engine given at construction.
 */
namespace Core;

public class GetGameStateCommand : IGetGameStateCommand
{
    private Engine _engine;

    public GetGameStateCommand(Engine engine)
    {
        _engine = engine;
    }

    public GameState Execute()
    {
        return _engine.GetGameState(); 
    }
}
