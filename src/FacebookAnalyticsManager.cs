/*
 * Static helpers that send game events to Facebook App Events through FB.LogAppEvent, each
 * building a parameter dictionary from its arguments. ChestsManager and DailyBonusManager call
 * them next to their Unity Analytics events.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;


public class FacebookAnalyticsManager {

	/// <summary>
	/// Holds no state. Every member is static, so no instance is needed.
	/// </summary>
	public FacebookAnalyticsManager ()
	{
	
	}

	/// <summary>
	/// Uses the SDK's predefined achieved-level event name and fb_level parameter. The other level
	/// events use custom names with the same parameter.
	/// </summary>
	public static void LogAchievedLevelEvent (string level) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["fb_level"] = level;
		FB.LogAppEvent("fb_mobile_level_achieved",null,eventParameters);
	}

	public static void LogFailedLevelEvent (string level) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["fb_level"] = level;
		FB.LogAppEvent("Failed Level",null,eventParameters);
	}

	public static void LogAbortedLevelEvent (string level) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["fb_level"] = level;
		FB.LogAppEvent("Aborted Level",null,eventParameters);
	}

	public static void LogWheelEvent (string result) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["result"] = result;
		FB.LogAppEvent("Wheel Of Fortune",null,eventParameters);
	}

	public static void LogDailyBonusAquired (int day) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["day"] = day;
		FB.LogAppEvent("Daily Bonus Aquired",null,eventParameters);
	}

	/// <summary>
	/// Sent with no value and no parameters.
	/// </summary>
	public static void LogDailyBonusReset () {
		FB.LogAppEvent("Daily Bonus Reset",null,null);
	}

	public static void LogDailyBonusRestart () {
		FB.LogAppEvent("Daily Bonus Restart",null,null);
	}

	public static void LogChestOpenedEvent (int stars) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["starts"] = stars;
		FB.LogAppEvent("Chest Opened",null,eventParameters);
	}	

	public static void LogRewardedAdOffered (string type) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["type"] = type;
		FB.LogAppEvent("Special Ad Offered",null,eventParameters);
	}	

	public static void LogRewardedAdShown (string type) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["type"] = type;
		FB.LogAppEvent("Rewarded Ad Shown",null,eventParameters);
	}


	/// <summary>
	/// Quantity is passed as the event's value to sum, so reports can total it. The other helpers
	/// pass null there.
	/// </summary>
	public static void LogItemAquired (string item, string context, int quantity) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["item"] = item;
		eventParameters["context"] = context;
		FB.LogAppEvent("Item Aquired",quantity,eventParameters);
	}
		
	/// <summary>
	/// Same event shape as LogItemAquired, but tagged with a level instead of a context.
	/// </summary>
	public static void LogDPSpent (string item, string level, int quantity) {
		Dictionary<string, object> eventParameters = new Dictionary<string, object> ();
		eventParameters["item"] = item;
		eventParameters["fb_level"] = level;
		FB.LogAppEvent("Item Spent",quantity,eventParameters);
	}

}
