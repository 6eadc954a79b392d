/*
 * Tests syncing with a local test server. Coins, tokens, powers, achievements, chests and levels
 * go out as deltas, and the server's answer replaces the local totals. With the server stopped,
 * the deltas wait for the next send. Campaigns are fetched, granted and recorded per game, and the
 * leaderboard loads top scores and pictures and reads them back from a cache. Each listener
 * callback appends a word to told, so a test can wait on which callbacks came and in what order.
 * ServerUser returns the first user record's rt_main as JSON text.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServerSyncTests : GameTest, CampainsManager.ICampainsManagerListener, LeaderboardManager.ILeaderboarManagerListener
{
	string told = "";
	void CampainsManager.ICampainsManagerListener.CampaignisReadyToShow() { told += "campaign "; }
	void LeaderboardManager.ILeaderboarManagerListener.onLeaderboardAvailable() { told += "leaders "; }
	void LeaderboardManager.ILeaderboarManagerListener.onLeaderImagesAvailable() { told += "images "; }

	string ServerUser()
	{
		return server.Records("ot_user")[0]["rt_main"].ToString();
	}

	string Leaders()
	{
		// Joins "score fbid" for levels 0 to 4. A level with no leader reads as score 0 and an
		// empty id, giving the trailing "0 " seen below.
		return string.Join(",", Enumerable.Range(0, 5).Select(i => LeaderboardManager.Instance.TopScoreForLevel(i)).Select(l => l.score + " " + l.fbid));
	}

	[Fact]
	public void EveryChangeReachesTheServerAndItsAnswerBecomesTheState()
	{
		MainMenuScene.BuildManagers();
		StartServer();
		GameManager.Instance.CurrentLevelIndex = 0;
		// These 1000 local coins do not survive, because the state the server sends back sets
		// CurrentCoins to 200.
		PlayerPrefs.SetInt("coins", 1000);
		AchievementsManager a = AchievementsManager.Instance;
		// each change asks for a send while the first one is out
		CoinsManager.Instance.AddCoins(100);
		TockensManager.Instance.RemoveTockens(2);
		DragonPowersManager.Instance.AddPower(1, 3);
		a.AchievmentAccomplished(AchievementsManager.A_SESS_2, true);
		a.Achievments[AchievementsManager.A_SESS_2].GiveReward();
		ChestsManager.Instance.OpenChest(45);
		ScoreManager.Instance.CheckScore(2500, 0, new LevelMetrics());
		// The count only reaches 200 once the server's state has been applied, so this waits for
		// the reply.
		Assert.True(EngineLoop.RunUntil(() => CoinsManager.Instance.CurrentCoins == 200));
		Assert.Equal("{\"coins\":200,\"spentcoins\":0,\"tockens\":-2,\"spenttockens\":2,\"power0\":0,\"power1\":3,\"power2\":0,\"power3\":0,\"power4\":0,\"spentpower0\":0,\"spentpower1\":0,\"spentpower2\":0,\"spentpower3\":0,\"spentpower4\":0,"
			+ "\"accomplishedAchievements\":[1],\"rewardedAchievements\":[1],\"chests\":[45],\"levels\":[{\"levelid\":0,\"bestscore\":2500,\"stars\":2}]}", ServerUser());
		// After the reply every delta is zero. Tokens stand at -2 because two were removed with
		// none held.
		Assert.Equal(new[] { 0, -2, 2, 0, 3, 0 }, new[] { CoinsManager.Instance.Delta, TockensManager.Instance.CurrentTockens, TockensManager.Instance.SpentTockens,
			TockensManager.Instance.SpentDelta, DragonPowersManager.Instance.CurrentPower(1), DragonPowersManager.Instance.Delta(1) });
		// Achievement 1 is both accomplished and rewarded. The rewarded delta is empty, so the
		// joined sequence has two items.
		Assert.Equal(new[] { 1, 1 }, a.AccomplishedAchivements.Concat(a.RewardedAchivements).Concat(a.DeltaRewardedAchivements));
		Assert.True(ChestsManager.Instance.isOpened(45));
		Assert.Empty(ChestsManager.Instance.DeltaOpenedChests);
		// The level result leaves the pending queue once it has been sent.
		Assert.Equal("[]", PlayerPrefs.GetString("pendingLevels"));
		// another install of this player has no levels: the server's come back
		ScoreManager.Instance.Clear();
		// This send has nothing of its own to report, but its reply refills the cleared
		// ScoreManager with the server's level 0.
		PendingsManager.Instance.SendPendings(string.Empty);
		Assert.True(EngineLoop.RunUntil(() => ScoreManager.Instance.StarsForLevel(0) == 2));
		Assert.Equal(2500, ScoreManager.Instance.ScoreForLevel(0));
	}

	[Fact]
	public void WithTheServerDownNothingIsLostAndItAllGoesWithTheNextSend()
	{
		MainMenuScene.BuildManagers();
		// StartServer returns the server, which is stopped at once so every request in this first
		// half fails.
		StartServer().Stop();
		GameManager.Instance.CurrentLevelIndex = 0;
		// The cached file seeded before Refetch is still read when the fetch fails, giving level 5
		// its 77.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "leaderboard.json"), "{\"5\":{\"score\":77,\"id\":\"9\"}}");
		LeaderboardManager.Instance.Listener = this;
		LeaderboardManager.Instance.Refetch();
		CampainsManager.Instance.Listener = this;
		CampainsManager.Instance.Fetch();
		CoinsManager.Instance.AddCoins(50);
		ChestsManager.Instance.OpenChest(21);
		ScoreManager.Instance.CheckScore(1200, 0, new LevelMetrics());
		// The condition never holds. The loop only runs so the failing requests can play out, and
		// the result is ignored.
		EngineLoop.RunUntil(() => false, 1);
		// Without the server, neither the campaign nor the leaderboard listener is called.
		Assert.Equal("", told);
		Assert.Equal(77, LeaderboardManager.Instance.TopScoreForLevel(5).score);
		// The coin delta and the opened chest are kept for a later send.
		Assert.Equal(50, CoinsManager.Instance.Delta);
		Assert.Equal(new[] { 21 }, ChestsManager.Instance.DeltaOpenedChests);

		StartServer();
		// A new change after the restart starts a send that also carries the earlier coins, chest
		// and level, as the server record shows.
		DragonPowersManager.Instance.AddPower(0, 1);
		Assert.True(EngineLoop.RunUntil(() => ChestsManager.Instance.DeltaOpenedChests.Count == 0));
		Assert.Equal("{\"coins\":50,\"spentcoins\":0,\"tockens\":0,\"spenttockens\":0,\"power0\":1,\"power1\":0,\"power2\":0,\"power3\":0,\"power4\":0,\"spentpower0\":0,\"spentpower1\":0,\"spentpower2\":0,\"spentpower3\":0,\"spentpower4\":0,"
			+ "\"accomplishedAchievements\":[],\"rewardedAchievements\":[],\"chests\":[21],\"levels\":[{\"levelid\":0,\"bestscore\":1200,\"stars\":1}]}", ServerUser());
	}

	[Fact]
	public void AnAchievementMadeWhileASendIsOutReachesTheServer()
	{
		MainMenuScene.BuildManagers();
		StartServer();
		// Four ads are already counted, so the increase below makes five.
		PlayerPrefs.SetString("counters", "{\"cntr_ads\":4}");
		CoinsManager.Instance.AddCoins(1);
		// a fifth video watched while the send is out, as RewardedVideoManager counts it
		UserManager.Instance.IncreaseCounter("cntr_ads", false);
		// This achievement, 27 on the server, is made while the coin send is out.
		AchievementsManager.Instance.CheckAdvAchievment();
		// The first reply clears the coin delta.
		Assert.True(EngineLoop.RunUntil(() => CoinsManager.Instance.Delta == 0));
		// A second coin starts the next send. The server's total of 2 shows that send arrived, and
		// it also carries the achievement.
		CoinsManager.Instance.AddCoins(1);
		Assert.True(EngineLoop.RunUntil(() => ServerUser().Contains("\"coins\":2")));
		Assert.Contains("\"accomplishedAchievements\":[27]", ServerUser());
	}

	[Fact]
	public void ACampaignIsShownGrantedAndFoundTakenNextTime()
	{
		MainMenuScene.BuildManagers();
		StartServer();
		CampainsManager c = CampainsManager.Instance;
		c.Listener = this;
		c.Fetch();
		// Fetch reports a campaign ready through the listener, which appends "campaign ".
		Assert.True(EngineLoop.RunUntil(() => told != ""));
		Assert.True(c.shouldShowCampaign());
		c.onCampaingTaken();
		Assert.False(c.shouldShowCampaign());
		// Taking the campaign grants 150 coins here. The server records it under the user id with
		// campaign 7.
		Assert.Equal(150, CoinsManager.Instance.CurrentCoins);
		Assert.True(EngineLoop.RunUntil(() => server.Records("ot_campainuser2").Count == 1));
		JSONObject taken = server.Records("ot_campainuser2")[0];
		Assert.Equal(UserManager.Instance.UserId + " 7", taken["id"].str + " " + taken["campain"].i);

		c.Clear();
		// Here the fetch finds its campaign already taken. Because the listener is not called, the
		// told string below gains only one more word from game 4. The wait is on lastcampainshown
		// being stored instead.
		c.Fetch();
		Assert.True(EngineLoop.RunUntil(() => PlayerPrefs.HasKey("lastcampainshown")));
		// the other game's campaign is not held back by this one's record
		GameManager.GameID = 4;
		// GameID is static, so the finally block restores 3 for the other tests.
		try
		{
			c.Fetch();
			Assert.True(EngineLoop.RunUntil(() => told == "campaign campaign "));
			// a fetch that finds its campaign taken forgets the other one's image
			GameManager.GameID = 3;
			c.Fetch();
			// ActiveCampain becomes set, but the taken campaign is still not shown.
			Assert.True(EngineLoop.RunUntil(() => c.ActiveCampain != null));
			Assert.False(c.shouldShowCampaign());
			GameManager.GameID = 4;
			c.Fetch();
			Assert.True(EngineLoop.RunUntil(() => told == "campaign campaign campaign "));
			c.onCampaingTaken();
			// Game 4's campaign grants 2 tokens.
			Assert.Equal(2, TockensManager.Instance.CurrentTockens);
		}
		finally
		{
			GameManager.GameID = 3;
		}
	}

	[Fact]
	public void TheLeaderboardHoldsTheTopScoresWithTheirPicturesAndIsCached()
	{
		StartServer();
		LeaderboardManager.Instance.Listener = this;
		LeaderboardManager.Instance.Refetch();
		// The scores are reported first, then the pictures.
		Assert.True(EngineLoop.RunUntil(() => told == "leaders images "));
		// game 4's 99999 is not game 3's; 1005 has no picture
		Assert.Equal("2600 1002,2100 1003,1200 1002,900 1005,0 ", Leaders());
		// Pictures are keyed by fbid, so both of 1002's scores share one entry.
		Assert.Equal(new[] { "1002", "1003" }, LeaderboardManager.Instance.leaderimages.Keys);
		// After this fetch, a Friend carrying only id 1003 already has a picture.
		Assert.NotNull(new Friend { id = "1003" }.PictureImage);
		// A fresh manager that fetches nothing lists the same leaders, read from the cache.
		Fresh<LeaderboardManager>();
		Assert.Equal("2600 1002,2100 1003,1200 1002,900 1005,0 ", Leaders());
	}
}
