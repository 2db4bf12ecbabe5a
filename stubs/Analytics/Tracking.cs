// Analytics stand-in: the service that takes the game's events can't be had here. It sends
// nothing; it prints each event: its name, then pairs of parameter name and value.
using StandIn;

public static class Tracking
{
    public static void SendEvent(string eventName, params string[] parameters)
    {
        string line = "Tracking: " + eventName;
        for (int i = 0; i + 1 < parameters.Length; i += 2)
        {
            line += (i == 0 ? ": " : ", ") + parameters[i] + "=" + parameters[i + 1];
        }
        Output.Line(line);
    }
}
