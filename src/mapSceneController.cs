using UnityEngine;

/// <summary>
/// The map scene's controller, as far as interstitials need it.
/// </summary>
public class mapSceneController : MonoBehaviour
{
	/// <summary>
	/// The music was stopped for the ad; it fades back in.
	/// </summary>
	public void AfterInterstitial()
	{
		MusicManager.Instance.Restart();
	}
}
