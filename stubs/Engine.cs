// Stand-in for the Unity engine: the frame that the host steps (messages, coroutines, physics, triggers, destroys),
// with Time, Input, Application, Debug and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static Dictionary<GameObject, float> doomed = new Dictionary<GameObject, float>();
		internal static int frame;
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static bool loading;

		/// <summary>Empties the scene, runs build with messages held back, then wakes what it made.</summary>
		public static void Load(Action build)
		{
			objects.Clear();
			routines.Clear();
			doomed.Clear();
			touching.Clear();
			Time.timeScale = 1f;
			// A fixed seed on each Load makes every run throw the same sequence, unlike Unity,
			// which seeds Random differently per run.
			Random.numbers = new System.Random(1);
			loading = true;
			build();
			loading = false;
			foreach (GameObject g in objects.ToArray())
				Sync(g);
		}

		public static void Step(float dt)
		{
			frame++;
			Time.unscaledDeltaTime = dt;
			Time.deltaTime = dt * Time.timeScale;
			if (Time.deltaTime > 0f)
				Physics();
			List<MonoBehaviour> scripts = Live<MonoBehaviour>();
			foreach (MonoBehaviour m in scripts.Where(m => m.on && !m.started))
			{
				m.started = true;
				Send(m, "Start");
			}
			foreach (MonoBehaviour m in scripts.Where(m => m.on))
				Send(m, "Update");
			foreach (Coroutine r in routines.ToArray())
				if (r.frame < frame && routines.Contains(r) && (r.wait -= r.realtime ? dt : Time.deltaTime) <= 0f)
					r.Next();
			foreach (GameObject g in doomed.Keys.ToArray())
				if ((doomed[g] -= Time.deltaTime) <= 0f)
					Remove(g);
			Input.Clear();
		}

		internal static List<T> Live<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

		/// <summary>Sends Awake, OnEnable and OnDisable where g's subtree changed; stops coroutines of what went off.</summary>
		internal static void Sync(GameObject g)
		{
			if (loading)
				return;
			bool live = g.activeInHierarchy;
			foreach (Component c in g.components.ToArray())
			{
				if (live && !c.awoken)
				{
					c.awoken = true;
					Send(c, "Awake");
				}
				bool on = live && (!(c is Behaviour b) || b.enabled);
				if (on != c.on)
				{
					c.on = on;
					Send(c, on ? "OnEnable" : "OnDisable");
				}
			}
			if (!live)
				routines.RemoveAll(r => r.owner.gameObject == g);
			foreach (Transform t in g.transform.children.ToArray())
				Sync(t.gameObject);
		}

		static void Send(Component c, string message, params object[] args) =>
			c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, args);

		static void Physics()
		{
			foreach (Rigidbody body in Live<Rigidbody>())
			{
				body.linearVelocity += new Vector3(0f, -9.81f * Time.deltaTime, 0f);
				body.transform.position += body.linearVelocity * Time.deltaTime;
			}
			Collider[] colliders = Live<Collider>().ToArray();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Length; i++)
				for (int j = i + 1; j < colliders.Length; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					// Any two overlapping enabled colliders raise OnTriggerEnter on both objects
					// here, whether or not either is a trigger or has a Rigidbody. Unity sends
					// trigger messages only when one collider is a trigger and a Rigidbody is
					// involved.
					if (a.enabled && b.enabled && a.bounds.Overlaps(b.bounds) && now.Add((a, b)) && !touching.Contains((a, b)))
					{
						foreach (Component c in a.gameObject.components.ToArray())
							Send(c, "OnTriggerEnter", b);
						foreach (Component c in b.gameObject.components.ToArray())
							Send(c, "OnTriggerEnter", a);
					}
				}
			touching = now;
		}

		static void Remove(GameObject g)
		{
			doomed.Remove(g);
			g.SetActive(false);
			foreach (Transform t in g.transform.children)
				Remove(t.gameObject);
			objects.Remove(g);
		}

		internal static GameObject Copy(GameObject original, Vector3 position, Quaternion rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = Copy(original, null, map);
			foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object to))
							f.SetValue(c, to);
			root.name += "(Clone)";
			root.transform.position = position;
			root.transform.rotation = rotation;
			// The copy is always made active here, even from an inactive prefab root, unlike
			// Unity, where a clone keeps the original's active state.
			root.SetActive(true);
			return root;
		}

		static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(original.name) { tag = original.tag, self = original.self };
			g.transform.parent = parent;
			g.transform.local = original.transform.local;
			g.transform.rotation = original.transform.rotation;
			g.transform.localScale = original.transform.localScale;
			map[original] = g;
			foreach (Component c in original.components.Skip(1))
			{
				Component copy = (Component)c.Clone();
				copy.awoken = copy.on = false;
				g.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform t in original.transform.children)
				Copy(t.gameObject, g.transform, map);
			return g;
		}
	}

	public static class Time
	{
		public static float timeScale = 1f;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
	}

	public enum KeyCode { Escape }

	/// <summary>A press or release by the host is seen in the next frame only.</summary>
	public static class Input
	{
		static bool down, up;
		static KeyCode? key;

		public static void SetMouseButton(bool pressed)
		{
			down |= pressed;
			up |= !pressed;
		}

		public static void PressKey(KeyCode k) => key = k;
		/// <summary>
		/// Both button reads ignore the button number, so any button counts, unlike Unity, which
		/// tracks each button apart.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => down;
		public static bool GetMouseButtonUp(int button) => up;
		public static bool GetKeyDown(KeyCode k) => key == k;

		internal static void Clear()
		{
			down = up = false;
			key = null;
		}
	}

	public static class Application
	{
		/// <summary>The host ends the program here.</summary>
		public static event Action quitting;

		public static void Quit() => quitting?.Invoke();
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
	}

	/// <summary>Kept as key=value lines in the file that the host opens.</summary>
	public static class PlayerPrefs
	{
		static string path;
		static Dictionary<string, string> values;

		public static void Open(string file)
		{
			path = file;
			values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
		}

		public static float GetFloat(string key, float fallback) => values.TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : fallback;
		public static int GetInt(string key, int fallback) => values.TryGetValue(key, out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : fallback;
		public static void SetFloat(string key, float value) => values[key] = value.ToString(CultureInfo.InvariantCulture);
		public static void SetInt(string key, int value) => values[key] = value.ToString(CultureInfo.InvariantCulture);
		public static void Save() => File.WriteAllLines(path, values.Select(p => p.Key + "=" + p.Value));
	}
}
