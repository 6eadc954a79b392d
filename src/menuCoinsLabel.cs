/*
 * Shows the localized login reward text on this object's Text component, with the coin amount
 * taken from remote settings, and refreshes it whenever the language changes.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class menuCoinsLabel : MonoBehaviour, LocalizationManager.ILocalizationChangeListener
{
	// Use this for initialization
	void Start ()
    {
        onLocalizationChanged();
        LocalizationManager.Manager.AddListener(this);
    }
	
	void OnDestroy()
    {
        LocalizationManager.Manager.RemoveListener(this);
    }

	// Update is called once per frame
	void Update () {
	
	}

    public void onLocalizationChanged()
    {
        // Replaces every "#" in the localized template with the remote LoginRewardCoins value.
        var t = LocalizationManager.GetString("menulogincoins").Replace("#", RemoteSettingsManager.Instance.GetInt("LoginRewardCoins").ToString());
        GetComponent<Text>().text = t;
    }
}
