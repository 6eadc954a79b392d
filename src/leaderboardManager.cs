/*
 * Keeps one top score per level for this game in memory, mirrored to leaderboard.json in the
 * persistent data path. The constructor loads the file if it exists. Refetch sends a retrieve
 * request with this object as listener. onResult overwrites the scores for the levels returned,
 * records one picture URL per user id, starts the image download, rewrites the cache and notifies
 * the listener. The image-download callback forwards to the listener's second method.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

public class LeaderboardManager : IRestInterfaceListener {

	private Dictionary<int, Leader> leaderboard;
	public Dictionary<string,string> leaderimages;
	
	ILeaderboarManagerListener listener;
	
	private static LeaderboardManager m_Instance;
	
	private LeaderboardManager ()
	{
		int nlevels=WorldsManager.Instance.NLevels;
		// The level count only sets the initial capacity. Entries exist only for levels found in
		// the cache or the response.
		leaderboard=new Dictionary<int, Leader>(nlevels);
		this.LoadFromCache();
	}
	
	public static LeaderboardManager Instance
	{
		get
		{
			if(m_Instance==null)
				m_Instance=new LeaderboardManager();
			return m_Instance;
		}
	}
	
	/// <summary>
	/// Keys in the file are level ids as strings. Convert.ToInt32 throws on a non-numeric key. The
	/// dictionary is cleared only when the file exists.
	/// </summary>
	void LoadFromCache ()
	{
		string path=Path.Combine(Application.persistentDataPath,"leaderboard.json");
		if(File.Exists(path))
		{
			leaderboard.Clear();
			string txt=File.ReadAllText(path);
			JSONObject json=new JSONObject(txt);
			
			List<string> keys=json.keys;
			foreach(string k in keys)
			{
				leaderboard.Add(Convert.ToInt32(k), new Leader(json[k]));
			}
		}
	}
	
	/// <summary>
	/// Rewrites the whole file from the dictionary, using the same string keys and the Leader JSON
	/// form that LoadFromCache reads back.
	/// </summary>
	void SaveToCache ()
	{
		JSONObject json=new JSONObject(JSONObject.Type.OBJECT);
		foreach(KeyValuePair<int,Leader> kvp in leaderboard)
		{
			json.AddField(kvp.Key.ToString(),kvp.Value.toJSON());
		}
		string path=Path.Combine(Application.persistentDataPath,"leaderboard.json");
		File.WriteAllText(path,json.ToString());
	}
	
	public void Refetch()
	{
		MultiRetrieveRequest request=new MultiRetrieveRequest();
		request.listener=this;
		
		RetrieveRequest rr=new RetrieveRequest();
		request.AddRequest(rr);
		rr.ObjectType="ot_topscores2";
		rr.Filter.Add("f_gameid",GameManager.GameID);
		rr.ResponseTypes.Add("rt_main");
		
		RestInterface.Instance.Retrieve(request);
		
	}

	public void onResult (ResultBase mres)
	{
	
		// Rebuilt on every result, so URLs from an earlier fetch are dropped. Scores for levels
		// missing from this response keep their old values.
		this.leaderimages=new Dictionary<string, string>();
		
	
		// The result must be a MultiRetrieveResult, or the cast throws. Only its first sub-result
		// is read.
		RetrieveResult res=((MultiRetrieveResult)mres).GetResult(0);
		for(int i=0;i<res.RetrievablesCount;i++)
		{
			Dictionary<string, JSONObject> row=res.GetRetrievable(i);
			JSONObject responsetype=row["rt_main"];
			
			int levelid=(int)responsetype["levelid"].i;
			Leader l=new Leader((int)responsetype["score"].i,responsetype["userfbid"].str);
			leaderboard[levelid]=l;
			
			// Keeps the first URL seen for each user id. Users without a "pictureurl" field get
			// none.
			if(!this.leaderimages.ContainsKey(l.fbid))
			{
				JSONObject userinfo=responsetype["userinfojson"];
				if(userinfo.HasField("pictureurl"))
				{
					JSONObject picurl=userinfo["pictureurl"];
					string imgurlraw=picurl["value"].str;
					Debug.Log(imgurlraw);
					leaderimages.Add(l.fbid,imgurlraw);
				}

			}
		}


		RestInterface.Instance.FetchLeaderImages();
		
		this.SaveToCache();

		if (this.listener != null) {
			this.listener.onLeaderboardAvailable();
		}
	}
	
	public void onLeaderImagesDownloaded()
	{
		if(this.listener!=null)
		{
			this.listener.onLeaderImagesAvailable();
		}
	}
	
	public void onError (ResultBase mres)
	{
	
	}
	
	/// <summary>
	/// An unknown level yields a new Leader with score 0 and an empty id, not null.
	/// </summary>
	public Leader TopScoreForLevel(int levelid)
	{
		if(leaderboard.ContainsKey(levelid))
			return leaderboard[levelid];
		else
			return new Leader(0,string.Empty);
	}
	
	
	public class Leader
	{
		public int score;
		
		public string fbid;
		
		public Leader(int s, string id)
		{
			this.score=s;
			this.fbid=id;
		}
		
		/// <summary>
		/// Reads "id" into fbid, the same key toJSON writes.
		/// </summary>
		public Leader(JSONObject j)
		{
			score=(int)j["score"].i;
			fbid=j["id"].str;
		}
		
		public JSONObject toJSON()
		{
			JSONObject json=new JSONObject(JSONObject.Type.OBJECT);
			json.SetField("score",score);
			json.SetField("id",fbid);
			return json;
		}
	}
	
	
	public ILeaderboarManagerListener Listener {
		get {
			return listener;
		}
		set {
			listener = value;
		}
	}
	
	public interface ILeaderboarManagerListener
	{
		void onLeaderboardAvailable();
		void onLeaderImagesAvailable();
	}
}
