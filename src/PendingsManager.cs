using UnityEngine;

/// <summary>
/// Sends what changed locally (the wallets' deltas, achievements and chests not yet sent, levels
/// played) to the server in one sync transaction, and makes the server's answer the local state.
/// One request goes at a time; a send asked for meanwhile goes once it is answered. On error every
/// delta stays for the next send. Pending levels are kept in PlayerPrefs until sent.
/// </summary>
public class PendingsManager : IRestInterfaceListener
{
	static PendingsManager m_instance;

	bool sending;
	bool sendAgain;
	JSONObject sent;

	private PendingsManager()
	{
	}

	public static PendingsManager Instance
	{
		get
		{
			if (m_instance == null)
				m_instance = new PendingsManager();
			return m_instance;
		}
	}

	JSONObject PendingLevels()
	{
		return new JSONObject(PlayerPrefs.GetString("pendingLevels", "[]"));
	}

	public void AddPendingLevel(int level, int score, int stars, bool completed, JSONObject metrics)
	{
		JSONObject l = new JSONObject(JSONObject.Type.OBJECT);
		l.AddField("levelid", level);
		l.AddField("score", score);
		l.AddField("stars", stars);
		l.AddField("completed", completed ? 1 : 0);
		l.AddField("metrics", metrics);
		JSONObject levels = PendingLevels();
		levels.Add(l);
		PlayerPrefs.SetString("pendingLevels", levels.ToString());
	}

	public void SendPendings(string reason)
	{
		if (sending)
		{
			sendAgain = true;
			return;
		}
		sending = true;
		TransRequest request = new TransRequest();
		request.TransType = "TT_USER_SYNC";
		JSONObject a = request.Attributes;
		a.AddField("id", UserManager.Instance.UserId);
		a.AddField("gid", GameManager.GameID);
		a.AddField("coins", CoinsManager.Instance.Delta);
		a.AddField("spentcoins", CoinsManager.Instance.SpentDelta);
		a.AddField("tockens", TockensManager.Instance.Delta);
		a.AddField("spenttockens", TockensManager.Instance.SpentDelta);
		for (int i = 0; i < 5; i++)
		{
			a.AddField("power" + i, DragonPowersManager.Instance.Delta(i));
			a.AddField("spentpower" + i, DragonPowersManager.Instance.SpentPowerDelta(i));
		}
		a.AddField("accomplishedAchievements", AchievementsManager.Instance.ToJson(AchievementsManager.Instance.DeltaAccomplishedAchivements));
		a.AddField("rewardedAchievements", AchievementsManager.Instance.ToJson(AchievementsManager.Instance.DeltaRewardedAchivements));
		a.AddField("chests", ChestsManager.Instance.OpenedChestsJson(ChestsManager.Instance.DeltaOpenedChests));
		a.AddField("levels", PendingLevels());
		sent = a;
		MultiTransRequest mreq = new MultiTransRequest();
		mreq.AddRequest(request);
		mreq.listener = this;
		RestInterface.Instance.Trans(mreq);
	}

	/// <summary>
	/// When more changed while the request was out, what it carried is taken off the deltas and the
	/// rest is sent: that answer will hold it all. Otherwise the answer becomes the local state; the
	/// pendings are cleared first, so an achievement that the state's re-check finds again is kept
	/// for the next send.
	/// </summary>
	public void onResult(ResultBase mres)
	{
		sending = false;
		JSONObject levels = PendingLevels();
		levels.list.RemoveRange(0, sent["levels"].list.Count);
		PlayerPrefs.SetString("pendingLevels", levels.ToString());
		if (sendAgain)
		{
			sendAgain = false;
			TakeOffSent();
			SendPendings(string.Empty);
			return;
		}
		JSONObject state = mres.Response["results"].list[0];
		AchievementsManager.Instance.ResetPendings();
		ChestsManager.Instance.ResetPendings();
		CoinsManager.Instance.UpdateFromServerState(state);
		TockensManager.Instance.UpdateFromServerState(state);
		DragonPowersManager.Instance.UpdateFromServerState(state);
		AchievementsManager.Instance.UpdateFromServerState(state);
		ChestsManager.Instance.UpdateFromServerState(state);
		if (state.HasField("levels"))
			ScoreManager.Instance.UpdateScoresFromRemote(state["levels"]);
	}

	void TakeOffSent()
	{
		CoinsManager.Instance.UpdateDelta(-(int)sent["coins"].i);
		CoinsManager.Instance.UpdateSpentDelta(-(int)sent["spentcoins"].i);
		TockensManager.Instance.UpdateDelta(-(int)sent["tockens"].i);
		TockensManager.Instance.UpdateSpentDelta(-(int)sent["spenttockens"].i);
		for (int i = 0; i < 5; i++)
		{
			DragonPowersManager.Instance.UpdateDelta(i, -(int)sent["power" + i].i);
			DragonPowersManager.Instance.UpdateSpentDelta(i, -(int)sent["spentpower" + i].i);
		}
		foreach (JSONObject id in sent["accomplishedAchievements"].list)
			AchievementsManager.Instance.DeltaAccomplishedAchivements.Remove((int)id.i);
		foreach (JSONObject id in sent["rewardedAchievements"].list)
			AchievementsManager.Instance.DeltaRewardedAchivements.Remove((int)id.i);
		foreach (JSONObject id in sent["chests"].list)
			ChestsManager.Instance.DeltaOpenedChests.Remove((int)id.i);
	}

	public void onError(ResultBase mres)
	{
		sending = false;
		if (sendAgain)
		{
			sendAgain = false;
			SendPendings(string.Empty);
		}
	}
}
