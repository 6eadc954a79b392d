/*
 * Fetches the player's Facebook friends, attaches their per-level scores from the game's REST
 * backend, caches the result as friends.json and notifies listeners. FetchFriends calls the Graph
 * API, and its handler rebuilds the friends list and sends one score request per friend in a
 * single batch. onResult writes the scores back by position, saves the cache, regroups friends by
 * highest level, starts the image download and raises onFriendsAvailable. Friend and FriendScore
 * carry the data and convert to and from the cached JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

using Facebook.Unity;

public interface IFriendsManagerListener {
	void onFriendsAvailable ();
	void onFriendsImagesAvailable ();
}

public class FriendsManager : IRestInterfaceListener {

	List<IFriendsManagerListener> delegates;
	List<Friend> friends;
	/// <summary>
	/// Friends grouped by their highest scored level, each list sorted by ascending score at that
	/// level. Rebuilt by InformLevels.
	/// </summary>
	Dictionary<int,List<Friend>> friendsPerLevel;

	static FriendsManager m_Instance;

	private FriendsManager () {
	delegates = new List<IFriendsManagerListener> ();
	friends = new List<Friend>();
		friendsPerLevel = new Dictionary<int, List<Friend>> ();
		// The cache is read at construction, so Friends holds the last saved list before any
		// network fetch.
		LoadFromCache ();
	}

	public static FriendsManager Instance {
		get {
			if (m_Instance==null) {
				m_Instance = new FriendsManager ();
			}
			return m_Instance;
		}
	}

	public void AddListener (IFriendsManagerListener listener) {
		delegates.Add (listener);
	}

	public void RemoveListener (IFriendsManagerListener listener) {
		delegates.Remove (listener);
	}

	/// <summary>
	/// On error the current list is kept. On success it is replaced from the response's data array
	/// before scores are requested.
	/// </summary>
	void HandleFetchFriendsResult (IResult result) {
		if (result.Error != null) {
			Debug.Log (result.Error);
		} else {
			friends.Clear ();
			List<object> jsonFriends = (List<object>) result.ResultDictionary ["data"];
			foreach (object f in jsonFriends) {
				Dictionary<string,object> dict = (Dictionary<string,object>) f;
				Friend fr = new Friend (dict);
				friends.Add (fr);
			}
			FetchFriendsScores ();
		}
	}

	public void Clear () {
		friends.Clear ();
		friendsPerLevel.Clear ();
		SaveToCache ();
	}

	public void FetchFriends() {
			FB.API("me/friends?fields=id,name,first_name,picture", HttpMethod.GET, this.HandleFetchFriendsResult);
	}

	/// <summary>
	/// Requests are added in the same order as friends, which onResult relies on to match result i
	/// to friend i.
	/// </summary>
	void FetchFriendsScores() {
		MultiRetrieveRequest mreq = new MultiRetrieveRequest ();
		foreach (Friend f in friends) {
			RetrieveRequest req = new RetrieveRequest ();
			req.ObjectType = "ot_firebaseuser";
			req.Filter.Add ("f_game", GameManager.GameID);
			req.Filter.Add ("f_fbid", f.id);
			req.ResponseTypes.Add ("rt_scores");
			mreq.AddRequest (req);
		}
		mreq.listener = this;
		mreq.tag = 1;
		RestInterface.Instance.Retrieve (mreq);
	}

	public void onResult (ResultBase mres) 
	{
		MultiRetrieveResult mr = (MultiRetrieveResult) mres;
		for (int i=0; i<friends.Count; i++) {
			RetrieveResult res = mr.GetResult (i);
			// A friend without exactly one retrievable keeps the scores it had.
			if (res.RetrievablesCount == 1) {
				JSONObject scores = res.GetRetrievable (0) ["rt_scores"];
				friends [i].UpdateScores (scores);
			}
		}
		SaveToCache ();
		InformLevels ();

		// Images are requested only after scores are saved. Their arrival is reported through
		// onFriendsImagesDownloaded.
		FetchFriendImages ();

		foreach (IFriendsManagerListener l in delegates) {
			l.onFriendsAvailable ();
		}
	}

	public void onError (ResultBase mres)
	{
	}

	public List<Friend> Friends {
		get {
			return friends;
		}
	}

	void FetchFriendImages() {
		RestInterface.Instance.FetchFriendsImages ();
	}

	public void onFriendsImagesDownloaded() {
		foreach (IFriendsManagerListener l in delegates){
			l.onFriendsImagesAvailable ();
		}
	}
	void SaveToCache() {
		JSONObject jfriends = new JSONObject (JSONObject.Type.ARRAY);
		foreach (Friend f in friends) {
			jfriends.Add (f.toJSON ());
		}
		string filePath = Path.Combine(Application.persistentDataPath, "friends.json");
		File.WriteAllText (filePath, jfriends.ToString ());
	}

	/// <summary>
	/// A missing file or a non-array payload leaves the list as constructed.
	/// </summary>
	void LoadFromCache() {
		string filePath = Path.Combine(Application.persistentDataPath, "friends.json");
		if (File.Exists (filePath)) {
			string json = File.ReadAllText (filePath);
			var j = new JSONObject (json);
			var list = j.list;
			if (list!=null) {
				friends = new List<Friend> (list.Count);
				foreach (JSONObject jf in list) {
					Friend f = new Friend (jf);
					friends.Add (f);
				}
				InformLevels ();
				foreach (IFriendsManagerListener l in delegates) {
					l.onFriendsAvailable ();
				}
			}
		}
	}

	void InformLevels() {
		friendsPerLevel.Clear ();
		foreach (Friend f in friends) {
			// Friends still at maxlevel -1 are left out of the grouping.
			if (f.maxlevel > -1) {
				if (!friendsPerLevel.ContainsKey (f.maxlevel)) {
					friendsPerLevel.Add (f.maxlevel, new List<Friend> ());
				}
				friendsPerLevel [f.maxlevel].Add (f);
			}
		}
		foreach (int i in friendsPerLevel.Keys) {
			// Sorted ascending, so the lowest score comes first.
			friendsPerLevel [i].Sort ((Friend x, Friend y) => {
				FriendScore sx = x.scores[i];
				FriendScore sy = y.scores[i];
				return sx.score.CompareTo(sy.score);});
		}
	}

	public Dictionary<int,List<Friend>> FriendsPerLevel {
		get {
			return friendsPerLevel;
		}
	}

	/// <summary>
	/// Returns friends with a score at levelindex, sorted by ascending score. The local player is
	/// added too when withmyself is set and ScoreManager has a record for the level.
	/// </summary>
	public List<Friend> FriendsScoresAtLevel (int levelindex,bool withmyself) {
		List<Friend>ret = new List<Friend> ();
		foreach (Friend f in friends) {
			if (f.scores.ContainsKey (levelindex)) {
				ret.Add (f);
			}
		}
		LevelRecord m = ScoreManager.Instance.LevelScoreInfo (levelindex);
		if (m != null) {
			FriendScore fs = new FriendScore ();
			fs.level = levelindex;
			fs.score = m.mybest;
			fs.stars = m.mystars;
			if (withmyself) {
				Friend p = UserManager.Instance.Myself;
				if (p != null) {
					// The local player's scores are replaced with just this level's entry, so
					// entries put there for other levels are dropped.
					p.scores.Clear ();
					p.scores.Add (levelindex, fs);
					ret.Add (p);
				}
			}
		}
		ret.Sort ((Friend x, Friend y) => {
			FriendScore sx = x.scores[levelindex];
			FriendScore sy = y.scores[levelindex];
			return sx.score.CompareTo(sy.score);});
		return ret;

	}

}

public class Friend {
	public string id;
	public string name;
	public string firstname;
	public string picture;
	public int maxlevel;
	public Dictionary<int,FriendScore> scores;
	public Friend () {
		scores = new Dictionary<int, FriendScore> ();
	}
	/// <summary>
	/// Built from a Graph API friend entry, where the picture URL sits under picture.data.url.
	/// Scores start empty and maxlevel at -1.
	/// </summary>
	public Friend(IDictionary<string,object>d) {
		id = Facebook.Unity.Utilities.ToStringNullOk(d["id"]);
		name = Facebook.Unity.Utilities.ToStringNullOk(d["name"]);
		firstname = Facebook.Unity.Utilities.ToStringNullOk(d["first_name"]);
		Dictionary<string,object> pictureInfo = (Dictionary<string,object>) d ["picture"];
		Dictionary<string,object> pictureData = (Dictionary<string,object>)pictureInfo ["data"];
		picture = Facebook.Unity.Utilities.ToStringNullOk(pictureData ["url"]);
		scores = new Dictionary<int, FriendScore> ();
		maxlevel = -1;
	}
	/// <summary>
	/// Built from the cache. maxlevel is not stored, so it is recomputed from the score levels.
	/// </summary>
	public Friend(JSONObject f) {
		maxlevel = -1;
		id = f ["id"].str;
		name = f ["name"].str;
		firstname = f ["first_name"].str;
		picture = f ["picture"].str;
		List<JSONObject> scrs = f ["scores"].list;
		scores = new Dictionary<int, FriendScore> (scrs.Count);
		foreach (JSONObject o in scrs) {
			FriendScore s = new FriendScore (o);
			scores.Add (s.level, s);
			if (s.level > maxlevel) {
				maxlevel = s.level;
			}
		}
	}

	public string LocalPicturePath () {
		return Path.Combine(Application.persistentDataPath,"fp"+id+".jpg");
	}

	/// <summary>
	/// Loads fp{id}.jpg from persistent storage; the 2x2 texture is resized by LoadImage. Returns
	/// null if the file is missing or fails to decode. The pivot is bottom centre, with one pixel
	/// per unit.
	/// </summary>
	public Sprite PictureImage {
		get {
			Sprite ret = null;
			string fp = LocalPicturePath ();
			if (File.Exists (fp)) {
				byte[] data = File.ReadAllBytes (fp);
				Texture2D tex = new Texture2D (2, 2);
				if (tex.LoadImage (data)) {
					ret = Sprite.Create (tex, 
						new Rect (0, 0, tex.width, tex.height),
						new Vector2 (0.5f, 0.0f), 1);
				}
			}
			return ret;
		}
	}

	public JSONObject toJSON() {
		JSONObject j = new JSONObject (JSONObject.Type.OBJECT);
		j.AddField ("id", id);
		j.AddField ("name", name);
		j.AddField ("first_name",firstname);
		j.AddField ("picture", picture);
		JSONObject s = new JSONObject (JSONObject.Type.ARRAY);
		foreach (FriendScore fs in scores.Values) {
			s.Add (fs.toJSON ());
		}
		j.AddField ("scores", s);
		return j;
	}

	/// <summary>
	/// Replaces the scores. A repeated level keeps the last entry, and maxlevel rises to any higher
	/// level found.
	/// </summary>
	public void UpdateScores (JSONObject scoresJson) {
		scores.Clear ();
		List<JSONObject> jsons = scoresJson.list;
		foreach (JSONObject j in jsons) {
			FriendScore fs = new FriendScore (j);
			if (scores.ContainsKey(fs.level)) {
				scores[fs.level] = fs;
			} else {
				scores.Add (fs.level, fs);
			}
			if (fs.level > maxlevel) {
				maxlevel = fs.level;
			}
		}
	}
}

/// <summary>
/// Round-trips through the levelid, bestscore and stars fields.
/// </summary>
public class FriendScore {
	public int level;
	public int score;
	public int stars;

	public FriendScore() {
		
	}
	public FriendScore(JSONObject json) {
		level = (int) json ["levelid"].i;
		score = (int) json ["bestscore"].i;
		stars = (int) json ["stars"].i;
	}
	public JSONObject toJSON() {
		JSONObject j = new JSONObject (JSONObject.Type.OBJECT);
		j.AddField ("levelid", level);
		j.AddField ("bestscore", score);
		j.AddField ("stars", stars);
		return j;
	}
}
