/*
 * Prints every console command with its arguments and a short description, one per line.
 */
namespace Core;

public class HelpCommand : ICommand
{
    /// <summary>
    /// Because input defaults to null, calling Execute() with no argument is what shows the list.
    /// </summary>
    public void Execute(string[]? input = null)
    {
        // Any argument array, even an empty one, skips the listing, so the command then prints
        // nothing at all.
        if (input == null)
        {
            // These lines are fixed text with no link to the commands themselves, so a renamed or
            // added command has to be edited here by hand to keep the help accurate.
            Console.WriteLine("List of all available commands:");
            Console.WriteLine("info                     <- displays information about the Engine");
            Console.WriteLine("newgame                  <- creates a new game, Base Gametype");
            // The description text itself limits this form to the Base game type.
            Console.WriteLine("newgame {GameTypeString} <- creates a new game, with a given GameType | Supports only Base Type!");
            Console.WriteLine("newgame {GameString}     <- creates a new game reading from the GameString");
            Console.WriteLine("play {MoveString}        <- plays the Move string");
            Console.WriteLine("pass                     <- plays 'pass' move");
            Console.WriteLine("validmoves               <- Returns a list of valid moves for the current player");
            Console.WriteLine("bestmove                 <- Returns a move string that the engine thinks is the most optimal. Decision is made by the AlphaBeta agent with depth 3");
            Console.WriteLine("undo                     <- undos the last move");
            Console.WriteLine("undo {MoveCount}         <- undos the {MoveCount} last moves");
            Console.WriteLine("options                  <- Returns a list of option names, their values, and etc. Follows the UHP standard");
            Console.WriteLine("save                     <- Saves the current game into a Hive.hivesave.txt file in the SaveFiles folder. Mainly used in GUI.");
            Console.WriteLine("load {filePath}          <- Loads the saved game file, which then used in preview. Mainly used in GUI.");
            Console.WriteLine("runsim                   <- Starts the simulation of the experiments. To modify the simulations, a user needs to modify the settings via 'option' or from the GUI 'settings'");
            Console.WriteLine("reviewnext               <- In the review, go to the next move played. Used mainly in GUI, for reviews of the saved games.");
            Console.WriteLine("reviewprev               <- In the review, go to the previouis move played. Used mainly in GUI, for reviews of the saved games.");
            // The text marks exit as belonging only to the terminal front end.
            Console.WriteLine("exit                     <- specific only for Terminal UI, exits the program");
        }

    }
}
