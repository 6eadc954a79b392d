// The host's part: the main menu scene as the engine would load it from its scene file, with the
// fields that the scene's inspector would wire.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class MainMenuScene
{
	public const string Name = "mainMenuScene";

	/// <summary>
	/// The managers' object, kept across scenes by SoundEffectsManager; made once.
	/// </summary>
	public static void BuildManagers()
	{
		// Returns while SoundEffectsManager.Instance is set, so a second Build adds no second
		// Managers object.
		if (SoundEffectsManager.Instance != null)
			return;
		GameObject managers = new GameObject("Managers");
		// Added first because a live AddComponent runs Awake at once, so components added after it
		// already find the AudioSource.
		managers.AddComponent<AudioSource>();
		managers.AddComponent<SoundEffectsManager>();
		managers.AddComponent<LocalizationManager>();
		managers.AddComponent<MusicManager>();
	}

	public static void Build()
	{
		BuildManagers();
		new GameObject("Start").AddComponent<GameStart>();

		GameObject canvas = new GameObject("PopupCanvas");
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<NavigationController>();
		MenuPopupsController popups = canvas.AddComponent<MenuPopupsController>();
		popups.sonyPopup = Prefab("SonyGiftPopup", p => p.AddComponent<sonypopcontroller>().giftCoins = 500);
		popups.coinsOfferPopup = Prefab("CoinOfferPopup", p =>
		{
			coinOffersController c = p.AddComponent<coinOffersController>();
			// The labels are prefabs too, so they stay out of the scene, and Instantiate copies
			// them along with the popup.
			c.lbl_coins = Child<Text>(p, Prefab("Coins", q => { }));
			c.lbl_price = Child<Text>(p, Prefab("Price", q => { }));
			c.lbl_originalPrice = Child<Text>(p, Prefab("OriginalPrice", q => { }));
		});
		popups.specialOffersPopup = Prefab("CampaignPopup", p => { });
		popups.dailyBonuspopup = Prefab("DailyBonusPopup", p => { });

		GameObject menu = new GameObject("Menu");
		MenuButtonsHandler h = menu.AddComponent<MenuButtonsHandler>();
		h.popupCanvas = canvas.GetComponent<Canvas>();
		h.settingsPrefab = Prefab("SettingsPopup", p => { });
		h.socialPrefab = Prefab("SocialPopup", p => { });
		h.lbl_login = Child<Text>(menu, "LoginLabel");
		h.btn_fblogin = Child<Button>(menu, "LoginButton");
		h.btn_unlocked = Child<Text>(menu, "UnlockedLabel");
		h.mainBuddy = Buddy(menu, "MainBuddy");
		h.buddies = new GameObject[] { Buddy(menu, "Buddy1"), Buddy(menu, "Buddy2"), Buddy(menu, "Buddy3"), Buddy(menu, "Buddy4") };
		h.BuddyChangeSystem = Child<ParticleSystem>(menu, "BuddyChange");
		h.spr_orange_main = Child<SpriteRenderer>(menu, "OrangeMain").gameObject;
		h.spr_play = Child<SpriteRenderer>(menu, "Play").gameObject;
		TextMesh playLabel = Child<TextMesh>(h.spr_play, "PlayLabel");
		// AddComponent adds no required components here, so the MeshRenderer that the TextMesh
		// draws with is added by hand.
		playLabel.gameObject.AddComponent<MeshRenderer>();
		h.spr_play.AddComponent<playAnimator>().lbl_play = playLabel;
		Child<Text>(menu, "LoginCoinsLabel").gameObject.AddComponent<menuCoinsLabel>();
	}

	/// <summary>
	/// A prefab is not live, so components added by build get no Awake until Instantiate copies the
	/// tree.
	/// </summary>
	static GameObject Prefab(string name, Action<GameObject> build)
	{
		GameObject prefab = EngineLoop.NewPrefab(name);
		build(prefab);
		return prefab;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child<T>(parent, new GameObject(name));
	}

	static T Child<T>(GameObject parent, GameObject child) where T : Component
	{
		child.transform.SetParent(parent.transform);
		return child.AddComponent<T>();
	}

	static GameObject Buddy(GameObject parent, string name)
	{
		GameObject buddy = Child<SpriteRenderer>(parent, name).gameObject;
		buddy.AddComponent<buddyController>();
		return buddy;
	}
}
