/*
 * Runs one text command against the scene and, for input, advances the engine. "wait" steps 60
 * frames for each second given. "mouse", "down", "up" and "key" set input, then step one frame.
 * "click", "slider" and "show" act at once without stepping. A line with missing words, a number
 * that will not parse, an unknown key, slider or method name, or an unknown command prints "cannot
 * read" with the line instead of throwing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Plays one command of a player's (see README.md) against the scene, as the engine would hand it on.
/// </summary>
public static class Host
{
	public const float Frame = 1f / 60f;

	public static void Run(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (words[0])
			{
				case "wait":
					// Seconds round to whole frames: "wait 3.1" gives 186 steps, and anything
					// under 1/120 of a second, or negative, steps none.
					for (int i = (int)MathF.Round(Number(words[1]) * 60f); i > 0; i--)
						Engine.Step(Frame);
					return;
				case "mouse":
					Mouse.current.position.value = new Vector2(Number(words[1]), Number(words[2]));
					break;
				case "down":
				case "up":
					Input.SetMouseButton(words[0] == "down");
					break;
				case "key":
					Input.PressKey(Enum.Parse<KeyCode>(words[1]));
					break;
				case "click":
					Click(words[1]);
					return;
				case "slider":
					Slider slider = words[1] == "bgm" ? AudioManager.Instance.bgmSlider : words[1] == "sfx" ? AudioManager.Instance.sfxSlider : throw new FormatException();
					slider.value = Number(words[2]);
					return;
				case "show":
					Show();
					return;
				default:
					throw new FormatException();
			}
			// Only the input commands get here, by break; this one step lets the scripts see the
			// new pointer, button or key before Input clears it.
			Engine.Step(Frame);
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			Console.WriteLine("cannot read: " + line);
		}
	}

	/// <summary>
	/// The invariant culture reads "0.4" as four tenths whatever the machine's locale.
	/// </summary>
	static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

	/// <summary>A UI button or slider drag event: the public method of that name on GameManager or AudioManager.</summary>
	static void Click(string name)
	{
		foreach (MonoBehaviour script in new MonoBehaviour[] { Object.FindFirstObjectByType<GameManager>(), AudioManager.Instance })
		{
			MethodInfo method = script.GetType().GetMethod(name, Type.EmptyTypes);
			// The method must be declared on the script's own type, so inherited public methods
			// such as ToString or StopAllCoroutines never match; GameManager is tried before
			// AudioManager.
			if (method?.DeclaringType == script.GetType())
			{
				method.Invoke(script, null);
				return;
			}
		}
		throw new FormatException();
	}

	static void Show()
	{
		GameManager game = Object.FindFirstObjectByType<GameManager>();
		GameObject[] canvases = { game.menuCanvas, game.optionsCanvas, game.cutsceneCanvas, game.guiCanvas, game.pauseCanvas, game.gameOverCanvas };
		Console.WriteLine("screen: " + string.Join(", ", canvases.Where(c => c.activeSelf).Select(c => c.name)) + " | time " + Time.timeScale
			+ " | score " + game.scoreText.text + (game.comboText.gameObject.activeSelf ? " | combo " + game.comboText.text : "")
			+ " | last " + game.currentScoreText.text + " | best " + game.highScoreText.text);
		// Fruit are listed first, then bombs, each at its centre in screen pixels through the
		// camera mapping.
		foreach (Component thing in Object.FindObjectsByType<Fruit>(FindObjectsSortMode.None).Concat<Component>(Object.FindObjectsByType<Bomb>(FindObjectsSortMode.None)))
		{
			Vector3 p = Camera.main.WorldToScreenPoint(thing.transform.position);
			bool sliced = thing is Fruit fruit && fruit.sliced.activeSelf;
			Console.WriteLine($"{thing.gameObject.name} at {p.x:0} {p.y:0}" + (sliced ? " (sliced)" : ""));
		}
	}
}
