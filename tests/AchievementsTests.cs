using System.Linq;
using UnityEngine;
using Xunit;

public class AchievementsTests : GameTest
{
	public AchievementsTests()
	{
		StartServer();
		MainMenuScene.BuildManagers();
	}

	[Fact]
	public void TheThirdSessionEarnsCoinsOnceRewarded()
	{
		// Three sessions should accomplish only achievement 0, while achievement 1 records
		// progress 3 without being completed.
		UserManager.Instance.NSesions = 3;
		AchievementsManager a = AchievementsManager.Instance;
		a.CheckSessionAchievment();
		Assert.Equal(new[] { 0 }, a.AccomplishedAchivements);
		Assert.Equal(3, a.Achievments[1].progress);
		// Rewarding is a separate step: from an empty wallet it is expected to give 50 coins and
		// save index 0 as a JSON array under rewardedAchivements.
		a.Achievments[0].GiveReward();
		Assert.True(a.Achievments[0].rewarded);
		Assert.Equal(50, CoinsManager.Instance.CurrentCoins);
		Assert.Equal("[0]", PlayerPrefs.GetString("rewardedAchivements"));
		Assert.Equal("Reward: 50 coins!", a.Achievments[0].rewardName);
	}

	[Fact]
	public void CountersReachTheirTiersAndTheListsAreKept()
	{
		UserManager u = UserManager.Instance;
		// 49 plus the one increase below makes 50, which is expected to complete achievement 4 as
		// well as the tier-10 achievement 3.
		u.Counters.SetField("cntr_dynamites", 49);
		u.IncreaseCounter("cntr_dynamites", false);
		u.IncreaseCounter("cntr_tile_2", true);
		AchievementsManager a = AchievementsManager.Instance;
		a.CheckLevelEndAchievments();
		// A second check must not list 3 and 4 again.
		a.CheckLevelEndAchievments();
		Assert.Equal(new[] { 3, 4 }, a.AccomplishedAchivements);
		Assert.Equal(new[] { 10, 50, 50, 1 }, new[] { a.Achievments[3].progress, a.Achievments[4].progress, a.Achievments[5].progress, a.Achievments[31].progress });
		// Fresh rebuilds UserManager from preferences, so the counters must have been saved, not
		// only held in memory.
		u = Fresh<UserManager>();
		Assert.Equal("{\"cntr_dynamites\":50,\"cntr_tile_2\":1}", u.Counters.ToString());

		u.IncreaseCounter("cntr_precausious", false);
		a.CheckPrecausiousAchievment();
		a.CheckResourectedAchievment();
		u.IncreaseCounter("cntr_ressurect", false);
		a.CheckResourectedAchievment();
		a.CheckDevoutedAchievment();
		a.CheckDevoutedAchievment();
		// A new manager reads back the list in the order the achievements were reached, not by
		// index: 22 from the precautious check, then 23 only once its counter was raised, then 21
		// from the devoted check.
		a = new AchievementsManager();
		Assert.Equal(new[] { 3, 4, 22, 23, 21 }, a.AccomplishedAchivements);
		Assert.Equal(a.AccomplishedAchivements, a.DeltaAccomplishedAchivements);

		// The server state replaces the local accomplished set, adding 0 and dropping 22 and 23,
		// and sets the rewarded flags, yet the delta list keeps its five entries.
		a.UpdateFromServerState(new JSONObject("{\"accomplishedAchievements\":[0,3,4],\"rewardedAchievements\":[0]}"));
		Assert.True(a.Achievments[0].accomplished && a.Achievments[0].rewarded);
		Assert.False(a.Achievments[22].accomplished || a.Achievments[23].accomplished);
		Assert.Equal(5, a.DeltaAccomplishedAchivements.Count);
	}

	[Fact]
	public void EachRewardTypeGoesToItsWallet()
	{
		AchievementsManager a = AchievementsManager.Instance;
		// Seven rewards from empty wallets: the two with RewardIndex 1 (2 and 29) together give 3
		// tokens, and the other five fill dragon powers DP0 to DP4.
		foreach (int i in new[] { 2, 21, 22, 23, 25, 26, 29 })
			a.Achievments[i].GiveReward();
		Assert.Equal(3, TockensManager.Instance.CurrentTockens);
		Assert.Equal("{\"DP0\":2,\"DP1\":1,\"DP2\":1,\"DP3\":1,\"DP4\":1}", DragonPowersManager.Instance.GetState().ToString());
		Assert.Equal(new[] { 1, 4, 2, 3, 5, 6, 1 }, new[] { 2, 21, 22, 23, 25, 26, 29 }.Select(i => a.Achievments[i].RewardIndex));
		Assert.Equal("Reward: 2 Bombsplashs!", a.Achievments[22].rewardName);
		// A new manager reading the preferences must find all seven rewarded.
		Assert.Equal(7, new AchievementsManager().RewardedAchivements.Count);
	}
}
