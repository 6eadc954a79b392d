using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// The player: an id made once, the session count, the counters that achievements check, what was
/// bought or received (all kept in PlayerPrefs), and the Facebook sign-in with Myself.
/// </summary>
public class UserManager
{
	static UserManager m_instance;

	List<IUserLogedInStateChangedListener> listeners;
	JSONObject counters;
	Friend myself;

	/// <summary>
	/// Every level open, whatever the scores; not kept.
	/// </summary>
	public bool unlockedMode;

	private UserManager()
	{
		listeners = new List<IUserLogedInStateChangedListener>();
		counters = new JSONObject(PlayerPrefs.GetString("counters", "{}"));
	}

	public static UserManager Instance
	{
		get
		{
			if (m_instance == null)
				m_instance = new UserManager();
			return m_instance;
		}
	}

	public string UserId
	{
		get
		{
			if (!PlayerPrefs.HasKey("userId"))
				PlayerPrefs.SetString("userId", Guid.NewGuid().ToString());
			return PlayerPrefs.GetString("userId");
		}
	}

	public int NSesions
	{
		get { return PlayerPrefs.GetInt("nSesions", 0); }
		set { PlayerPrefs.SetInt("nSesions", value); }
	}

	public JSONObject Counters
	{
		get { return counters; }
	}

	/// <summary>
	/// Adds one to the named counter; it is kept at once only when save is true, else with the next
	/// SaveCounters.
	/// </summary>
	public void IncreaseCounter(string name, bool save)
	{
		int n = 0;
		counters.GetField(ref n, name);
		counters.SetField(name, n + 1);
		if (save)
			SaveCounters();
	}

	public void SaveCounters()
	{
		PlayerPrefs.SetString("counters", counters.ToString());
	}

	public bool HasMadePurchases
	{
		get { return PlayerPrefs.GetInt("hasMadePurchases", 0) == 1; }
		set { PlayerPrefs.SetInt("hasMadePurchases", value ? 1 : 0); }
	}

	public bool Hasadsremoved
	{
		get { return PlayerPrefs.GetInt("hasAdsRemoved", 0) == 1; }
		set { PlayerPrefs.SetInt("hasAdsRemoved", value ? 1 : 0); }
	}

	public bool HasReceivedSonyGift
	{
		get { return PlayerPrefs.GetInt("hasReceivedSonyGift", 0) == 1; }
		set { PlayerPrefs.SetInt("hasReceivedSonyGift", value ? 1 : 0); }
	}

	/// <summary>
	/// The signed-in player as a friend, null until FBLogin has answered.
	/// </summary>
	public Friend Myself
	{
		get { return myself; }
	}

	public void AddListener(IUserLogedInStateChangedListener listener)
	{
		listeners.Add(listener);
	}

	public void RemoveListener(IUserLogedInStateChangedListener listener)
	{
		listeners.Remove(listener);
	}

	public void FBLogin()
	{
		FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, HandleLoginResult);
	}

	void HandleLoginResult(ILoginResult result)
	{
		if (result.Error != null || !FB.IsLoggedIn)
		{
			Debug.Log("Login failed " + result.Error);
			return;
		}
		FB.API("me?fields=id,name,first_name,picture", HttpMethod.GET, HandleMeResult);
	}

	/// <summary>
	/// Myself is made before the listeners are told, and the friends are fetched last. The first
	/// sign-in of this install pays the login reward that the menu announces.
	/// </summary>
	void HandleMeResult(IGraphResult result)
	{
		if (result.Error != null)
		{
			Debug.Log(result.Error);
			return;
		}
		myself = new Friend(result.ResultDictionary);
		if (PlayerPrefs.GetInt("loginRewarded", 0) == 0)
		{
			PlayerPrefs.SetInt("loginRewarded", 1);
			CoinsManager.Instance.AddCoins(RemoteSettingsManager.Instance.GetInt(RemoteSettingsManager.LoginRewardCoins));
		}
		foreach (IUserLogedInStateChangedListener l in listeners.ToArray())
			l.onLogedInStateChanged();
		FriendsManager.Instance.FetchFriends();
	}
}
