/*
 * Commands take optional string arguments, and UnExecute defaults to doing nothing.
 */
namespace Core;
public interface ICommand
{
    public abstract void Execute(string[]? input = null);
    public void UnExecute(string[]? input = null) { }
}
