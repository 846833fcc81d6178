/*
 * Reads and writes GameSettings properties through reflection, using each property's
 * DescriptionAttribute as a semicolon-separated schema. Execute fetches the engine's settings once
 * and hands them to one of three helpers: no arguments lists every described property, "set name
 * value" parses and range-checks a value and then pushes the settings back to the engine, and "get
 * name" prints one property. Output lines repeat description fields 0, 1 and 3, put the live value
 * in field 2, and append fields 4 onward.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
namespace Core;

public class OptionsCommand : ICommand
{
    private Engine _engine;

    public OptionsCommand(Engine engine)
    {
        _engine = engine;
    }

    public void Execute(string[] input)
    {
        // SetOption changes this same object and then hands it back through UpdateGameSettings.
        GameSettings settings = _engine.GetGameSettings();

        // Other input that matches no verb or argument count falls through and does nothing.
        if (input == null)
        {
            ListOptions(settings);
        } else 
        if (input[0] == "set" && input.Length == 3)
        {
            SetOption(settings, input[1], input[2]);
        } else
        if (input[0] == "get" && input.Length == 2)
        {
            GetOption(settings, input[1]);
        }
    }

    static void ListOptions(GameSettings settings)
    {

        // Properties without a DescriptionAttribute are skipped, and a described property needs at
        // least four fields or the index [3] throws.
        foreach (var property in settings.GetType().GetProperties())
        {
            var attribute = property.GetCustomAttribute<DescriptionAttribute>();
            if (attribute != null)
            {
                var value = property.GetValue(settings)?.ToString() ?? "null";
                // For example, description "A;int;x;B;1;10" with value 5 prints "A;int;5;B;1;10",
                // where field 2 is replaced by the value.
                Console.WriteLine($"{attribute.Description.Split(';')[0]};{attribute.Description.Split(';')[1]};{value};{attribute.Description.Split(';')[3]};{string.Join(";", attribute.Description.Split(';').Skip(4))}");
            }
        }
    }

    void SetOption(GameSettings settings, string optionName, string optionValue)
    {
        foreach (var property in settings.GetType().GetProperties())
        {
            // The match ignores case, so "foo" finds a property named Foo.
            if (property.Name.Equals(optionName, StringComparison.OrdinalIgnoreCase))
            {
                var attribute = property.GetCustomAttribute<DescriptionAttribute>();
                if (attribute != null)
                {
                    // Field 1 names the type and chooses the parser below.
                    string type = attribute.Description.Split(';')[1];
                    try
                    {
                        switch (type)
                        {
                            case "bool":
                                property.SetValue(settings, bool.Parse(optionValue));
                                break;
                            case "int":
                                int newValue = int.Parse(optionValue);
                                // Fields 4 and 5 are an inclusive minimum and maximum, so "1;10"
                                // accepts 1 and 10 but rejects 11.
                                int[] range = attribute.Description.Split(';').Skip(4).Take(2).Select(int.Parse).ToArray();
                                if (newValue < range[0] || newValue > range[1])
                                {
                                    throw new ArgumentException("Value out of range");
                                }
                                property.SetValue(settings, newValue);
                                break;
                            case "enum":
                                // The value is matched against the member names of the property's
                                // own enum type.
                                var enumValue = Enum.Parse(property.PropertyType, optionValue);
                                property.SetValue(settings, enumValue);
                                break;
                            case "double":
                                double doublevalue = double.Parse(optionValue);
                                double[] rangedouble = attribute.Description.Split(';').Skip(4).Take(2).Select(double.Parse).ToArray();
                                if (doublevalue < rangedouble[0] || doublevalue > rangedouble[1])
                                {
                                    throw new ArgumentException("Value out of range");
                                }
                                property.SetValue(settings, doublevalue);
                                break;

                            default:
                                throw new ArgumentException("Unknown option type");
                        }
                        // This echoes the raw input string rather than the stored value, and it
                        // prints before the engine is updated.
                        Console.WriteLine($"{attribute.Description.Split(';')[0]};{attribute.Description.Split(';')[1]};{optionValue};{attribute.Description.Split(';')[3]};{string.Join(";", attribute.Description.Split(';').Skip(4))}");
                        _engine.UpdateGameSettings(settings);

                    }
                    catch (Exception ex)
                    {
                        // Parse and range errors are printed, not rethrown. They occur before
                        // SetValue, so the settings keep their old value and the engine is not
                        // updated.
                        Console.WriteLine("Error setting option: " + ex.Message);
                    }
                    // The method stops at the first described match, whether or not the value was
                    // set.
                    return;
                }
            }
        }
        // This is reached only when no described property has that name, and unlike bad values it
        // is thrown to the caller.
        throw new ArgumentException("Unknown option name");
    }

    void GetOption(GameSettings settings, string optionName)
    {
        foreach (var property in settings.GetType().GetProperties())
        {
            if (property.Name.Equals(optionName, StringComparison.OrdinalIgnoreCase))
            {
                var attribute = property.GetCustomAttribute<DescriptionAttribute>();
                if (attribute != null)
                {
                    // A null property value is shown as the text "null".
                    var value = property.GetValue(settings)?.ToString() ?? "null";
                    Console.WriteLine($"{attribute.Description.Split(';')[0]};{attribute.Description.Split(';')[1]};{value};{attribute.Description.Split(';')[3]};{string.Join(";", attribute.Description.Split(';').Skip(4))}");
                    return;
                }
            }
        }
        throw new ArgumentException("Unknown option name");
    }
}
