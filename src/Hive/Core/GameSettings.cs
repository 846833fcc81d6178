/*
 * Loads each side's strategy and an experiment count from a JSON file, falling back to the
 * defaults below, and builds the engine strategy object for a given color.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Core;

// The settings of config.json, each Description being its UHP option line: Name;Type;CurrentValue;Default;Min;Max (or the enum's values)
public class GameSettings
{
    [Description("WhiteStrategy;enum;_;Human;Human;AlphaBeta")]
    public Strategies WhiteStrategy { get; set; } = Strategies.Human;

    [Description("BlackStrategy;enum;_;Human;Human;AlphaBeta")]
    public Strategies BlackStrategy { get; set; } = Strategies.Human;

    [Description("ExperimentAmount;int;_;1;1;10")]
    public int ExperimentAmount { get; set; } = 1;

    public static GameSettings Load(string path)
    {
        if (!File.Exists(path))
        {
            return new GameSettings();
        }
        // JsonStringEnumConverter lets the file give strategies by name, such as "AlphaBeta", not
        // by number.
        var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
        // A missing file and a file holding only null both yield the defaults.
        return JsonSerializer.Deserialize<GameSettings>(File.ReadAllText(path), options) ?? new GameSettings();
    }

    public IEngineStrategy GetStrategy(TeamColor color)
    {
        Strategies strategy = color == TeamColor.White ? WhiteStrategy : BlackStrategy;
        // Each call builds a fresh strategy, and any value other than AlphaBeta gives a
        // HumanStrategy.
        return strategy == Strategies.AlphaBeta ? new AlphaBetaStrategy() : new HumanStrategy();
    }
}
