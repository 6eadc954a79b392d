/*
 * Tracks which star-threshold chests the player has opened and stores them in PlayerPrefs as JSON
 * integer arrays. Two lists are kept together: the full set of opened chests, and a delta of
 * chests opened since the pending changes were last reset. OpenChest logs analytics, appends to
 * both lists, saves both and then calls PendingsManager.SendPendings. UpdateFromServerState
 * replaces only the full list, and ResetPendings empties only the delta.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.Analytics.Experimental;

public class ChestsManager {


	public int[] ChestStarPoints { 
		get {
			return chestStarPoints;
		}
	}

	/// <summary>
	/// Star totals at which a chest unlocks. Chests are identified by these values, not by their
	/// indexes.
	/// </summary>
	int[] chestStarPoints = new int[] {21,45,90,135,180,225,270,315,360,405,450};

	private static ChestsManager m_instance;
	List<int> openedchests;
	List<int> deltaOpenedChests;

	private ChestsManager() {
		openedchests = OpenedChestsFromPreferences ("openedChests");
		deltaOpenedChests = OpenedChestsFromPreferences ("deltaopenedChests");
	}

	public static ChestsManager Instance{
		get {
			if (m_instance == null) {
				m_instance = new ChestsManager();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// A missing key reads as "[]", so a fresh install gives an empty list. Each element's integer
	/// field is narrowed to int.
	/// </summary>
	List<int> OpenedChestsFromPreferences(string key) {
		List<int> ret = new List<int> ();
		string ser = PlayerPrefs.GetString (key,"[]");
		var l = new JSONObject (ser);
		var list = l.list;
		foreach (JSONObject j in list) {
			ret.Add ((int)j.i);
		}
		return ret;
	}

	/// <summary>
	/// Maps req to a reward slot: index 0 gives 5, and later indexes cycle through 0 to 4. For
	/// example, 45 (index 1) gives 0, 90 gives 1 and 270 (index 6) gives 0. A req not in the table
	/// returns -1 but is still logged and recorded as opened.
	/// </summary>
	public int OpenChest(int req) {
		int id = -1;
		for (int i = 0; i < chestStarPoints.Length; i++) {
			if (chestStarPoints [i] == req) {
				id = i;
				break;
			}
		}
		if (id > -1) {
			if (id == 0) {
				id = 5;
			} else {
				id = (id - 1) % 5;
			}
		}
		Dictionary<string,object> eventDict = new Dictionary<string,object> ();
		eventDict["chest"] = req;
    	AnalyticsEvent.Custom("chestOpened", eventDict);

		FacebookAnalyticsManager.LogChestOpenedEvent (req);
		openedchests.Add (req);
		deltaOpenedChests.Add (req);
		OpenedChestsToPreferences (openedchests,"openedChests");
		OpenedChestsToPreferences (deltaOpenedChests,"deltaopenedChests");
		PendingsManager.Instance.SendPendings (string.Empty);
		return id;
	}

	void OpenedChestsToPreferences(List<int> l,string key) {
		JSONObject j = OpenedChestsJson (l);
		PlayerPrefs.SetString (key,j.ToString());
	}

	public JSONObject OpenedChestsJson(List<int> l) {
		JSONObject ret = new JSONObject(JSONObject.Type.ARRAY);
		foreach (int i in l) {
			ret.Add (i);
		}
		return ret;
	}

	public bool isOpened(int req) {
		return openedchests.Contains (req);
	}

	/// <summary>
	/// Overwrites the stored full list with the server's chests value as it comes, then re-parses
	/// it. The delta list is not touched.
	/// </summary>
	public void UpdateFromServerState(JSONObject state) {
		if (state.HasField ("chests")) {
			var o = state ["chests"];
			PlayerPrefs.SetString ("openedChests", o.ToString());
			openedchests=OpenedChestsFromPreferences("openedChests");
		}
		return;
	}

	public void Clear() {
		openedchests.Clear ();
		OpenedChestsToPreferences (openedchests,"openedChests");
		ResetPendings ();
	}

	public void ResetPendings() {
		deltaOpenedChests.Clear ();
		OpenedChestsToPreferences (deltaOpenedChests,"deltaopenedChests");
	}

	public List<int> DeltaOpenedChests {
		get {
			return deltaOpenedChests;
		}
	}
}
