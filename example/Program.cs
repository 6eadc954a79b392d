// The host's part: starts the game server's stand-in and points ServerUrl at it, sets what the
// device reports, loads the main menu scene as the engine would, runs frames, presses the buttons
// named on the command line in order, and after each prints what the screen would show.
//
//   dotnet run --project example -- [--model M] [--language L] [--platform P] [button ...]
//   buttons: play settings social login leaderboard unlocked escape close
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	public static int Main(string[] args)
	{
		List<string> buttons = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--model":
					SystemInfo.deviceModel = args[++i];
					break;
				case "--language":
					Application.systemLanguage = Enum.Parse<SystemLanguage>(args[++i], true);
					break;
				case "--platform":
					Application.platform = Enum.Parse<RuntimePlatform>(args[++i], true);
					break;
				default:
					buttons.Add(args[i]);
					break;
			}
		}
		GameServer server = GameServer.Start();
		RemoteSettingsManager settings = RemoteSettingsManager.Instance;
		RemoteSettings.Set("ServerUrl", server.Url);
		RemoteSettings.ForceUpdate();

		SceneManager.Register(MainMenuScene.Name, MainMenuScene.Build);
		SceneManager.LoadScene(MainMenuScene.Name);
		Settle();
		Show("start");
		foreach (string button in buttons)
		{
			if (!Press(button))
			{
				Console.WriteLine("no button " + button + " on the screen");
				return 1;
			}
			Settle();
			Show(button);
			if (Application.HasQuit)
				break;
		}
		server.Stop();
		return 0;
	}

	/// <summary>Runs frames for a second of real time (many seconds of game time), with the server's
	/// answers coming in between.</summary>
	static void Settle()
	{
		DateTime end = DateTime.UtcNow.AddSeconds(1);
		EngineLoop.RunUntil(() => DateTime.UtcNow > end);
	}

	static T Find<T>(string name) where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => name == null || c.gameObject.name == name);
	}

	static bool Press(string button)
	{
		MenuButtonsHandler menu = Find<MenuButtonsHandler>(null);
		switch (button)
		{
			case "play": menu.onPlay(); break;
			case "settings": menu.onSettings(); break;
			case "social": menu.onSocial(); break;
			case "login": menu.onFBLogIn(); break;
			case "leaderboard": menu.onLeaderboard(); break;
			case "unlocked": menu.onUnlockedMode(); break;
			case "escape":
				Input.SetKey(KeyCode.Escape, true);
				EngineLoop.Frame();
				Input.SetKey(KeyCode.Escape, false);
				break;
			case "close":
				Transform canvas = Find<NavigationController>(null).transform;
				if (canvas.childCount == 0)
					return false;
				GameObject top = canvas.GetChild(canvas.childCount - 1).gameObject;
				if (top.GetComponent<sonypopcontroller>() != null)
					top.GetComponent<sonypopcontroller>().onClose();
				else if (top.GetComponent<coinOffersController>() != null)
					top.GetComponent<coinOffersController>().onClose();
				else
					canvas.GetComponent<NavigationController>().Pop();
				break;
			default:
				return false;
		}
		return true;
	}

	static void Show(string after)
	{
		Console.WriteLine("== " + after);
		Console.WriteLine("scene: " + SceneManager.GetActiveScene().name + (Application.HasQuit ? " (quit)" : string.Empty));
		MenuButtonsHandler menu = Find<MenuButtonsHandler>(null);
		if (menu == null)
			return;
		Transform canvas = Find<NavigationController>(null).transform;
		List<string> popups = new List<string>();
		for (int i = 0; i < canvas.childCount; i++)
		{
			GameObject p = canvas.GetChild(i).gameObject;
			popups.Add(p.name + (p.activeSelf ? string.Empty : " (hidden)"));
		}
		Console.WriteLine("popups: " + (popups.Count == 0 ? "none" : string.Join(", ", popups)));
		coinOffersController offer = Find<coinOffersController>(null);
		if (offer != null)
			Console.WriteLine("offer: " + offer.lbl_coins.text + " coins for " + offer.lbl_price.text + " instead of " + offer.lbl_originalPrice.text);
		Console.WriteLine("login label: " + menu.lbl_login.text + (menu.btn_fblogin.gameObject.activeSelf ? " (button shown)" : " (button hidden)"));
		Console.WriteLine("play label: " + menu.spr_play.GetComponent<playAnimator>().lbl_play.text + ", scale " + menu.spr_play.transform.localScale.x.ToString("0.00"));
		Console.WriteLine("login reward label: " + Find<menuCoinsLabel>(null).GetComponent<Text>().text);
		Console.WriteLine("buddies: main " + menu.mainBuddy.GetComponent<buddyController>().BuddyColor + "; " + string.Join(", ", menu.buddies.Select(b => b.GetComponent<buddyController>().BuddyColor)));
		Console.WriteLine("unlocked mode: " + (UserManager.Instance.unlockedMode ? "on" : "off") + "; coins: " + CoinsManager.Instance.CurrentCoins);
	}
}
