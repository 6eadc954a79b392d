/*
 * Checks the daily bonus streak. LastShown writes the last bonus date as year-month-day without
 * zero padding, together with the streak day reached on that date.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics.Experimental;
using Xunit;

public class DailyBonusTests : GameTest
{
	static void LastShown(int daysAgo, int progress)
	{
		DateTime d = DateTime.Today.AddDays(-daysAgo);
		PlayerPrefs.SetString("lastBonusDate", d.Year + "-" + d.Month + "-" + d.Day);
		PlayerPrefs.SetInt("lastBonusProgress", progress);
	}

	[Fact]
	public void TheBonusComesOnceADayAndTheStreakGrows()
	{
		DailyBonusManager bonus = new DailyBonusManager();
		// The first check on a fresh install gives day 1; a second check on the same day gives
		// nothing.
		Assert.True(bonus.Check());
		Assert.False(bonus.Check());
		Assert.Equal(1, bonus.GetProgress());
		LastShown(1, 1);
		Assert.True(bonus.Check());
		Assert.Equal(2, bonus.GetProgress());
	}

	[Fact]
	public void AMissedDayRestartsTheStreakAndDayElevenWrapsWithTheDevotedAchievement()
	{
		StartServer();
		DailyBonusManager bonus = new DailyBonusManager();
		// Two days ago with a streak of 6 breaks the streak back to 1. Yesterday with 10 would
		// make day 11, which wraps to 1 and accomplishes the devoted achievement. The two cases
		// send the reset and restart analytics events in that order.
		LastShown(2, 6);
		Assert.True(bonus.Check());
		Assert.Equal(1, bonus.GetProgress());
		LastShown(1, 10);
		Assert.True(bonus.Check());
		Assert.Equal(1, bonus.GetProgress());
		Assert.True(AchievementsManager.Instance.Achievments[AchievementsManager.A_DEVOUTED].accomplished);
		Assert.Equal(new[] { "DailyBonusReset", "DailyBonusRestart" }, AnalyticsEvent.Recorded.Select(e => e.Key));
	}
}
