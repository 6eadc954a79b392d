/*
 * Decides once per calendar day whether the daily bonus should be shown, and advances a 1-to-10
 * progress counter kept in PlayerPrefs along with the last shown date.
 */
using UnityEngine;
using System;
using UnityEngine.Analytics.Experimental;

public class DailyBonusManager {

	DateTime lastDateShown;

	public DailyBonusManager () {

	}

	/// <summary>
	/// Compares dates at midnight. A gap of exactly one day advances progress, with 10 wrapping to
	/// 1. A longer gap resets progress to 1; this includes the first run, where the stored date is
	/// DateTime.MinValue.
	/// </summary>
	public bool Check() {
		lastDateShown = lastFromPreferences ();
		DateTime d = DateTime.Now;
		DateTime t = new DateTime (d.Year, d.Month, d.Day);
		if (lastDateShown == t) {
			return false;
		}
		if (t.Subtract(lastDateShown).Days > 1) {
			AnalyticsEvent.Custom("DailyBonusReset", null);
			FacebookAnalyticsManager.LogDailyBonusReset ();
			PlayerPrefs.SetInt ("lastBonusProgress",1);
		} else {
			int progress = GetProgress ();
			progress++;
			if (progress > 10) {
				AchievementsManager.Instance.CheckDevoutedAchievment ();
				progress = 1;
				AnalyticsEvent.Custom("DailyBonusRestart", null);
				FacebookAnalyticsManager.LogDailyBonusRestart ();
			}
			PlayerPrefs.SetInt ("lastBonusProgress",progress);
		}
		lastToPreferences (t);
		return true;
	}
		

	DateTime lastFromPreferences() {
		string stored = PlayerPrefs.GetString ("lastBonusDate",string.Empty);
		if (stored.Length == 0) {
			return DateTime.MinValue;
		} else {
			string[] a = stored.Split ('-');
			return new DateTime (Convert.ToInt32 (a [0]), Convert.ToInt32 (a [1]), Convert.ToInt32 (a [2]));
		}
	}

	/// <summary>
	/// Written unpadded as year-month-day, which lastFromPreferences splits on '-'.
	/// </summary>
	void lastToPreferences(DateTime d) {
		string stored = d.Year.ToString () + "-" + d.Month.ToString () + "-" + d.Day.ToString ();
		PlayerPrefs.SetString ("lastBonusDate", stored);
	}

	public int GetProgress() {
		return PlayerPrefs.GetInt ("lastBonusProgress",0);
	}

}
