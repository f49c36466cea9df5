// Stand-in for the Unity engine's UI, TextMeshPro, Timeline and Input System parts that src/ uses (nothing is drawn).
using System;
using System.Collections;
using UnityEngine;

namespace UnityEngine.UI
{
	public class Slider : Behaviour
	{
		float current;
		public SliderEvent onValueChanged = new SliderEvent();

		/// <summary>A change calls the listeners.</summary>
		public float value
		{
			get => current;
			set
			{
				if (current == value)
					return;
				current = value;
				onValueChanged.listeners?.Invoke(value);
			}
		}

		public class SliderEvent
		{
			internal Action<float> listeners;

			public void AddListener(Action<float> call) => listeners += call;
		}
	}

	public class Image : Behaviour
	{
		public Color color = Color.white;
	}
}

namespace TMPro
{
	public class TextMeshProUGUI : Behaviour
	{
		public string text = "";
		public Color color = Color.white;
		public RectTransform rectTransform { get; } = new RectTransform();
	}
}

namespace UnityEngine.Playables
{
	/// <summary>Play runs for duration seconds of real time, then raises stopped.</summary>
	public class PlayableDirector : MonoBehaviour
	{
		public float duration = 3f;
		public event Action<PlayableDirector> stopped;

		public void Play() => StartCoroutine(Run());

		IEnumerator Run()
		{
			yield return new WaitForSecondsRealtime(duration);
			stopped?.Invoke(this);
		}
	}
}

namespace UnityEngine.InputSystem
{
	public class Mouse
	{
		public static Mouse current = new Mouse();
		public Vector2Control position = new Vector2Control();
	}

	/// <summary>The pointer in screen pixels, set by the host.</summary>
	public class Vector2Control
	{
		public Vector2 value;

		public Vector2 ReadValue() => value;
	}
}
