using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the program does, from a fresh scene and an empty player-prefs file,
/// and plays it with a player's commands.
/// </summary>
public abstract class SceneTest
{
	protected readonly GameManager game;
	protected readonly Spawner spawner;
	protected readonly StringWriter output = new StringWriter();

	protected SceneTest()
	{
		Console.SetOut(output);
		PlayerPrefs.Open(Path.GetTempFileName());
		AudioManager.Instance = null;
		game = Scene.Build();
		Engine.Step(Host.Frame);
		spawner = game.baseSpawner.GetComponent<Spawner>();
	}

	protected static void Play(params string[] lines)
	{
		foreach (string line in lines)
			Host.Run(line);
	}

	protected void StartRound() => Play("click StartCutscene", "wait 3.1", "down", "up");

	/// <summary>A held swipe rightward across the screen point, in steps of 40 pixels.</summary>
	protected static void Swipe(Vector3 from, float length)
	{
		Play(FormattableString.Invariant($"mouse {from.x} {from.y}"), "down");
		for (float dx = 40f; dx <= length; dx += 40f)
			Play(FormattableString.Invariant($"mouse {from.x + dx} {from.y}"));
		Play("up");
	}

	protected static Vector3 OnScreen(GameObject g) => Camera.main.WorldToScreenPoint(g.transform.position);

	/// <summary>Throws the prefab at the centre of the view and swipes through it.</summary>
	protected static GameObject Slice(GameObject prefab)
	{
		GameObject thrown = Object.Instantiate(prefab, new Vector3(0f, 0f, 0f), default);
		Swipe(new Vector3(340f, 300f, 0f), 120f);
		return thrown;
	}
}

public class GameTests : SceneTest
{
	[Fact]
	public void StartsOnTheMenuFrozenWithTheBladeOffAndNoCombo()
	{
		Assert.True(game.menuCanvas.activeSelf);
		Assert.False(game.guiCanvas.activeSelf || game.optionsCanvas.activeSelf || game.cutsceneCanvas.activeSelf || game.pauseCanvas.activeSelf || game.gameOverCanvas.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(Object.FindFirstObjectByType<Blade>().enabled);
		Assert.False(game.comboText.gameObject.activeSelf || game.comboLabelText.gameObject.activeSelf);
	}

	[Fact]
	public void OptionsOpenAndGoBack()
	{
		Play("click OptionsButton");
		Assert.True(game.optionsCanvas.activeSelf);
		Assert.False(game.menuCanvas.activeSelf);
		Play("click BackButton");
		Assert.True(game.menuCanvas.activeSelf);
		Assert.False(game.optionsCanvas.activeSelf);
	}
}
