using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>The game's next run: the singleton of T is made again from what PlayerPrefs keep.</summary>
static class Relaunch
{
	public static T Fresh<T>()
	{
		foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			if (f.FieldType == typeof(T))
				f.SetValue(null, null);
		return (T)typeof(T).GetProperty("Instance").GetValue(null);
	}
}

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
		for (int i = 0; i < 6; i++)
			lives.DecreaseLives();
		Assert.Equal(new[] { 4, 3, 2, 1, 0 }, told);
		Assert.True(lives.IsRegenerating);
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
		Assert.Equal(3, lives.CurrentLives);
		Assert.Equal("14:59", lives.timeTillNextLive());
		// a countdown restored between lives goes on when one more is lost
		lives = Relaunch.Fresh<livesManager>();
		lives.DecreaseLives();
		Assert.Equal("14:59", lives.timeTillNextLive());
		lives.AddLives(9);
		Assert.Equal(5, lives.CurrentLives);
		Assert.Equal("0", PlayerPrefs.GetString("regenerationStartTime"));

		// world 2, its interval raised to 90 minutes: 100 minutes give one life, 80 are left
		GameManager.Instance.CurrentLevelIndex = 30;
		RemoteSettings.Set("LivesRegenerationInterval2", 90);
		RemoteSettings.ForceUpdate();
		PlayerPrefs.SetInt("currentLives", 0);
		StartedAgo(100);
		lives = Relaunch.Fresh<livesManager>();
		Assert.Equal(1, lives.CurrentLives);
		Assert.Equal("79:59", lives.timeTillNextLive());

		StartedAgo(600);
		lives = Relaunch.Fresh<livesManager>();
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
		Assert.Equal(new[] { 5, 5 }, told);
		Assert.True(lives.isImmune);
		Assert.Equal("119:59", lives.ImmuneMinutes());

		PlayerPrefs.SetString("immuneUntill", DateTime.Now.AddMinutes(-1).Ticks.ToString());
		lives = Relaunch.Fresh<livesManager>();
		Assert.False(lives.isImmune);
		Assert.Equal(string.Empty, lives.ImmuneMinutes());
		Assert.Equal("0", PlayerPrefs.GetString("immuneUntill"));
	}
}
