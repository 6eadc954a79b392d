/*
 * Tracks five dragon power counters, indexes 0 to 4, in PlayerPrefs. Each index has its own keys
 * for the current amount, the total spent, and the unsynced delta of each. AddPower and
 * RemovePower change the absolutes and the deltas together, call PendingsManager.SendPendings,
 * then notify listeners with the index. UpdateFromServerState overwrites the absolutes for
 * whichever indexes the server sent and zeroes those deltas. GetState reports only the current
 * amounts.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragonPowersManager {

	public interface IDragonPowersChangedListener {
		void onPowerUpChanged (int index);
	}

	private static DragonPowersManager m_instance;

	List<IDragonPowersChangedListener> listeners;

	private DragonPowersManager() {
		listeners = new List<IDragonPowersChangedListener> ();
	}

	public static DragonPowersManager Instance{
		get {
			if (m_instance == null) {
				m_instance = new DragonPowersManager();
			}
			return m_instance;
		}
	}

	public void AddListener(IDragonPowersChangedListener l) {
		listeners.Add (l);
	}

	public void RemoveListener(IDragonPowersChangedListener l) {
		listeners.Remove (l);
	}

	/// <summary>
	/// Keys are a prefix plus the index, so index 2 reads "power2". A missing key reads as 0.
	/// </summary>
	public int CurrentPower(int index) {
		return PlayerPrefs.GetInt ("power" + index.ToString ());
	}

	public int Delta(int index) {
		return PlayerPrefs.GetInt ("deltaPower"+index.ToString ());
	}

	public int SpentPower(int index) {
		return PlayerPrefs.GetInt ("spentpower"+index.ToString ());
	}

	public int SpentPowerDelta(int index) {
		return PlayerPrefs.GetInt ("spentdeltapower"+index.ToString ());
	}

	public void UpdateSpentDelta(int index, int n) {
		int d = SpentPowerDelta (index);
		d += n;
		PlayerPrefs.SetInt ("spentdeltapower" + index.ToString () , d);
	}

	void ResetSpentDelta(int index ) {
		PlayerPrefs.SetInt ("spentdeltapower"+index,0);
	}

	public void UpdateCurrentSpentPower(int index, int n) {
		PlayerPrefs.SetInt ("spentpower" + index.ToString (), n);
	}

	public void UpdateDelta(int index, int n) {
		int d = Delta (index);
		d += n;
		PlayerPrefs.SetInt ("deltaPower" + index.ToString () , d);
	}

	public void ResetDelta(int index) {
		PlayerPrefs.SetInt ("deltaPower" + index.ToString () , 0);
	}

	public void UpdateCurrentPower(int index, int n) {
		PlayerPrefs.SetInt ("power" + index.ToString () , n);
	}

	public void AddPower(int index, int n) {
		int c = CurrentPower (index);
		c += n;
		UpdateDelta (index,n);
		UpdateCurrentPower (index,c);
		PendingsManager.Instance.SendPendings (string.Empty);
		InformListeners (index);
	}

	/// <summary>
	/// Removing 3 from power 1 at 5 leaves 2, lowers deltaPower1 by 3, and raises spentpower1 and
	/// spentdeltapower1 by 3.
	/// </summary>
	public void RemovePower (int index, int n) {
		int s = SpentPower (index);
		s += n;
		int c = CurrentPower (index);
		c -= n;
		UpdateDelta (index,-n);
		UpdateSpentDelta (index,n);
		UpdateCurrentPower (index,c);
		UpdateCurrentSpentPower (index,s);
		PendingsManager.Instance.SendPendings (string.Empty);
		InformListeners (index);
	}

	/// <summary>
	/// Only indexes 0 to 4 are checked. A field missing from state leaves that index and its delta
	/// unchanged.
	/// </summary>
	public void UpdateFromServerState(JSONObject state) {
		for (int i = 0; i < 5; i++) {
			if (state.HasField ("power"+i.ToString())) {
				UpdateCurrentPower (i, (int)state ["power"+i.ToString ()].i);
				ResetDelta (i);
			}
			if (state.HasField ("spentpower"+i.ToString())) {
				UpdateCurrentSpentPower (i, (int)state ["spentpower"+i.ToString()].i);
				ResetSpentDelta (i);
			}
		}
	}

	/// <summary>
	/// Empty handler, so errors passed here are ignored.
	/// </summary>
	public void onError (ResultBase mres)
	{
	}

	public void Clear() {
		for (int i = 0; i < 5; i++) {
			ResetDelta (i);
			ResetSpentDelta (i);
			UpdateCurrentPower (i, 0);
			UpdateCurrentSpentPower (i, 0);
		}
	}

	public void InformListeners(int index) {
		foreach (IDragonPowersChangedListener l in listeners) {
			l.onPowerUpChanged (index);
		}
	}

	public void ResetPendings() {
		for (int i = 0; i < 5; i++) {
			ResetDelta (i);
			ResetSpentDelta (i);
		}
	}

	/// <summary>
	/// Keys here are "DP0" to "DP4", unlike the "power" keys used in PlayerPrefs.
	/// </summary>
	public JSONObject GetState() {
		JSONObject ret = new JSONObject(JSONObject.Type.OBJECT);
		for (int i = 0; i < 5; i++) {
			ret.AddField ("DP" + i.ToString (), CurrentPower (i));
		}
		return ret;
	}

}
