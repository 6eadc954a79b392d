using UnityEngine;
using Facebook.Unity;

/// <summary>
/// The game's start, on the main menu scene: once per run it counts the session, starts the SDKs,
/// the store and the ads, and brings the leaderboard and the server up to date.
/// </summary>
public class GameStart : MonoBehaviour
{
	static bool started;

	void Awake()
	{
		if (started)
			return;
		started = true;
		UserManager.Instance.NSesions++;
		AchievementsManager.Instance.CheckSessionAchievment();
		FB.Init();
		string appKey = Application.platform == RuntimePlatform.IPhonePlayer ? RemoteSettingsManager.IronsourceIosID : RemoteSettingsManager.IronsourceAndroidID;
		IronSource.Agent.init(RemoteSettingsManager.Instance.GetString(appKey));
		RewardedVideoManager rewarded = RewardedVideoManager.Instance;
		InterstitialsManager interstitials = InterstitialsManager.Instance;
		Purchaser.Instance().InitializePurchasing();
		LeaderboardManager.Instance.Refetch();
		PendingsManager.Instance.SendPendings(string.Empty);
	}
}
