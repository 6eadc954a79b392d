using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh install: the stand-ins reset, nothing saved, no game singletons.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected GameServer server;

	protected GameTest()
	{
		EngineLoop.Reset();
		foreach (Type t in typeof(GameManager).Assembly.GetTypes())
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.FieldType == t && !f.IsInitOnly && !f.IsLiteral)
					f.SetValue(null, null);
			}
		}
		typeof(GameStart).GetField("started", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
	}

	/// <summary>Makes the singleton T anew from what is kept, as the game's next run would.</summary>
	protected static T Fresh<T>()
	{
		foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
		{
			if (f.FieldType == typeof(T))
				f.SetValue(null, null);
		}
		return (T)typeof(T).GetProperty("Instance").GetValue(null);
	}

	/// <summary>Starts the game server's stand-in and points ServerUrl at it by a remote update.</summary>
	protected GameServer StartServer()
	{
		server = GameServer.Start();
		RemoteSettingsManager settings = RemoteSettingsManager.Instance;
		RemoteSettings.Set("ServerUrl", server.Url);
		RemoteSettings.ForceUpdate();
		return server;
	}

	public void Dispose()
	{
		if (server != null)
			server.Stop();
		Assert.Empty(EngineLoop.Errors);
	}
}
