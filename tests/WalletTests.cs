/*
 * Tests the wallet managers with a running server. Coins, tokens and dragon powers keep totals
 * plus deltas that wait for the server, and a server state replaces them. It also covers coin
 * reservations, the daily rewarded token, listener calls and the sound for earned coins. Each
 * listener call appends a word to told.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WalletTests : GameTest, iCoinsManagerListener, iTockensManagerListener, DragonPowersManager.IDragonPowersChangedListener
{
	List<string> told = new List<string>();

	void iCoinsManagerListener.onCoinsChanged() { told.Add("coins"); }
	void iTockensManagerListener.onTockensChanged() { told.Add("tockens"); }
	void DragonPowersManager.IDragonPowersChangedListener.onPowerUpChanged(int index) { told.Add("power" + index); }

	public WalletTests()
	{
		StartServer();
		MainMenuScene.BuildManagers();
	}

	[Fact]
	public void CoinsEarnedPlayTheirSoundAndWaitForTheServer()
	{
		CoinsManager coins = CoinsManager.Instance;
		coins.AddListener(this);
		coins.AddCoins(100);
		coins.AddCoins(50);
		coins.RemoveCoins(30);
		// 100 + 50 - 30 gives 120. Delta is the unsent net change and SpentDelta the unsent 30
		// spent.
		Assert.Equal(new[] { 120, 120, 30, 30 }, new[] { coins.CurrentBalance, coins.Delta, coins.SpentCoins, coins.SpentDelta });
		Assert.Equal(3, told.Count);
		// Only the two earnings play coinsEarned; removing coins plays no sound.
		Assert.Equal(new[] { "coinsEarned", "coinsEarned" }, SoundEffectsManager.Instance.Music.oneShots.Select(c => c.name));
	}

	[Fact]
	public void AReservationLowersOnlyTheBalanceAndTheServerStateReplacesTheDeltas()
	{
		CoinsManager coins = CoinsManager.Instance;
		coins.AddCoins(100);
		coins.RemoveCoins(10);
		coins.AddListener(this);
		coins.AddUncommited(30);
		// The 30 reserved lowers the balance from 90 to 60, but CurrentCoins stays at 100 - 10 =
		// 90.
		Assert.Equal(new[] { 60, 90 }, new[] { coins.CurrentBalance, coins.CurrentCoins });
		coins.UpdateFromServerState(new JSONObject("{\"coins\":500}"));
		// The server's 500 replaces the coins and clears Delta, and the reservation still comes
		// off (470). SpentDelta stays 10 because the state has no spentcoins.
		Assert.Equal(new[] { 470, 0, 10 }, new[] { coins.CurrentBalance, coins.Delta, coins.SpentDelta });
		coins.UpdateFromServerState(new JSONObject("{\"tockens\":3}"));
		coins.UpdateFromServerState(new JSONObject("{\"spentcoins\":40}"));
		// A state without coins leaves them at 500. spentcoins replaces the spent total and clears
		// its delta.
		Assert.Equal(new[] { 40, 0, 500 }, new[] { coins.SpentCoins, coins.SpentDelta, coins.CurrentCoins });
		coins.ClearUncommited();
		Assert.Equal(2, told.Count);
		coins.AddUncommited(20);
		// A reservation is not stored, so a fresh manager shows 500 without the 20 taken off.
		Assert.Equal(500, Fresh<CoinsManager>().CurrentBalance);
	}

	[Fact]
	public void TokensAddedAndSpentWaitForTheServer()
	{
		TockensManager t = TockensManager.Instance;
		t.AddListener(this);
		t.AddTockens(3);
		t.RemoveTockens(1);
		Assert.Equal(new[] { 2, 2, 1, 1 }, new[] { t.CurrentTockens, t.Delta, t.SpentTockens, t.SpentDelta });
		Assert.Equal(new[] { "tockens", "tockens" }, told);
		// The server's totals replace the local ones and clear both deltas.
		t.UpdateFromServerState(new JSONObject("{\"tockens\":7,\"spenttockens\":4}"));
		Assert.Equal(new[] { 7, 0, 4, 0 }, new[] { t.CurrentTockens, t.Delta, t.SpentTockens, t.SpentDelta });
	}

	[Fact]
	public void ARewardedTokenComesADayAfterTheLastWhileAVideoIsReady()
	{
		Assert.True(TockensManager.Instance.CanGetRewardedToken());
		TockensManager.Instance.LastRewardedTokensDate = DateTime.Now.AddHours(-23);
		Assert.False(Fresh<TockensManager>().CanGetRewardedToken());
		// The key holds whole minutes of Ticks. Written this way, 25 hours back lets the token
		// come again, where 23 hours via the property did not.
		PlayerPrefs.SetInt("lastRewardedTokensDate", (int)(DateTime.Now.AddHours(-25).Ticks / TimeSpan.TicksPerMinute));
		Assert.True(Fresh<TockensManager>().CanGetRewardedToken());
		// A token is refused while no rewarded video is ready.
		IronSource.Agent.RewardedVideoReady = false;
		Assert.False(TockensManager.Instance.CanGetRewardedToken());
	}

	[Fact]
	public void PowerUpsAreCountedPerSlot()
	{
		DragonPowersManager p = DragonPowersManager.Instance;
		p.AddListener(this);
		p.AddPower(0, 2);
		p.AddPower(3, 1);
		p.RemovePower(0, 1);
		// The state always lists the five slots DP0 to DP4.
		Assert.Equal("{\"DP0\":1,\"DP1\":0,\"DP2\":0,\"DP3\":1,\"DP4\":0}", p.GetState().ToString());
		Assert.Equal(new[] { "power0", "power3", "power0" }, told);
		// power7 is outside the five slots and is ignored. Slot 3 keeps its unsent 1 because the
		// state says nothing about it.
		p.UpdateFromServerState(new JSONObject("{\"power0\":5,\"spentpower0\":4,\"power7\":9}"));
		Assert.Equal(new[] { 5, 0, 4, 0, 1, 1 }, new[] { p.CurrentPower(0), p.Delta(0), p.SpentPower(0), p.SpentPowerDelta(0), p.CurrentPower(3), p.Delta(3) });
		Assert.Equal(0, p.CurrentPower(7));
	}
}
