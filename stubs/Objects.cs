// Stand-in for the Unity engine (nothing is drawn, no real sound): objects, components and the parts src/ uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum FindObjectsSortMode { None }
	public enum ForceMode { Impulse }

	public class Object
	{
		public string name;

		/// <summary>A live deep copy; references inside the original point into the copy.</summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Engine.Copy(original, position, rotation);
		/// <summary>Takes effect at the end of the frame, or after t seconds of scaled time.</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			// Only a GameObject is marked for removal here; a component passed in is ignored,
			// unlike Unity, which removes that component.
			if (obj is GameObject g)
				Engine.doomed[g] = t;
		}
		public static T FindFirstObjectByType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();
		public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => Engine.Live<T>().ToArray();
		/// <summary>
		/// Does nothing here, unlike Unity, which keeps the object through a scene load;
		/// Engine.Load clears every object regardless.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }
		internal Object Clone() => (Object)MemberwiseClone();
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		internal bool self = true;
		internal List<Component> components = new List<Component>();
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public bool activeSelf => self;
		public bool activeInHierarchy => self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			self = value;
			Engine.Sync(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T { gameObject = this };
			components.Add(c);
			Engine.Sync(this);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		public bool CompareTag(string tag) => this.tag == tag;
		internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(t => t.gameObject.Tree()).Prepend(this);
	}

	public class Component : Object
	{
		internal bool awoken, on;

		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public bool CompareTag(string tag) => gameObject.CompareTag(tag);
	}

	public class Behaviour : Component
	{
		bool active = true;

		public bool enabled
		{
			get => active;
			set
			{
				active = value;
				Engine.Sync(gameObject);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		/// <summary>Runs to the first yield at once.</summary>
		public Coroutine StartCoroutine(IEnumerator body)
		{
			Coroutine routine = new Coroutine { owner = this, body = body, frame = Engine.frame };
			Engine.routines.Add(routine);
			routine.Next();
			return routine;
		}

		public void StopCoroutine(Coroutine routine) => Engine.routines.Remove(routine);
		public void StopAllCoroutines() => Engine.routines.RemoveAll(r => r.owner == this);
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator body;
		internal float wait;
		internal bool realtime;
		internal int frame;

		internal void Next()
		{
			if (!body.MoveNext())
			{
				Engine.routines.Remove(this);
				return;
			}
			WaitForSeconds w = body.Current as WaitForSeconds;
			wait = w?.seconds ?? 0f;
			realtime = w is WaitForSecondsRealtime;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class WaitForSecondsRealtime : WaitForSeconds
	{
		public WaitForSecondsRealtime(float seconds) : base(seconds) { }
	}

	public class Transform : Component
	{
		internal Vector3 local;
		internal List<Transform> children = new List<Transform>();
		Transform owner;
		public Quaternion rotation;
		public Vector3 localScale = Vector3.one;

		/// <summary>Moving a parent moves its children.</summary>
		public Vector3 position
		{
			// Only translation is chained: a parent's rotation and scale do not affect a child's
			// world position, unlike Unity.
			get => owner == null ? local : owner.position + local;
			set => local = owner == null ? value : value - owner.position;
		}

		public Vector3 up => new Vector3(-MathF.Sin(rotation.eulerAngles.z / Mathf.Rad2Deg), MathF.Cos(rotation.eulerAngles.z / Mathf.Rad2Deg), 0f);

		public Transform parent
		{
			get => owner;
			set
			{
				Vector3 p = position;
				owner?.children.Remove(this);
				owner = value;
				value?.children.Add(this);
				position = p;
			}
		}
	}

	public class RectTransform : Transform { }

	public class Rigidbody : Component
	{
		public Vector3 linearVelocity;

		public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;
		/// <summary>
		/// The position is ignored, so no spin is added, unlike Unity, where a force off the centre
		/// also adds torque.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) => linearVelocity += force;
	}

	public struct Bounds
	{
		public Vector3 min, max;

		internal bool Overlaps(Bounds o) => min.x <= o.max.x && o.min.x <= max.x && min.y <= o.max.y && o.min.y <= max.y && min.z <= o.max.z && o.min.z <= max.z;
	}

	public class Collider : Behaviour
	{
		public Vector3 size = Vector3.one;

		/// <summary>
		/// The box is axis aligned and ignores rotation and scale, unlike Unity, whose bounds
		/// enclose the rotated, scaled box.
		/// </summary>
		public Bounds bounds => new Bounds { min = transform.position - size * 0.5f, max = transform.position + size * 0.5f };
	}

	public class BoxCollider : Collider { }

	/// <summary>A fixed mapping of 20 pixels a unit on an 800 x 600 screen, centred on the camera.</summary>
	public class Camera : Behaviour
	{
		public static Camera main => Object.FindFirstObjectByType<Camera>();

		public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + new Vector3((p.x - 400f) / 20f, (p.y - 300f) / 20f, p.z);

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 d = p - transform.position;
			return new Vector3(d.x * 20f + 400f, d.y * 20f + 300f, d.z);
		}
	}

	public class TrailRenderer : Behaviour
	{
		public void Clear() { }
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
	}

	public class AudioClip : Object
	{
		public AudioClip(string name)
		{
			this.name = name;
		}
	}

	/// <summary>Sound is a device: each Play, Stop and PlayOneShot prints one line with the clip and its loudness.</summary>
	public class AudioSource : Behaviour
	{
		public bool loop, playOnAwake = true;
		public AudioClip clip;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			Say("play", clip, volume);
		}

		public void Stop()
		{
			isPlaying = false;
			Say("stop", clip, volume);
		}

		public void PlayOneShot(AudioClip shot, float volumeScale) => Say("play", shot, volume * volumeScale);
		static void Say(string what, AudioClip c, float loudness) => Console.WriteLine(FormattableString.Invariant($"sound: {what} {c?.name} at {loudness:0.##}"));
	}

	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	public class AnimationCurve
	{
		Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public float Evaluate(float time)
		{
			// Keys are joined by straight lines here, unlike Unity, which eases between keys along
			// their tangents.
			for (int i = 1; i < keys.Length; i++)
				if (time < keys[i].time)
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
			return keys[^1].value;
		}
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}
}
