// Stand-in for the Unity engine's object model (not the engine): GameObjects and their components,
// MonoBehaviour messages (Awake on AddComponent, Start before the first Update, Update, OnDestroy),
// Invoke/InvokeRepeating, coroutines, Instantiate/Destroy/DontDestroyOnLoad and scenes, run by
// EngineLoop, the host's one entry that advances frames and time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		/// <summary>
		/// A component's name is its own field here, left unset by AddComponent, while in Unity it
		/// is its GameObject's name.
		/// </summary>
		public string name;
		internal bool destroyed;

		/// <summary>A destroyed object compares equal to null, as in the engine.</summary>
		public static bool operator ==(Object a, Object b)
		{
			return ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return EngineLoop.Clone(original);
		}

		public static void Destroy(Object obj)
		{
			// Destroys at once here and sends OnDestroy within the call, while Unity defers
			// destruction to the end of the frame.
			EngineLoop.Destroy(obj);
		}

		/// <summary>The components of type T on the active objects.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return EngineLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.keep = true;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool live, keep, active = true;

		public GameObject(string name = "GameObject") : this(name, true)
		{
		}

		internal GameObject(string name, bool live)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			this.live = live;
			if (live)
				EngineLoop.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			// No OnEnable or OnDisable is sent here, while Unity sends them on each change of
			// active state.
			active = value;
			if (value && live)
				EngineLoop.WakeTree(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (live && activeInHierarchy)
				EngineLoop.Wake(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}
	}

	public class Component : Object
	{
		internal bool awake, started;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Frame never checks enabled, while Unity calls neither Start nor Update on a disabled
		/// behaviour.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time)
		{
			EngineLoop.invokes.Add(new EngineLoop.Call { target = this, method = methodName, at = EngineLoop.time + time, repeat = -1 });
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineLoop.invokes.Add(new EngineLoop.Call { target = this, method = methodName, at = EngineLoop.time + time, repeat = repeatRate });
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = this };
			co.stack.Push(routine);
			EngineLoop.coroutines.Add(co);
			EngineLoop.Resume(co);
			return co;
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localScale = Vector3.one;
		public Transform parent { get; private set; }
		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform p)
		{
			if (parent != null)
				parent.children.Remove(this);
			parent = p;
			if (p != null)
				p.children.Add(this);
		}
	}

	public class YieldInstruction
	{
	}

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal int resumeFrame;
		internal float resumeTime;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get { return true; } }
	}

	/// <summary>
	/// The host's entry: advances frames and time, and resets the stand-ins between runs.
	/// </summary>
	public static class EngineLoop
	{
		internal class Call
		{
			public MonoBehaviour target;
			public string method;
			public float at, repeat;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Call> invokes = new List<Call>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Func<float, bool>> tickers = new List<Func<float, bool>>();
		static List<Action> later = new List<Action>();
		internal static float time;
		static int frame;

		/// <summary>Exceptions thrown by scripts; logged and kept, as the engine goes on after them.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		/// <summary>Runs one frame: Start where due, Update, due invokes, stand-in events, coroutines, tweens.</summary>
		public static void Frame(float seconds = 1f / 30f)
		{
			time += seconds;
			frame++;
			List<MonoBehaviour> scripts = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour s in scripts)
			{
				if (!s.destroyed && s.awake && !s.started)
				{
					s.started = true;
					Send(s, "Start");
				}
			}
			foreach (MonoBehaviour s in scripts)
			{
				if (!s.destroyed && s.started)
					Send(s, "Update");
			}
			foreach (Call c in invokes.Where(c => c.at <= time).OrderBy(c => c.at).ToList())
			{
				if (c.repeat > 0)
					c.at += c.repeat;
				else
					invokes.Remove(c);
				if (!c.target.destroyed)
					Send(c.target, c.method);
			}
			List<Action> due = later;
			later = new List<Action>();
			foreach (Action a in due)
				Guard(a);
			foreach (Coroutine co in coroutines.ToList())
			{
				// Only destruction stops a coroutine here, while Unity also stops it when its
				// object is deactivated.
				if (co.owner.destroyed || co.done)
					coroutines.Remove(co);
				else if (Ready(co))
					Resume(co);
			}
			foreach (Func<float, bool> tick in tickers.ToList())
			{
				if (!tick(seconds))
					tickers.Remove(tick);
			}
		}

		/// <summary>Advances engine time by the given seconds, a frame at a time.</summary>
		public static void RunFor(float seconds)
		{
			for (float t = 0; t < seconds; t += 1f / 30f)
				Frame();
		}

		/// <summary>Runs frames until the condition holds, waiting on real time for outside work
		/// such as HTTP; false when the timeout passes first.</summary>
		public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 10)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (!condition())
			{
				if (DateTime.UtcNow > end)
					return false;
				Frame();
				Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>Makes a prefab: an object outside the scene that Instantiate copies.</summary>
		public static GameObject NewPrefab(string name)
		{
			return new GameObject(name, false);
		}

		/// <summary>Clears the scene, time, PlayerPrefs and every stand-in's state.</summary>
		public static void Reset()
		{
			objects.Clear();
			invokes.Clear();
			coroutines.Clear();
			tickers.Clear();
			later.Clear();
			Errors.Clear();
			time = 0;
			frame = 0;
			PlayerPrefs.DeleteAll();
			Application.Reset();
			SystemInfo.Reset();
			Input.Reset();
			RemoteSettings.Reset();
			UnityEngine.SceneManagement.SceneManager.Reset();
			UnityEngine.Analytics.Experimental.AnalyticsEvent.Recorded.Clear();
			UnityEngine.Purchasing.UnityPurchasing.Reset();
			Facebook.Unity.FB.Reset();
			IronSource.Reset();
			VoxelBusters.NativePlugins.NPBinding.Reset();
			AppsFlyer.Tracked.Clear();
		}

		/// <summary>Runs an action of a stand-in on the next frame, as SDK callbacks arrive.</summary>
		internal static void Later(Action a)
		{
			later.Add(a);
		}

		internal static void Guard(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null)
					e = e.InnerException;
				Errors.Add(e);
				Debug.LogError(e);
			}
		}

		internal static void Send(Component c, string message)
		{
			MethodInfo m = null;
			for (Type t = c.GetType(); m == null && t != null; t = t.BaseType)
				m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m != null)
				Guard(() => m.Invoke(c, null));
		}

		internal static void Wake(Component c)
		{
			if (c.awake)
				return;
			c.awake = true;
			if (c is MonoBehaviour)
				Send(c, "Awake");
		}

		internal static void WakeTree(GameObject go)
		{
			if (!go.activeInHierarchy)
				return;
			foreach (Component c in go.components.ToList())
				Wake(c);
			foreach (Transform child in go.transform.children.ToList())
				WakeTree(child.gameObject);
		}

		internal static void Destroy(Object obj)
		{
			if (obj == null || obj.destroyed)
				return;
			obj.destroyed = true;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToList())
					Destroy(child.gameObject);
				foreach (Component c in go.components)
				{
					c.destroyed = true;
					if (c.awake && c is MonoBehaviour)
						Send(c, "OnDestroy");
				}
				go.transform.SetParent(null);
				objects.Remove(go);
			}
			else
			{
				Component c = (Component)obj;
				c.gameObject.components.Remove(c);
				if (c.awake && c is MonoBehaviour)
					Send(c, "OnDestroy");
			}
		}

		/// <summary>Destroys every object of the scene but those kept with DontDestroyOnLoad.</summary>
		internal static void UnloadScene()
		{
			foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.keep).ToList())
				Destroy(go);
		}

		internal static T Clone<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, null, map);
			foreach (Object o in map.Values)
			{
				if (o is Component c)
					Remap(c, map);
			}
			MakeLive(copy);
			WakeTree(copy);
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			// The copy keeps the source's name, while Unity appends "(Clone)" to the name of the
			// instantiated root.
			GameObject go = new GameObject(source.name, false) { active = source.active };
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localScale = source.transform.localScale;
			go.transform.SetParent(parent);
			foreach (Component c in source.components.Skip(1))
			{
				Component k = (Component)Activator.CreateInstance(c.GetType(), true);
				k.gameObject = go;
				k.name = c.name;
				foreach (FieldInfo f in SerializedFields(c.GetType()))
					f.SetValue(k, f.GetValue(c));
				go.components.Add(k);
				map[c] = k;
			}
			foreach (Transform child in source.transform.children)
				CopyTree(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>The public fields, as the engine copies a prefab's serialized state.</summary>
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Only public fields are copied here, while Unity also copies private
					// [SerializeField] fields and skips [NonSerialized] public ones.
					if (f.IsPublic && !f.IsInitOnly)
						yield return f;
				}
			}
		}

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				object v = f.GetValue(c);
				if (v is Object o && map.ContainsKey(o))
					f.SetValue(c, map[o]);
				else if (v is Object[] array)
				{
					Object[] copy = (Object[])array.Clone();
					for (int i = 0; i < copy.Length; i++)
					{
						if (copy[i] != null && map.ContainsKey(copy[i]))
							copy[i] = map[copy[i]];
					}
					f.SetValue(c, copy);
				}
			}
		}

		static void MakeLive(GameObject go)
		{
			go.live = true;
			objects.Add(go);
			foreach (Transform child in go.transform.children)
				MakeLive(child.gameObject);
		}

		static bool Ready(Coroutine co)
		{
			object w = co.waitingFor;
			if (w is WaitForSeconds ws)
				return time >= co.resumeTime + ws.seconds;
			if (w is AsyncOperation op)
				return op.isDone;
			if (w is Coroutine inner)
				return inner.done;
			return frame >= co.resumeFrame;
		}

		internal static void Resume(Coroutine co)
		{
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				bool more = false;
				Guard(() => more = top.MoveNext());
				if (!more)
				{
					co.stack.Pop();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.waitingFor = top.Current;
				// WaitForSeconds counts from now; the rest wait at least for the next frame.
				co.resumeTime = time;
				co.resumeFrame = frame + 1;
				return;
			}
			co.done = true;
		}
	}
}
