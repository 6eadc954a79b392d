/*
 * Keeps the player's coin balance, total spent coins and two unsynced deltas in PlayerPrefs, and
 * notifies registered listeners when the shown balance changes. AddCoins and RemoveCoins adjust
 * the absolute values and the deltas together, then call PendingsManager.SendPendings.
 * UpdateFromServerState overwrites the absolutes from the server and zeroes the matching delta. An
 * in-memory count of uncommitted coins is subtracted from the stored total to give the balance the
 * UI shows.
 */
using UnityEngine;
using System.Collections.Generic;

public interface iCoinsManagerListener {
	void onCoinsChanged ();
}

public class CoinsManager {

	private static CoinsManager m_instance;

	List<iCoinsManagerListener> delegates;
	int uncommitedTransactions;

	private CoinsManager() {
		uncommitedTransactions = 0;
		delegates = new List<iCoinsManagerListener> ();
	}

	public static CoinsManager Instance{
		get {
			if (m_instance == null) {
				m_instance = new CoinsManager();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// Stored coins minus uncommitted amounts. For example, 100 stored with 30 uncommitted shows
	/// 70.
	/// </summary>
	public int CurrentBalance {
		get {
			return CurrentCoins - uncommitedTransactions;
		}
	}

	/// <summary>
	/// PlayerPrefs.GetInt returns 0 for a missing key, so an unset balance reads as zero.
	/// </summary>
	public int CurrentCoins {
		get {
			return PlayerPrefs.GetInt ("coins");
		}
	}

	public int Delta {
		get {
			return PlayerPrefs.GetInt ("deltaCoins");
		}
	}

	public int SpentCoins {
		get {
			return PlayerPrefs.GetInt ("spentcoins");
		}
	}

	public int SpentDelta {
		get {
			return PlayerPrefs.GetInt ("spentdeltaCoins");
		}
	}

	public void UpdateSpentDelta (int n) {
		int d = SpentDelta;
		d += n;
		PlayerPrefs.SetInt ("spentdeltaCoins", d);
	}

	public void UpdateDelta (int n) {
		int d = Delta;
		d += n;
		PlayerPrefs.SetInt ("deltaCoins", d);
	}

	public void UpdateCurrentSpentCoins (int n) {
		PlayerPrefs.SetInt ("spentcoins", n);
	}

	public void UpdateCurrentCoins (int n) {
		PlayerPrefs.SetInt ("coins", n);
	}

	public void AddCoins (int n) {
		int c = CurrentCoins;
		c += n;
		UpdateDelta (n);
		UpdateCurrentCoins (c);
		PendingsManager.Instance.SendPendings (string.Empty);
		InformUI ();
		AudioClip sound = (AudioClip) Resources.Load ("sounds/" + "coinsEarned", typeof(AudioClip));
		SoundEffectsManager.Instance.PlayEffect (sound);
	}

	/// <summary>
	/// Removing 20 from 50 leaves coins at 30, lowers deltaCoins by 20, and raises both spentcoins
	/// and spentdeltaCoins by 20.
	/// </summary>
	public void RemoveCoins (int n) {
		int s = SpentCoins;
		s += n;
		int c = CurrentCoins;
		c -= n;
		UpdateDelta (-n);
		UpdateSpentDelta (n);
		UpdateCurrentCoins (c);
		UpdateCurrentSpentCoins (s);
		PendingsManager.Instance.SendPendings (string.Empty);
		InformUI ();
	}

	void ResetDelta() {
		PlayerPrefs.SetInt ("deltaCoins",0);
	}
	void ResetSpentDelta() {
		PlayerPrefs.SetInt ("spentdeltaCoins",0);
	}

	public void UpdateFromServerState(JSONObject state) {
		if (state.HasField ("coins")) {
			UpdateCurrentCoins ((int)state ["coins"].i);
			ResetDelta ();
		}
		if (state.HasField ("spentcoins")) {
			UpdateCurrentSpentCoins ((int)state ["spentcoins"].i);
			ResetSpentDelta ();
		}
	}

	/// <summary>
	/// Not persisted. The amount lives only in this instance until ClearUncommited.
	/// </summary>
	public void AddUncommited(int n) {
		uncommitedTransactions += n;
		InformUI ();
	}

	public void ClearUncommited() {
		uncommitedTransactions = 0;
		InformUI ();
	}

	private void InformUI() {
		foreach (iCoinsManagerListener l in delegates) {
			l.onCoinsChanged ();
		}
	}

	public void AddListener(iCoinsManagerListener listener) {
		delegates.Add (listener);
	}

	public void RemoveListener(iCoinsManagerListener listener) {
		delegates.Remove (listener);
	}

	public void Clear() {
		ResetDelta ();
		ResetSpentDelta ();
		UpdateCurrentCoins (0);
		UpdateCurrentSpentCoins (0);
	}

	public void ResetPendings() {
		ResetDelta ();
		ResetSpentDelta ();
	}
}
