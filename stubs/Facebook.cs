// Stand-in for the Facebook SDK (a sign-in service, not the service): Init, sign-in of the stand-in's
// user, the Graph calls "me" and "me/friends" answered from the stand-in's user and friends in the
// Graph API's shape, and app events recorded. User and friends come from data/facebook.json, where
// $SERVER stands for the game server stand-in's address; a test may give its own with UseData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		public string UserId { get; internal set; }
		public static AccessToken CurrentAccessToken { get; internal set; }
	}

	public class AppEvent
	{
		public string Name { get; internal set; }
		public float? ValueToSum { get; internal set; }
		public Dictionary<string, object> Parameters { get; internal set; }
	}

	public static class FB
	{
		class Result : IGraphResult, ILoginResult
		{
			public string Error { get; set; }
			public IDictionary<string, object> ResultDictionary { get; set; }
			public AccessToken AccessToken { get; set; }
		}

		static JSONObject data;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get; private set; }
		/// <summary>The app events logged, in order.</summary>
		public static readonly List<AppEvent> LoggedEvents = new List<AppEvent>();

		static FB()
		{
			Reset();
		}

		/// <summary>The stand-in's user and friends: {"user": {...}, "friends": [...]}.</summary>
		public static void UseData(string json)
		{
			data = new JSONObject(json);
		}

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			// Always succeeds and ignores the permissions, while the real SDK asks the user, who
			// may cancel.
			IsLoggedIn = true;
			AccessToken.CurrentAccessToken = new AccessToken { UserId = data["user"]["id"].str };
			if (callback != null)
				callback(new Result { AccessToken = AccessToken.CurrentAccessToken, ResultDictionary = new Dictionary<string, object>() });
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			// Query parameters such as fields are dropped, so the answer always has the same four
			// fields.
			string path = query.Split('?')[0];
			Result result = new Result();
			if (!IsLoggedIn)
				result.Error = "An active access token must be used to query information about the current user.";
			else if (path == "me")
				result.ResultDictionary = Person(data["user"]);
			else if (path == "me/friends")
				result.ResultDictionary = new Dictionary<string, object> { { "data", data["friends"].list.Select(f => (object)Person(f)).ToList() } };
			else
				result.Error = "Unsupported query " + query;
			if (callback != null)
				callback(result);
		}

		static Dictionary<string, object> Person(JSONObject p)
		{
			string server = GameServer.Current == null ? string.Empty : GameServer.Current.Url;
			Dictionary<string, object> picture = new Dictionary<string, object> { { "url", p["picture"].str.Replace("$SERVER", server) } };
			return new Dictionary<string, object>
			{
				{ "id", p["id"].str },
				{ "name", p["name"].str },
				{ "first_name", p["first_name"].str },
				{ "picture", new Dictionary<string, object> { { "data", picture } } }
			};
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			LoggedEvents.Add(new AppEvent { Name = logEvent, ValueToSum = valueToSum, Parameters = parameters });
		}

		internal static void Reset()
		{
			IsInitialized = false;
			IsLoggedIn = false;
			AccessToken.CurrentAccessToken = null;
			LoggedEvents.Clear();
			data = new JSONObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stubdata", "facebook.json")));
		}
	}

	public static class Utilities
	{
		public static string ToStringNullOk(this object obj)
		{
			return obj == null ? string.Empty : obj.ToString();
		}
	}
}
