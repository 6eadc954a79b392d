/*
 * Signs in through Facebook against the test server. The tests check the user's name, the one-time
 * login reward, friends with their scores and pictures, per-level friend rankings, the messages
 * CheckScore builds from friends' scores, and the events FacebookAnalyticsManager logs. SignIn
 * waits until the listeners report login, friends and pictures in that order. Names prints each
 * first name followed by that friend's number of scores.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class SocialTests : GameTest, IFriendsManagerListener, IUserLogedInStateChangedListener
{
	string told = "";
	void IFriendsManagerListener.onFriendsAvailable() { told += "friends "; }
	void IFriendsManagerListener.onFriendsImagesAvailable() { told += "images "; }
	void IUserLogedInStateChangedListener.onLogedInStateChanged() { told += "login "; }

	void SignIn()
	{
		MainMenuScene.BuildManagers();
		StartServer();
		GameManager.Instance.CurrentLevelIndex = 0;
		UserManager.Instance.AddListener(this);
		FriendsManager.Instance.AddListener(this);
		UserManager.Instance.FBLogin();
		Assert.True(EngineLoop.RunUntil(() => told == "login friends images "));
	}

	static string Names(IEnumerable<Friend> friends)
	{
		return string.Join(",", friends.Select(f => f.firstname + f.scores.Count));
	}

	[Fact]
	public void SigningInBringsTheFriendsTheirScoresAndPictures()
	{
		SignIn();
		Assert.Equal("Ada Byron", UserManager.Instance.Myself.name);
		// the login reward, on the first sign-in of this install only
		Assert.Equal(100, CoinsManager.Instance.CurrentCoins);
		// A second sign-in repeats all three callbacks but grants no more coins.
		UserManager.Instance.FBLogin();
		Assert.True(EngineLoop.RunUntil(() => told == "login friends images login friends images "));
		Assert.Equal(100, CoinsManager.Instance.CurrentCoins);
		// 1004 has no game record
		Assert.Equal("Grace3,Alan2,Edsger0", Names(FriendsManager.Instance.Friends));
		// Only friends with a level 0 score are listed, lowest first (1500 before 2600). With
		// true, the player is also placed by score once they have one, so 2000 sits between the
		// two friends.
		Assert.Equal("Alan2,Grace3", Names(FriendsManager.Instance.FriendsScoresAtLevel(0, false)));
		ScoreManager.Instance.CheckScore(2000, 0, new LevelMetrics());
		Assert.Equal("Alan2,Ada1,Grace3", Names(FriendsManager.Instance.FriendsScoresAtLevel(0, true)));
		Assert.All(FriendsManager.Instance.Friends, f => Assert.NotNull(f.PictureImage));

		// A fresh FriendsManager restores the same friends without signing in again.
		Fresh<FriendsManager>();
		Assert.Equal("Grace3,Alan2,Edsger0", Names(FriendsManager.Instance.Friends));
		Dictionary<int, List<Friend>> perLevel = FriendsManager.Instance.FriendsPerLevel;
		// Each friend appears under one level: the one with three scores under 2, the one with two
		// under 1.
		Assert.Equal("2 Grace3 1 Alan2", string.Join(" ", perLevel.Select(p => p.Key + " " + Names(p.Value))));
	}

	[Fact]
	public void AScoreIsToldAgainstTheFriends()
	{
		SignIn();
		// friends at level 0: Alan 1500, Grace 2600
		Assert.Equal("Only 500 points to beat Alan!", ScoreManager.Instance.CheckScore(1000, 0, new LevelMetrics()));
		Assert.Equal("You just beat Alan!", ScoreManager.Instance.CheckScore(2000, 0, new LevelMetrics()));
		Assert.Equal("You are first among your friends!", ScoreManager.Instance.CheckScore(3000, 0, new LevelMetrics()));
	}

	[Fact]
	public void EachAnalyticsCallReachesFacebook()
	{
		// Each call logs exactly one event, in call order. The expected strings show the name, the
		// value to sum and the parameters. Only the item events carry a sum, and the daily reset
		// and restart carry no parameters.
		FacebookAnalyticsManager.LogAchievedLevelEvent("3");
		FacebookAnalyticsManager.LogFailedLevelEvent("4");
		FacebookAnalyticsManager.LogAbortedLevelEvent("5");
		FacebookAnalyticsManager.LogWheelEvent("coins");
		FacebookAnalyticsManager.LogDailyBonusAquired(2);
		FacebookAnalyticsManager.LogDailyBonusReset();
		FacebookAnalyticsManager.LogDailyBonusRestart();
		FacebookAnalyticsManager.LogChestOpenedEvent(45);
		FacebookAnalyticsManager.LogRewardedAdOffered("life");
		FacebookAnalyticsManager.LogRewardedAdShown("life");
		FacebookAnalyticsManager.LogItemAquired("coins", "store", 100);
		FacebookAnalyticsManager.LogDPSpent("DP1", "7", 1);
		Assert.Equal(new[] { "fb_mobile_level_achieved::fb_level=3", "Failed Level::fb_level=4", "Aborted Level::fb_level=5", "Wheel Of Fortune::result=coins",
			"Daily Bonus Aquired::day=2", "Daily Bonus Reset::", "Daily Bonus Restart::", "Chest Opened::starts=45", "Special Ad Offered::type=life",
			"Rewarded Ad Shown::type=life", "Item Aquired:100:item=coins,context=store", "Item Spent:1:item=DP1,fb_level=7" },
			FB.LoggedEvents.Select(e => e.Name + ":" + e.ValueToSum + ":" + string.Join(",", (e.Parameters ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value))));
	}
}
