/*
 * Runs a timed dragon discount offer whose active flag and start and end times survive restarts
 * through PlayerPrefs. StartOffer opens a window whose length in hours comes from the remote
 * setting DragonDiscountDuration. The offer ends either through a direct EndOffer call or when
 * TimeToExpire finds the end has passed. Ending reloads products and notifies listeners.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DragonDiscountManager {

	public interface IDragonOffersListener {
		void onDragonOfferEnded ();
	}

	private static DragonDiscountManager m_instance;

	List<IDragonOffersListener> listeners;

	bool activeOffer;
	DateTime activeOfferStart;
	DateTime	activeOfferEnd;

	/// <summary>
	/// On load, an active offer passes its remaining seconds to OffersTimer.
	/// </summary>
	private DragonDiscountManager() {
		listeners = new List<IDragonOffersListener> ();
		activeOffer = PlayerPrefs.GetInt ("dragonOffer",0) == 1;
		int startMinutes = PlayerPrefs.GetInt ("dragonOfferStartTicks",0);
		// Minutes converted back to ticks. Seconds are lost on reload.
		activeOfferStart = new System.DateTime (startMinutes * TimeSpan.TicksPerMinute);
		int endMinutes = PlayerPrefs.GetInt ("dragonOfferEndTicks",0);
		activeOfferEnd = new System.DateTime (endMinutes * TimeSpan.TicksPerMinute);
		if (activeOffer) {
			TimeSpan d = activeOfferEnd.Subtract (DateTime.Now);
			OffersTimer.Instance.SetDragonOfferTermination ((float)d.TotalSeconds);
		}
	}

	public static DragonDiscountManager Instance{
		get {
			if (m_instance == null) {
				m_instance = new DragonDiscountManager();
			}
			return m_instance;
		}
	}

	public void AddListener(IDragonOffersListener l) {
		listeners.Add (l);
	}

	public void RemoveListener(IDragonOffersListener l) {
		listeners.Remove (l);
	}

	public void StartOffer() {
		ActiveOffer = true;
		ActiveOfferStart = DateTime.Now;
		ActiveOfferEnd = ActiveOfferStart.AddHours (RemoteSettingsManager.Instance.GetInt ("DragonDiscountDuration"));
	}

	public void EndOffer() {
		ActiveOffer = false;
		ProductsManager.Instance.LoadProducts ();
		foreach (IDragonOffersListener l in listeners) {
			l.onDragonOfferEnded ();
		}
	}

	/// <summary>
	/// Hours are total hours, not capped at 24, so 26 h 5 min 3 s gives "26:05:03". An inactive or
	/// expired offer gives an empty string.
	/// </summary>
	public string TimeToExpire() {
		DateTime now = System.DateTime.Now;
		if (activeOffer) {
			if (activeOfferEnd > now) {
				TimeSpan ret = activeOfferEnd.Subtract (now);
				int hours = (int)ret.TotalHours;
				return TwoDigits(hours) + ":" + TwoDigits(ret.Minutes) + ":" + TwoDigits(ret.Seconds);
			} else {
				EndOffer ();
				return string.Empty;
			}
		} else
			return string.Empty;
	}

	/// <summary>
	/// Pads single-digit values only; for example, 7 becomes "07".
	/// </summary>
	string TwoDigits(int n) {
		string ret = n.ToString ();
		if (ret.Length==1) {
			ret = "0"+ret;
		}
		return ret;
	}

	public bool ActiveOffer {
		get {
			return activeOffer;
		}
		set {
			activeOffer = value;
			PlayerPrefs.SetInt ("dragonOffer",activeOffer ? 1 : 0);
		}
	}

	public DateTime ActiveOfferStart {
		get {
			return activeOfferStart;
		}
		set {
			activeOfferStart = value;
			// Stored as whole minutes since DateTime's tick origin so it fits an int preference.
			var asMinutes = activeOfferStart.Ticks / TimeSpan.TicksPerMinute;
			PlayerPrefs.SetInt ("dragonOfferStartTicks",(int)asMinutes);
		}
	}

	public DateTime ActiveOfferEnd {
		get {
			return activeOfferEnd;
		}
		set {
			activeOfferEnd = value;
			var asMinutes = activeOfferEnd.Ticks / TimeSpan.TicksPerMinute;
			PlayerPrefs.SetInt ("dragonOfferEndTicks",(int)asMinutes);
		}
	}
}
