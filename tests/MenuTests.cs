using System;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using VoxelBusters.NativePlugins;
using Xunit;

public class MenuTests : GameTest
{
	/// <summary>
	/// Both are set by LoadMenu; the children of canvas are the popups.
	/// </summary>
	MenuButtonsHandler menu;
	Transform canvas;

	void LoadMenu()
	{
		StartServer();
		SceneManager.Register(MainMenuScene.Name, MainMenuScene.Build);
		SceneManager.LoadScene(MainMenuScene.Name);
		menu = UnityEngine.Object.FindObjectsOfType<MenuButtonsHandler>().Single();
		canvas = UnityEngine.Object.FindObjectsOfType<NavigationController>().Single().transform;
		EngineLoop.Frame();
	}

	string[] Popups()
	{
		return Enumerable.Range(0, canvas.childCount).Select(i => canvas.GetChild(i).gameObject).Where(p => p.activeSelf).Select(p => p.name).ToArray();
	}

	[Fact]
	public void TheStartCountsTheSessionOnceAndStartsTheServices()
	{
		PlayerPrefs.SetInt("nSesions", 2);
		Application.platform = RuntimePlatform.IPhonePlayer;
		LoadMenu();
		// Waits for the parts of the start that finish later: a leaderboard score for level 0 and
		// the user record on the server.
		Assert.True(EngineLoop.RunUntil(() => LeaderboardManager.Instance.TopScoreForLevel(0).score > 0 && server.Records("ot_user").Count == 1));
		// Two saved sessions plus this start make 3, which accomplishes the first session
		// achievement.
		Assert.Equal(3, UserManager.Instance.NSesions);
		Assert.True(AchievementsManager.Instance.Achievments[AchievementsManager.A_SESS_1].accomplished);
		Assert.True(FB.IsInitialized && Purchaser.Instance().IsInitialized());
		Assert.Equal("ios-app-key", IronSource.Agent.AppKey);
		// Both ad managers' singletons exist after the start without being asked for.
		foreach (Type t in new[] { typeof(RewardedVideoManager), typeof(InterstitialsManager) })
			Assert.NotNull(t.GetField("m_Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
		RewardedVideoManager.Instance.PlayRewardedAd("GetLife");
		EngineLoop.Frame();
		Assert.Equal(1, PlayerPrefs.GetInt("rewardedCntr"));

		// Loading the menu again in the same run must not count another session.
		SceneManager.LoadScene(MainMenuScene.Name);
		Assert.Equal(3, UserManager.Instance.NSesions);
	}

	[Fact]
	public void TheMenuColoursItsBuddiesAndAnswersItsButtons()
	{
		Application.platform = RuntimePlatform.Android;
		PlayerPrefs.SetString("activeOffer", Purchaser.kProductCoins1a);
		PlayerPrefs.SetString("offerStart", DateTime.Now.AddDays(-2).Ticks.ToString());
		LoadMenu();
		// A coin offer started two days ago has ended by the time the menu loads.
		Assert.Equal(string.Empty, OffersManager.Instance.ActiveOffer);
		// On Android the start registers alert and sound notifications and remote ones, and clears
		// the badge to 0.
		Assert.Equal(NotificationType.Alert | NotificationType.Sound, NPBinding.NotificationService.RegisteredTypes);
		Assert.True(NPBinding.NotificationService.RegisteredForRemote);
		Assert.Equal(0, NPBinding.Utility.BadgeNumber);
		buddyController main = menu.mainBuddy.GetComponent<buddyController>();
		// Every buddy gets a colour from 1 to 5, and the main one is tinted away from white.
		Assert.All(menu.buddies.Append(menu.mainBuddy), b => Assert.InRange((int)b.GetComponent<buddyController>().BuddyColor, 1, 5));
		Assert.NotEqual(Color.white.ToString(), main.GetComponent<SpriteRenderer>().color.ToString());
		crashHex.crashHexColor before = main.BuddyColor;
		// Within ten seconds the main buddy changes colour while its particle effect plays.
		EngineLoop.RunFor(10);
		Assert.NotEqual(before, main.BuddyColor);
		Assert.True(menu.BuddyChangeSystem.isPlaying);
		Assert.True(EngineLoop.RunUntil(() => CampainsManager.Instance.shouldShowCampaign()));

		Assert.True(menu.btn_fblogin.gameObject.activeSelf);
		menu.onFBLogIn();
		Assert.False(menu.btn_fblogin.gameObject.activeSelf);
		menu.onSocial();
		menu.onSettings();
		// Social and settings both open popups, but only SettingsPopup is left active among the
		// canvas's three children.
		Assert.Equal(new[] { "SettingsPopup" }, Popups());
		Assert.Equal(3, canvas.childCount);
		menu.onUnlockedMode();
		Assert.True(UserManager.Instance.unlockedMode);
		// Three tap sounds are expected from the button presses above.
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<SoundEffectsManager>().Single().Music.oneShots.Count(c => c.name == "tap"));

		Input.SetKey(KeyCode.Escape, true);
		EngineLoop.Frame();
		// Escape quits on Android.
		Assert.True(Application.HasQuit);
		menu.onLeaderboard();
		// The leaderboard loads its own scene, remembers the menu to return to, and the old menu's
		// handler goes with the old scene.
		Assert.Equal("leaderboardScene", SceneManager.GetActiveScene().name);
		Assert.Equal("mainMenuScene", GameManager.Instance.sceneToReturn);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<MenuButtonsHandler>());
		SceneManager.LoadScene(MainMenuScene.Name);
		UnityEngine.Object.FindObjectsOfType<MenuButtonsHandler>().Single().onPlay();
		Assert.Equal("mapScene", SceneManager.GetActiveScene().name);
		// Play goes to the map, marked as not coming from a game.
		Assert.False(GameManager.Instance.mapFromGame);
	}

	[Fact]
	public void EscapeQuitsOnlyOnAndroid()
	{
		LoadMenu();
		Input.SetKey(KeyCode.Escape, true);
		EngineLoop.Frame();
		// With no platform set to Android, Escape must not quit.
		Assert.False(Application.HasQuit);
	}

	[Fact]
	public void StartUpPopupsComeOneAfterTheOther()
	{
		// This model gets the gift, which is expected to come before the other start-up popups.
		SystemInfo.deviceModel = "Xperia Z3";
		PlayerPrefs.SetInt("nSesions", 2);
		LoadMenu();
		EngineLoop.RunFor(0.2f);
		Assert.Equal(new[] { "SonyGiftPopup" }, Popups());
		Assert.True(EngineLoop.RunUntil(() => CampainsManager.Instance.shouldShowCampaign()));
		// The gift popup shows within 0.2 seconds and holds the campaign back even once the
		// campaign is ready.
		Assert.Equal(new[] { "SonyGiftPopup" }, Popups());

		canvas.GetChild(0).GetComponent<sonypopcontroller>().onClose();
		EngineLoop.Frame();
		// Closing the gift pays 500 coins and marks it as received, and the coin offer follows on
		// the next frame.
		Assert.Equal(500, CoinsManager.Instance.CurrentCoins);
		Assert.True(UserManager.Instance.HasReceivedSonyGift);
		Assert.Equal(new[] { "CoinOfferPopup" }, Popups());
		coinOffersController offer = canvas.GetChild(0).GetComponent<coinOffersController>();
		// The offer label shows 200 coins at $0.99, with 100 coins as the original amount.
		Assert.Equal(new[] { "200", "$0.99", "100 coins" }, new[] { offer.lbl_coins.text, offer.lbl_price.text, offer.lbl_originalPrice.text });

		offer.onClose();
		EngineLoop.Frame();
		// Closing the offer finally lets the campaign show.
		Assert.Equal(new[] { "CampaignPopup" }, Popups());
	}

	[Fact]
	public void AGiftAlreadyReceivedOrAnotherDeviceSkipsTheGift()
	{
		PlayerPrefs.SetInt("hasReceivedSonyGift", 1);
		SystemInfo.deviceModel = "Sony C6603";
		LoadMenu();
		Assert.True(EngineLoop.RunUntil(() => Popups().Length > 0));
		// A gift already received means the first popup is the campaign and no coins are paid.
		Assert.Equal(new[] { "CampaignPopup" }, Popups());
		Assert.Equal(0, CoinsManager.Instance.CurrentCoins);
	}

	[Fact]
	public void MenuLabelsFollowTheLanguage()
	{
		Application.systemLanguage = SystemLanguage.German;
		LoadMenu();
		playAnimator play = menu.spr_play.GetComponent<playAnimator>();
		UnityEngine.UI.Text reward = UnityEngine.Object.FindObjectsOfType<menuCoinsLabel>().Single().GetComponent<UnityEngine.UI.Text>();
		Assert.Equal("Spielen!", play.lbl_play.text);
		Assert.Equal("Melde dich an und erhalte 100 Münzen!", reward.text);
		Assert.Equal(11, play.lbl_play.GetComponent<MeshRenderer>().sortingOrder);
		EngineLoop.RunFor(1);
		// The play button pulses: about 1.1 scale after one second and back to 1 after two.
		Assert.Equal(1.1f, play.transform.localScale.x, 2);
		EngineLoop.RunFor(1);
		Assert.Equal(1f, play.transform.localScale.x, 2);

		LocalizationManager.Manager.SetSelectedLanguage(1);
		// Switching to English updates the play, reward and login labels together.
		Assert.Equal(new[] { "Play!", "Log in and get 100 coins!", "Log in" }, new[] { play.lbl_play.text, reward.text, menu.lbl_login.text });
	}

	[Fact]
	public void MusicCrossFadesStopsAndRestarts()
	{
		// Saved volumes that the music and effects managers read when built.
		PlayerPrefs.SetFloat("musicVol", 0.8f);
		PlayerPrefs.SetFloat("effectsVol", 0.3f);
		MainMenuScene.BuildManagers();
		EngineLoop.Frame();
		MusicManager music = MusicManager.Instance;
		AudioSource theme = music.Music;
		Assert.True(theme.isPlaying && theme.loop);
		Assert.EndsWith("Theme", theme.clip.name);

		int sources = UnityEngine.Object.FindObjectsOfType<AudioSource>().Length;
		music.SetMusic("tap");
		// SetMusic fades between tracks, so right after the call Music is still the theme.
		Assert.Same(theme, music.Music);
		// a second track within the cross-fade replaces the first
		EngineLoop.RunFor(1);
		music.SetMusic("coinsEarned");
		EngineLoop.RunFor(3.1f);
		// After the fade, only coinsEarned plays, at the saved 0.8, with no extra audio source and
		// the theme's source gone.
		Assert.Equal("coinsEarned", music.Music.clip.name);
		Assert.Equal(sources, UnityEngine.Object.FindObjectsOfType<AudioSource>().Length);
		Assert.Equal(0.8f, music.Volume, 2);
		Assert.DoesNotContain(theme, UnityEngine.Object.FindObjectsOfType<AudioSource>());

		music.StopImmediatelly();
		Assert.False(music.Music.isPlaying);
		music.Restart();
		// Restart begins silent and fades back to 0.8 in about three seconds.
		Assert.Equal(0f, music.Volume);
		EngineLoop.RunFor(3.1f);
		Assert.Equal(0.8f, music.Volume, 2);
		music.Stop();
		EngineLoop.RunFor(3.1f);
		// Stop fades out over the same time before the source stops.
		Assert.False(music.Music.isPlaying);
		music.PlayLevelOver();
		Assert.Equal("levelFailedJingle", music.Music.clip.name);
		Assert.True(music.Music.isPlaying);
		// a track with no clip plays nothing
		music.StopImmediatelly();
		music.SetMusic("noSuchTrack");
		Assert.False(music.Music.isPlaying);
		// A track with no clip also adds no audio source.
		Assert.Equal(sources, UnityEngine.Object.FindObjectsOfType<AudioSource>().Length);

		SoundEffectsManager.Instance.PlayEffect(Resources.Load<AudioClip>("sounds/tap"));
		// Effects use the saved 0.3 volume and play as one-shots on their own source.
		Assert.Equal(0.3f, SoundEffectsManager.Instance.Volume);
		Assert.Equal("tap", SoundEffectsManager.Instance.Music.oneShots.Last().name);
	}
}
