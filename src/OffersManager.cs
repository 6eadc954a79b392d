using UnityEngine;
using System;

/// <summary>
/// Coin offers: while one runs, its pack replaces the base pack of the same number in the store. A
/// non-payer is offered c1a, a payer the 'a' pack of the pack last bought. The settings with _NP
/// are for non-payers, those with _P for payers. Every value is kept in PlayerPrefs, times as
/// DateTime tick strings.
/// </summary>
public class OffersManager
{
	static OffersManager m_instance;

	// the offer of pack n is at n-1
	static readonly string[] offerProducts = new string[] {
		Purchaser.kProductCoins1a, Purchaser.kProductCoins2a, Purchaser.kProductCoins3a,
		Purchaser.kProductCoins4a, Purchaser.kProductCoins5a, Purchaser.kProductCoins6a
	};

	private OffersManager()
	{
	}

	public static OffersManager Instance
	{
		get
		{
			if (m_instance == null)
				m_instance = new OffersManager();
			return m_instance;
		}
	}

	/// <summary>
	/// The product id of the running offer, empty when none runs.
	/// </summary>
	public string ActiveOffer
	{
		get { return PlayerPrefs.GetString("activeOffer", string.Empty); }
	}

	/// <summary>
	/// The pack (1 to 6) that the running offer replaces, 0 when none runs.
	/// </summary>
	public int OfferIndex()
	{
		return Array.IndexOf(offerProducts, ActiveOffer) + 1;
	}

	/// <summary>
	/// The last pack bought, from 0 for pack 1.
	/// </summary>
	public int LastPurchaseIndex
	{
		get { return PlayerPrefs.GetInt("lastPurchaseIndex", 0); }
		set { PlayerPrefs.SetInt("lastPurchaseIndex", value); }
	}

	public int LastPurchaseSession
	{
		get { return PlayerPrefs.GetInt("lastPurchaseSession", 0); }
		set { PlayerPrefs.SetInt("lastPurchaseSession", value); }
	}

	DateTime TimeFromPreferences(string key)
	{
		return new DateTime(Convert.ToInt64(PlayerPrefs.GetString(key, "0")));
	}

	int ForPayer(string nonPayerKey, string payerKey)
	{
		return RemoteSettingsManager.Instance.GetInt(UserManager.Instance.HasMadePurchases ? payerKey : nonPayerKey);
	}

	/// <summary>
	/// True while an offer runs. Else an offer starts once the store is initialised, the sessions
	/// have reached the starting session, and the countdown of sessions and of hours since the last
	/// offer ended has passed; the store list is then reloaded with it.
	/// </summary>
	public bool ShouldStartOffer()
	{
		if (ActiveOffer.Length > 0)
			return true;
		if (!Purchaser.Instance().IsInitialized())
			return false;
		int sessions = UserManager.Instance.NSesions;
		if (sessions < ForPayer(RemoteSettingsManager.StartingCoinsOfferSession_NP, RemoteSettingsManager.StartingCoinsOfferSession_P))
			return false;
		// Before the first offer has ended there is no countdown.
		if (PlayerPrefs.HasKey("lastOfferEnd"))
		{
			if (sessions - PlayerPrefs.GetInt("lastOfferEndSession", 0) < ForPayer(RemoteSettingsManager.CountDownCoinsOfferSessions_NP, RemoteSettingsManager.CountDownCoinsOfferSessions_P))
				return false;
			if (DateTime.Now.Subtract(TimeFromPreferences("lastOfferEnd")).TotalHours < ForPayer(RemoteSettingsManager.CountDownCoinsOfferHours_NP, RemoteSettingsManager.CountDownCoinsOfferHours_P))
				return false;
		}
		string offer = UserManager.Instance.HasMadePurchases ? offerProducts[LastPurchaseIndex] : Purchaser.kProductCoins1a;
		PlayerPrefs.SetString("activeOffer", offer);
		PlayerPrefs.SetString("offerStart", DateTime.Now.Ticks.ToString());
		ProductsManager.Instance.LoadProducts();
		return true;
	}

	/// <summary>
	/// Ends the running offer once its hours are over; true when it ended it.
	/// </summary>
	public bool ShouldEndOffer()
	{
		if (ActiveOffer.Length == 0)
			return false;
		double hours = DateTime.Now.Subtract(TimeFromPreferences("offerStart")).TotalHours;
		if (hours < ForPayer(RemoteSettingsManager.CoinsOfferDuration_NP, RemoteSettingsManager.CoinsOfferDuration_P))
			return false;
		EndOffer();
		return true;
	}

	/// <summary>
	/// Clears the offer and records when, and in which session, the countdown to the next starts.
	/// </summary>
	public void EndOffer()
	{
		PlayerPrefs.SetString("activeOffer", string.Empty);
		PlayerPrefs.SetString("lastOfferEnd", DateTime.Now.Ticks.ToString());
		PlayerPrefs.SetInt("lastOfferEndSession", UserManager.Instance.NSesions);
		if (Purchaser.Instance().IsInitialized())
			ProductsManager.Instance.LoadProducts();
	}
}
