/*
 * Exercises ScoreManager.CheckScore against a running test server. It checks the best score per
 * level, stars, unlocking of the next level, the pendingLevels upload queue, world completion, the
 * discount on a world's last level, merging of remote scores, and Clear. Play sets GameManager's
 * current level to the same index before each score.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ScoreTests : GameTest
{
	public ScoreTests()
	{
		StartServer();
		MainMenuScene.BuildManagers();
	}

	static string Play(int level, int score)
	{
		GameManager.Instance.CurrentLevelIndex = level;
		return ScoreManager.Instance.CheckScore(score, level, new LevelMetrics());
	}

	[Fact]
	public void AFinishedLevelKeepsItsBestAndStarsAndOpensTheNext()
	{
		// Only the 2500 run improves on an earlier best and gets a message. The first score and
		// the lower 900 return empty strings.
		Assert.Equal(new[] { "", "A new personal best!", "" }, new[] { Play(0, 1500), Play(0, 2500), Play(0, 900) });
		ScoreManager s = ScoreManager.Instance;
		// The lower 900 leaves the best at 2500, worth 2 stars here, and level 0 counts as the
		// highest completed.
		Assert.Equal(new[] { 2500, 2, 0 }, new[] { s.ScoreForLevel(0), s.StarsForLevel(0), s.HighestCompletedLevelIndex });
		Assert.True(s.isLevelUnlocked(1));
		Assert.False(s.isLevelUnlocked(2));
		// Each of the three CheckScore calls leaves an entry in the queue, even the one that
		// improved nothing.
		Assert.Equal(3, new JSONObject(PlayerPrefs.GetString("pendingLevels")).list.Count);
		// The server ends up holding only the best result for level 0.
		Assert.True(EngineLoop.RunUntil(() => server.Records("ot_user").Any(u => u["rt_main"]["levels"].ToString() == "[{\"levelid\":0,\"bestscore\":2500,\"stars\":2}]")));
	}

	[Fact]
	public void TheWorldsLastLevelStartsTheDiscountOnceAndCompletesTheWorld()
	{
		ScoreManager s = ScoreManager.Instance;
		world w0 = WorldsManager.Instance.Worlds[0], w1 = WorldsManager.Instance.Worlds[1];
		Play(13, 3000);
		Assert.False(DragonDiscountManager.Instance.ActiveOffer);
		Assert.False(s.isWorldComplete(w0));
		// In this data, finishing index 14 completes world 0 and starts the discount, while 13
		// does neither.
		Play(14, 2000);
		Assert.True(DragonDiscountManager.Instance.ActiveOffer);
		Assert.True(s.isWorldComplete(w0));
		// With the flag cleared, replaying 14 does not raise it again, so the offer starts only
		// once.
		DragonDiscountManager.Instance.ActiveOffer = false;
		Play(14, 2500);
		Assert.False(DragonDiscountManager.Instance.ActiveOffer);
		Assert.Equal(new[] { 5, 5, 16 }, new[] { s.StarsForWorld(w0), s.TotalStars(), s.LastUnlockedLevelIndexForWorld(w1) });
		Assert.True(s.hasVisitedWorld(w1));
		Assert.False(s.hasVisitedAllWorlds() || s.isGameComplete());

		// The remote list replaces the local results rather than adding to them. After the reload,
		// level 14 reads 0 and the 5 stars come from levels 0 and 149 (2 + 3). The zero-star level
		// 5 has no score info.
		s.UpdateScoresFromRemote(new JSONObject("[{\"levelid\":0,\"bestscore\":2600,\"stars\":2},{\"levelid\":149,\"bestscore\":3100,\"stars\":3},{\"levelid\":5,\"bestscore\":10,\"stars\":0}]"));
		s = Fresh<ScoreManager>();
		Assert.Equal(new[] { 149, 5, 0, 2600 }, new[] { s.HighestCompletedLevelIndex, s.TotalStars(), s.ScoreForLevel(14), s.ScoreForLevel(0) });
		Assert.Null(s.LevelScoreInfo(5));
		Assert.True(s.isGameComplete());
		// Clear undoes world and game completion.
		s.Clear();
		Assert.False(s.isWorldComplete(w0) || s.isGameComplete());
	}
}
