/*
 * Drives the dragon offer through its life. Its length comes from the DragonDiscountDuration
 * remote setting in hours, its start and end are kept in preferences as minute counts, and its end
 * tells listeners and reloads the store products. The constructor initialises purchasing and runs
 * a frame so the products exist before any offer.
 */
using System;
using UnityEngine;
using Xunit;

public class DragonDiscountTests : GameTest, DragonDiscountManager.IDragonOffersListener
{
	int ended;

	void DragonDiscountManager.IDragonOffersListener.onDragonOfferEnded() { ended++; }

	public DragonDiscountTests()
	{
		Purchaser.Instance().InitializePurchasing();
		EngineLoop.Frame();
	}

	[Fact]
	public void AnOfferRunsForTheHoursOfTheSettingsAndItsEndReloadsTheStore()
	{
		RemoteSettings.Set("DragonDiscountDuration", 48);
		RemoteSettings.ForceUpdate();
		DragonDiscountManager d = DragonDiscountManager.Instance;
		d.AddListener(this);
		d.StartOffer();
		// A 48-hour offer shows one second under, 47:59:59, and its saved end minus start is 48 ×
		// 60 = 2880 minutes.
		Assert.Equal("47:59:59", d.TimeToExpire());
		Assert.Equal(48 * 60, PlayerPrefs.GetInt("dragonOfferEndTicks") - PlayerPrefs.GetInt("dragonOfferStartTicks"));
		ProductsManager.Instance.Products.Clear();
		d.EndOffer();
		Assert.Equal(1, ended);
		Assert.Equal(0, PlayerPrefs.GetInt("dragonOffer"));
		// The products were cleared, so the six counted here can only come from the reload done by
		// EndOffer.
		Assert.Equal(6, ProductsManager.Instance.Products.Count);
		Assert.Equal(string.Empty, d.TimeToExpire());
	}

	[Fact]
	public void AnOfferPastItsEndIsEndedWhenPolledOrByTheTimerOnStart()
	{
		DragonDiscountManager d = DragonDiscountManager.Instance;
		d.AddListener(this);
		d.StartOffer();
		// With the end in the past, the next TimeToExpire call ends the offer and notifies the
		// listener.
		d.ActiveOfferEnd = DateTime.Now.AddMinutes(-1);
		Assert.Equal(string.Empty, d.TimeToExpire());
		Assert.Equal(1, ended);

		// Same unit as the saved ticks, whole minutes, so the end can be set two minutes ahead.
		int now = (int)(DateTime.Now.Ticks / TimeSpan.TicksPerMinute);
		PlayerPrefs.SetInt("dragonOffer", 1);
		d = Fresh<DragonDiscountManager>();
		d.AddListener(this);
		// Restored from the saved flag, the offer counts as active until the first frame ends it.
		Assert.True(d.ActiveOffer);
		EngineLoop.Frame();
		Assert.False(d.ActiveOffer);
		Assert.Equal(2, ended);

		PlayerPrefs.SetInt("dragonOffer", 1);
		PlayerPrefs.SetInt("dragonOfferEndTicks", now + 2);
		d = Fresh<DragonDiscountManager>();
		// After 59 seconds of a two-minute end, between one and two minutes remain.
		EngineLoop.RunFor(59);
		Assert.StartsWith("00:01:", d.TimeToExpire());
		// a new offer outlasts the restored one's timer
		d.StartOffer();
		// The 62 seconds pass the restored end, yet the new offer stays active and no third end is
		// reported.
		EngineLoop.RunFor(62);
		Assert.True(d.ActiveOffer);
		Assert.Equal(2, ended);
	}
}
