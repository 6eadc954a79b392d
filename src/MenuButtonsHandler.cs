/*
 * Drives the main menu scene. It starts the campaign fetch in Awake, and in Start it registers for
 * localization and login changes, gives the buddies random colors, schedules a periodic recolor
 * and sets up notifications. Button handlers play a tap sound, then either push a popup onto the
 * popup canvas's NavigationController or load another scene. OnDestroy removes the listeners that
 * Start registered.
 */
using VoxelBusters.NativePlugins;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class MenuButtonsHandler : MonoBehaviour, IUserLogedInStateChangedListener, LocalizationManager.ILocalizationChangeListener
{
    public GameObject spr_play;
    public GameObject spr_orange_main;
    public Text lbl_login;
    public Button btn_fblogin;
    public GameObject settingsPrefab;
    public Canvas popupCanvas;
    public GameObject mainBuddy;
    public GameObject[] buddies;
    public GameObject socialPrefab;
    public ParticleSystem BuddyChangeSystem;

    /// <summary>
    /// Remembered so ChangeColor always picks a different color for the main buddy.
    /// </summary>
    crashHex.crashHexColor lastMainColor;

    private string[] offers = new string[] { "com.alsavio.colorbuddies.c1a", "com.alsavio.colorbuddies.c2b", "com.alsavio.colorbuddies.c3b", "com.alsavio.colorbuddies.c2a", "com.alsavio.colorbuddies.c3a", "com.alsavio.colorbuddies.c3a", "com.alsavio.colorbuddies.c4a", "com.alsavio.colorbuddies.c5a", "com.alsavio.colorbuddies.c6a" };

    void OnApplicationPause(bool isPaused)
    {
        // Passes pause and resume to the ad SDK agent.
        IronSource.Agent.onApplicationPause(isPaused);
    }

    void Awake()
    {
        // Awake runs before any Start in the scene, so the request is already in progress when the
        // popup chain begins.
        CampainsManager.Instance.Fetch();
    }

    // Use this for initialization
    void Start()
    {
        LocalizationManager.Manager.AddListener(this);

        // Applies the current language once now; the listener handles later changes.
        onLocalizationChanged();
        
        OffersManager.Instance.ShouldEndOffer();
        foreach (GameObject b in buddies)
        {
            // The integer overload of Random.Range excludes its upper bound, so colors 1 to 5 are
            // chosen and 0 never is.
            int c = Random.Range(1, 6);
            b.GetComponent<buddyController>().setColor((crashHex.crashHexColor)c);
        }
        lastMainColor = (crashHex.crashHexColor)Random.Range(1, 6);
        mainBuddy.GetComponent<buddyController>().setColor(lastMainColor);

        // First recolor after 10 seconds, then every 10 seconds.
        InvokeRepeating("ChangeColor", 10, 10);

        UserManager.Instance.AddListener(this);

        if (FB.IsLoggedIn)
        {
            // onLogedInStateChanged keeps this button in step with later login changes.
            btn_fblogin.gameObject.SetActive(false);
        }

        NPBinding.NotificationService.RegisterNotificationTypes((NotificationType.Alert | NotificationType.Sound));
        NPBinding.NotificationService.RegisterForRemoteNotifications();     // to receive remote notifications
        // Clears the app icon badge count.
        NPBinding.Utility.SetApplicationIconBadgeNumber(0);
    }

    void ChangeColor()
    {
        crashHex.crashHexColor newColor = (crashHex.crashHexColor)Random.Range(1, 6);
		// Draws again until the color differs; with five choices, each draw ends the loop four
		// times in five.
		while (newColor == lastMainColor) {
			newColor = (crashHex.crashHexColor)Random.Range(1, 6);
		}
		BuddyChangeSystem.Play();
        mainBuddy.GetComponent<buddyController>().setColor(newColor);
        lastMainColor = newColor;
    }
	
    // Update is called once per frame
    void Update()
    {

        if (Application.platform == RuntimePlatform.Android)
        {
            // The Android back button arrives as Escape.
            if (Input.GetKey(KeyCode.Escape))
            {
                Application.Quit();
            }
        }

    }

    void OnDestroy()
    {
        // Removes both listeners added in Start, so the singletons stop calling this destroyed
        // object.
        UserManager.Instance.RemoveListener(this);

        LocalizationManager.Manager.RemoveListener(this);
    }

    public void onSettings()
    {
        SoundEffectsManager.Instance.PlayEffect(Resources.Load<AudioClip>("sounds/tap"));
        NavigationController pControl = popupCanvas.GetComponent<NavigationController>();
        GameObject cpopup = Instantiate(settingsPrefab);
        pControl.Push(cpopup);
    }

    public void onPlay()
    {
        SoundEffectsManager.Instance.PlayEffect(Resources.Load<AudioClip>("sounds/tap"));
        GameManager.Instance.mapFromGame = false;
        SceneManager.LoadScene("mapScene");
    }

    public void onInfo()
    {
    }

    public void onFBLogIn()
    {
        SoundEffectsManager.Instance.PlayEffect(Resources.Load<AudioClip>("sounds/tap"));
        UserManager.Instance.FBLogin();
    }

    public void onSocial()
    {
        SoundEffectsManager.Instance.PlayEffect(Resources.Load<AudioClip>("sounds/tap"));
        NavigationController pControl = popupCanvas.GetComponent<NavigationController>();
        GameObject cpopup = Instantiate(socialPrefab);
        pControl.Push(cpopup);
    }

    #region user login

    public void onLogedInStateChanged()
    {
        btn_fblogin.gameObject.SetActive(!FB.IsLoggedIn);
    }

    #endregion

    public void onLeaderboard()
    {
        SoundEffectsManager.Instance.PlayEffect(Resources.Load<AudioClip>("sounds/tap"));
        // Stores the scene name to return to before leaving for the leaderboard.
        GameManager.Instance.sceneToReturn = "mainMenuScene";
        SceneManager.LoadScene("leaderboardScene");
    }

    public Text btn_unlocked;

    public void onUnlockedMode()
    {
        // Only flips the flag; btn_unlocked is not updated here.
        UserManager.Instance.unlockedMode = !UserManager.Instance.unlockedMode;
    }

    #region language

    public void onLocalizationChanged()
    {
        lbl_login.text = LocalizationManager.GetString("login");
    }

    #endregion
}
