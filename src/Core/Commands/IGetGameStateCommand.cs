/*
 * Declares a command whose Execute call yields a GameState.
 */
namespace Core;

public interface IGetGameStateCommand
{
    GameState Execute();
}
