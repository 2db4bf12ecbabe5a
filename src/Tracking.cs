/// <summary>
/// Sends the game's analytics events: a name, then pairs of parameter name and value. No analytics
/// service is linked in, so the events go nowhere.
/// </summary>
public static class Tracking
{
	public static void SendEvent(string eventName, params string[] parameters)
	{
	}
}
