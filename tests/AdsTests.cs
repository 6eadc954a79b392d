using System;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest, RewardedVideoManager.IRewardedVideoManagerListener
{
	/// <summary>
	/// Counts onAdFinished calls, so a refused ad can be told apart from a watched one.
	/// </summary>
	int finished;

	void RewardedVideoManager.IRewardedVideoManagerListener.onAdFinished()
	{
		finished++;
	}

	static AudioSource Music { get { return MusicManager.Instance.Music; } }

	/// <summary>
	/// Saves a date as the ad managers read it: DateTime ticks written as a decimal string.
	/// </summary>
	static void Stamp(string key, DateTime t)
	{
		PlayerPrefs.SetString(key, t.Ticks.ToString());
	}

	static mapSceneController Map()
	{
		// The managers are built and run for one frame so they have finished starting before the
		// map controller that TryToShowInterstitial takes is added.
		MainMenuScene.BuildManagers();
		EngineLoop.Frame();
		return new GameObject("Map").AddComponent<mapSceneController>();
	}

	static void Completed(int level)
	{
		// Records a one-star score for the level as if it came from the server; the interstitial
		// tests use it to set how far the player has progressed.
		ScoreManager.Instance.UpdateScoresFromRemote(new JSONObject("[{\"levelid\":" + level + ",\"stars\":1,\"bestscore\":900}]"));
	}

	[Fact]
	public void RewardedVideosGrantTheirPlacementsReward()
	{
		MainMenuScene.BuildManagers();
		EngineLoop.Frame();
		RewardedVideoManager ads = RewardedVideoManager.Instance;
		ads.Listener = this;
		// One life is lost first so the GetLife reward has room, leaving the lives at 5.
		livesManager.Instance.DecreaseLives();
		// Non-zero counters, so the check after the loop shows that a rewarded ad resets both.
		InterstitialsManager.Instance.LevelsFromLastInterstitial = 4;
		InterstitialsManager.Instance.MinutesFromLastInterstitial = 9;
		// From empty wallets the five placements are expected to total 70 coins, 5 lives and 2
		// tokens; only one of them is counted against the separate FC cap.
		foreach (string placement in new[] { "SpecialOffer", "GetLife", "Tokens", "ExtendLevel", "Bonus" })
		{
			Assert.True(ads.IsAvailable());
			ads.PlayRewardedAd(placement);
			// The music is off while the ad plays and back on the next frame, when the reward is
			// paid.
			Assert.False(Music.isPlaying);
			EngineLoop.Frame();
			Assert.True(Music.isPlaying);
			// asked again within the interval
			Assert.False(ads.IsAvailable() || ads.IsFCAvailable);
			// Moving the last view back to midnight makes the next placement available again,
			// while the day's count stays as it is.
			Stamp("RewardedDate", DateTime.Today);
		}
		Assert.Equal(new[] { 70, 5, 2 }, new[] { CoinsManager.Instance.CurrentCoins, livesManager.Instance.CurrentLives, TockensManager.Instance.CurrentTockens });
		Assert.Equal(new[] { 5, 1, 5 }, new[] { PlayerPrefs.GetInt("rewardedCntr"), PlayerPrefs.GetInt("FCrewardedCntr"), finished });
		// Watching rewarded ads has reset both interstitial counters to zero.
		Assert.Equal(0, InterstitialsManager.Instance.LevelsFromLastInterstitial + InterstitialsManager.Instance.MinutesFromLastInterstitial);
		Assert.Equal(5, UserManager.Instance.Counters["cntr_ads"].i);
		Assert.True(AchievementsManager.Instance.Achievments[AchievementsManager.A_ADV1].accomplished);
		Assert.False(TockensManager.Instance.CanGetRewardedToken());

		GameObject level = new GameObject("Level");
		GameController game = level.AddComponent<GameController>();
		// The level's two sources are silenced during the ad and afterwards get back their earlier
		// volumes, 0.3 and the default 1.
		game.audioSources = new[] { level.AddComponent<AudioSource>(), level.AddComponent<AudioSource>() };
		game.audioSources[0].volume = 0.3f;
		ads.gamecontroller = game;
		ads.PlayRewardedAd("GetLife");
		Assert.Equal(new[] { 0f, 0f }, game.GetVolumes());
		EngineLoop.Frame();
		Assert.Equal(new[] { 0.3f, 1f }, game.GetVolumes());
		Assert.True(Music.isPlaying);
		Assert.Equal(6, finished);
		// an ad that is not ready is not watched, nor paid
		IronSource.Agent.RewardedVideoReady = false;
		ads.PlayRewardedAd("SpecialOffer");
		EngineLoop.Frame();
		Assert.Equal(new[] { 6, 70 }, new[] { finished, CoinsManager.Instance.CurrentCoins });
	}

	[Fact]
	public void RewardedCapsResetOnANewDay()
	{
		RewardedVideoManager ads = RewardedVideoManager.Instance;
		Stamp("RewardedDate", DateTime.Today);
		Stamp("FCRewardedDate", DateTime.Today);
		// With today's stamps, 9 rewarded views and 2 FC views still allow one more, while 3 FC
		// views are refused.
		PlayerPrefs.SetInt("rewardedCntr", 9);
		PlayerPrefs.SetInt("FCrewardedCntr", 3);
		Assert.True(ads.IsAvailable());
		Assert.False(ads.IsFCAvailable);
		PlayerPrefs.SetInt("FCrewardedCntr", 2);
		Assert.True(ads.IsFCAvailable);
		PlayerPrefs.SetInt("rewardedCntr", 10);
		// At 10 rewarded views the FC placement is refused too, even though its own count of 2 is
		// under its cap.
		Assert.False(ads.IsAvailable() || ads.IsFCAvailable);

		// A stamp from yesterday starts a new day: both counters are zeroed by the availability
		// query itself, as the zero sum below shows.
		Stamp("RewardedDate", DateTime.Today.AddDays(-1));
		Assert.True(ads.IsAvailable());
		PlayerPrefs.SetInt("FCrewardedCntr", 3);
		Stamp("FCRewardedDate", DateTime.Today.AddDays(-1));
		Assert.True(ads.IsFCAvailable);
		Assert.Equal(0, PlayerPrefs.GetInt("rewardedCntr") + PlayerPrefs.GetInt("FCrewardedCntr"));

		IronSource.Agent.RewardedVideoReady = false;
		Assert.False(ads.IsAvailable() || ads.IsFCAvailable);
	}

	[Fact]
	public void InterstitialStopsTheMusicAndResumesTheMapOnClose()
	{
		mapSceneController map = Map();
		Completed(5);
		InterstitialsManager ads = InterstitialsManager.Instance;
		ads.LevelsFromLastInterstitial = 2;
		ads.MinutesFromLastInterstitial = 3;
		// With level 5 completed, 2 levels and 3 minutes since the last interstitial are refused;
		// 3 and 3 are accepted.
		Assert.False(ads.TryToShowInterstitial(map));
		ads.LevelsFromLastInterstitial = 3;
		Assert.True(Music.isPlaying);
		Assert.True(ads.TryToShowInterstitial(map));
		Assert.Equal(1, IronSource.Agent.InterstitialsShown);
		Assert.False(Music.isPlaying);
		EngineLoop.Frame();
		// Closing the ad on the next frame zeroes both the saved and the in-memory counters and
		// restarts the music, which fades up to 0.5 within about three seconds.
		Assert.Equal(0, PlayerPrefs.GetInt("levelsFromLastInterstitial") + PlayerPrefs.GetInt("minutesFromLastInterstitial"));
		Assert.Equal(0, ads.LevelsFromLastInterstitial + ads.MinutesFromLastInterstitial);
		Assert.True(Music.isPlaying);
		EngineLoop.RunFor(3.1f);
		Assert.Equal(0.5f, Music.volume);
	}

	[Fact]
	public void InterstitialRefusalsWithKeptCounters()
	{
		PlayerPrefs.SetInt("levelsFromLastInterstitial", 3);
		PlayerPrefs.SetInt("minutesFromLastInterstitial", 3);
		mapSceneController map = Map();
		Completed(4);
		InterstitialsManager ads = InterstitialsManager.Instance;
		// The saved counters of 3 and 3 pass, so it is the level-4 progress that is refused; level
		// 5 passes that check for the remaining refusals.
		Assert.False(ads.TryToShowInterstitial(map));
		Completed(5);
		UserManager.Instance.Hasadsremoved = true;
		Assert.False(ads.TryToShowInterstitial(map));
		UserManager.Instance.Hasadsremoved = false;
		IronSource.Agent.InterstitialReady = false;
		Assert.False(ads.TryToShowInterstitial(map));
		Assert.Equal(0, IronSource.Agent.InterstitialsShown);
		IronSource.Agent.InterstitialReady = true;
		Assert.True(ads.TryToShowInterstitial(map));
		// Right after a shown interstitial, two minutes are not enough.
		ads.MinutesFromLastInterstitial = 2;
		Assert.False(ads.TryToShowInterstitial(map));
	}
}
