// The start: plays Unity's part. It registers the scenes in build order, loads the first and
// runs frames at 60 a second, feeding the touches and keys given on the command line.
using System;
using System.Globalization;
using StandIn;
using UnityEngine;

/// <summary>
/// Reads the command line as option-value pairs, setting the screen size, run length and data path,
/// and handing timed taps, drags, key presses, pauses and setting changes to the engine. Only after
/// every option is read are the scenes registered, the first scene loaded and the engine run for
/// the chosen seconds. An unknown option stops everything with exit code 2.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = 10f;
        // Options are read in pairs, so a final option without a value is skipped.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--screen":
                    string[] size = value.Split('x');
                    Screen.width = int.Parse(size[0], CultureInfo.InvariantCulture);
                    Screen.height = int.Parse(size[1], CultureInfo.InvariantCulture);
                    break;
                case "--seconds":
                    seconds = Number(value);
                    break;
                case "--data":
                    Environment.SetEnvironmentVariable(Application.DataPathVariable, System.IO.Path.GetFullPath(value));
                    break;
                case "--tap":
                    Engine.Tap(Point(Before(value, '@')), Number(After(value, '@')));
                    break;
                case "--drag":
                    string points = Before(value, '@');
                    string[] time = After(value, '@').Split('+');
                    // The value has the form "ax,ay>bx,by@time+length"; without "+length" the
                    // length is 0.5.
                    Engine.Drag(Point(Before(points, '>')), Point(After(points, '>')), Number(time[0]), time.Length > 1 ? Number(time[1]) : 0.5f);
                    break;
                case "--key":
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), Before(value, '@')), Number(After(value, '@')));
                    break;
                case "--pause":
                    Engine.Pause(Number(value));
                    break;
                case "--setting":
                    string[] at = value.Split('@');
                    string setting = After(at[0], '=');
                    // Only "on", "true" or "1" after '=' turns the setting on; any other text
                    // passes false.
                    Action change = () => AndroidSettings.Change(Before(at[0], '='), setting == "on" || setting == "true" || setting == "1");
                    // With an "@time" part the change is scheduled; without one it applies now,
                    // while the options are read.
                    if (at.Length > 1)
                    {
                        Engine.At(Number(at[1]), change);
                    }
                    else
                    {
                        change();
                    }
                    break;
                default:
                    Console.Error.WriteLine("unknown option " + args[i]);
                    return 2;
            }
        }
        Scenes.Register();
        Scenes.Resources();
        Engine.LoadFirstScene();
        Engine.Run(seconds);
        return 0;
    }

    private static string Before(string text, char separator)
    {
        // If the separator is missing, IndexOf returns -1 and Substring throws.
        return text.Substring(0, text.IndexOf(separator));
    }

    private static string After(string text, char separator)
    {
        // If the separator is missing, IndexOf + 1 is 0, so the whole text comes back.
        return text.Substring(text.IndexOf(separator) + 1);
    }

    private static float Number(string text)
    {
        // The invariant culture makes "1.5" parse the same on every locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    private static Vector2 Point(string text)
    {
        return new Vector2(Number(Before(text, ',')), Number(After(text, ',')));
    }
}
