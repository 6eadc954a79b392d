// Stand-in for the AppsFlyer SDK (an attribution service, not the service): events are recorded,
// nothing is sent.
using System.Collections.Generic;

public static class AppsFlyer
{
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Tracked = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Tracked.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues));
	}
}
