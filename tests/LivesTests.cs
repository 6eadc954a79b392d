/*
 * Tests the lives counter. One life comes back per whole interval counted from a saved start time,
 * and the leftover minutes carry into the next countdown. Immunity refills the lives and stops
 * regeneration. Listeners hear each change, and times are saved as tick strings that are set to
 * "0" once they are no longer needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

public class LivesTests : GameTest, iLivesManagerListener
{
	List<int> told = new List<int>();

	void iLivesManagerListener.onLivesChanged(int lives) { told.Add(lives); }

	static void StartedAgo(int minutes)
	{
		PlayerPrefs.SetString("regenerationStartTime", DateTime.Now.AddMinutes(-minutes).Ticks.ToString());
	}

	[Fact]
	public void LosingEveryLifeStartsTheCountdownAndSchedulesTheRefillNotice()
	{
		livesManager lives = livesManager.Instance;
		lives.AddListener(this);
		// Six losses from a full five: listeners hear 4 down to 0, and the sixth loss, at zero,
		// tells nothing.
		for (int i = 0; i < 6; i++)
			lives.DecreaseLives();
		Assert.Equal(new[] { 4, 3, 2, 1, 0 }, told);
		Assert.True(lives.IsRegenerating);
		// 19:59 just after the start means a 20-minute interval; the refill notice fires 100
		// minutes ahead, five intervals for five lives.
		Assert.Equal("19:59", lives.timeTillNextLive());
		CrossPlatformNotification n = Assert.Single(NPBinding.NotificationService.Scheduled);
		Assert.InRange((n.FireDate - DateTime.Now).TotalMinutes, 99.9, 100);
	}

	[Fact]
	public void LivesComeBackPerWholeIntervalKeepingTheLeftoverMinutes()
	{
		PlayerPrefs.SetInt("currentLives", 1);
		StartedAgo(45);
		livesManager lives = livesManager.Instance;
		// One life plus 45 minutes: two 20-minute intervals give 3 lives, and the 5 minutes left
		// leave 14:59 until the next.
		Assert.Equal(3, lives.CurrentLives);
		Assert.Equal("14:59", lives.timeTillNextLive());
		// a countdown restored between lives goes on when one more is lost
		lives = Fresh<livesManager>();
		lives.DecreaseLives();
		// Losing a life must not restart the running countdown.
		Assert.Equal("14:59", lives.timeTillNextLive());
		// Nine more than the room left caps the lives at 5 and clears the start time.
		lives.AddLives(9);
		Assert.Equal(5, lives.CurrentLives);
		Assert.Equal("0", PlayerPrefs.GetString("regenerationStartTime"));

		// world 2, its interval raised to 90 minutes: 100 minutes give one life, 80 are left
		GameManager.Instance.CurrentLevelIndex = 30;
		RemoteSettings.Set("LivesRegenerationInterval2", 90);
		RemoteSettings.ForceUpdate();
		PlayerPrefs.SetInt("currentLives", 0);
		StartedAgo(100);
		lives = Fresh<livesManager>();
		Assert.Equal(1, lives.CurrentLives);
		Assert.Equal("79:59", lives.timeTillNextLive());

		// 600 minutes cover five 90-minute intervals, so the lives are full and no countdown
		// shows.
		StartedAgo(600);
		lives = Fresh<livesManager>();
		Assert.Equal(5, lives.CurrentLives);
		Assert.False(lives.IsRegenerating);
		Assert.Equal(string.Empty, lives.timeTillNextLive());
	}

	[Fact]
	public void ImmunityRefillsLivesAndCountsDownInWholeMinutes()
	{
		livesManager lives = livesManager.Instance;
		lives.DecreaseLives();
		lives.AddListener(this);
		lives.MakeImmune(2 * 60);
		// After the loss, MakeImmune is expected to notify 5 twice to a listener added just before
		// it.
		Assert.Equal(new[] { 5, 5 }, told);
		Assert.False(lives.IsRegenerating);
		Assert.True(lives.isImmune);
		Assert.Equal("119:59", lives.ImmuneMinutes());

		// An immunity stamp from a minute ago has expired, so rebuilding the manager drops it and
		// saves "0".
		PlayerPrefs.SetString("immuneUntill", DateTime.Now.AddMinutes(-1).Ticks.ToString());
		lives = Fresh<livesManager>();
		Assert.False(lives.isImmune);
		Assert.Equal(string.Empty, lives.ImmuneMinutes());
		Assert.Equal("0", PlayerPrefs.GetString("immuneUntill"));
	}
}
