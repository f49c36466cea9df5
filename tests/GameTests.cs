/*
 * Plays the game through Host commands, the way standard input would, and checks the screens,
 * texts, saved prefs, printed sound lines and live objects that result. SceneTest gives each test
 * a new scene: console output is captured, prefs go to a fresh temporary file, the audio manager
 * instance is reset, and one frame runs so every Start has happened. Tests run one at a time
 * because the engine, input, time and console they touch are static and shared. The helpers throw
 * a prefab copy at the view's centre and drag the pointer across it in 40-pixel steps, one frame
 * each.
 */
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
		// Without this, the previous test's AudioManager would still be the instance when the new
		// scene's one wakes.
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

	/// <summary>
	/// "wait 3.1" outlasts the director's 3-second play; only the click after it starts the round.
	/// </summary>
	protected void StartRound() => Play("click StartCutscene", "wait 3.1", "down", "up");

	/// <summary>A held swipe rightward across the screen point, in steps of 40 pixels.</summary>
	protected static void Swipe(Vector3 from, float length)
	{
		Play(FormattableString.Invariant($"mouse {from.x} {from.y}"), "down");
		// For length 120 the pointer visits from.x, then +40, +80 and +120, each in its own frame
		// while the button is held.
		for (float dx = 40f; dx <= length; dx += 40f)
			Play(FormattableString.Invariant($"mouse {from.x + dx} {from.y}"));
		Play("up");
	}

	protected static Vector3 OnScreen(GameObject g) => Camera.main.WorldToScreenPoint(g.transform.position);

	/// <summary>Throws the prefab at the centre of the view and swipes through it.</summary>
	protected static GameObject Slice(GameObject prefab)
	{
		// World zero maps to screen (400, 300), which the swipe from x 340 to 460 crosses; default
		// is a rotation with zero angles.
		GameObject thrown = Object.Instantiate(prefab, Vector3.zero, default);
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
		// The menu holds the game frozen at time scale 0 until a round starts.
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

	[Fact]
	public void MusicSliderSavesTheVolumeSetsTheLoudnessAndPlaysWhileDragged()
	{
		AudioSource music = AudioManager.Instance.GetComponent<AudioSource>();
		Play("click OptionsButton", "slider bgm 0.4");
		Assert.Equal(0.4f, PlayerPrefs.GetFloat("BGM_VOLUME", 1f));
		Assert.Equal(0.4f, music.volume);
		Play("click OnBgmDragStart");
		Assert.True(music.isPlaying);
		// The AudioSource stub prints each Play with the clip name and volume, which this matches.
		Assert.Contains("sound: play music at 0.4", output.ToString());
		Play("click OnBgmDragEnd");
		Assert.False(music.isPlaying);
		// Building again replaces every object, so this reads the saved volume back into a fresh
		// manager.
		AudioManager.Instance = null;
		Scene.Build();
		Assert.Equal(0.4f, AudioManager.Instance.bgmSlider.value);
		Assert.Equal(0.4f, AudioManager.Instance.GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void EffectsSliderSavesTheVolumeAndPlaysASliceWhenLetGo()
	{
		Play("click OptionsButton", "slider sfx 0.3", "click OnSfxDragEnd");
		Assert.Equal(0.3f, PlayerPrefs.GetFloat("SFX_VOLUME", 1f));
		// Either blade clip may be the one played.
		Assert.Matches("sound: play sw(i|oo)sh at 0.3", output.ToString());
	}

	[Fact]
	public void TheCutsceneLeadsIntoARoundOnAClickOnceItHasPlayed()
	{
		// This click comes while the cutscene still plays, so it starts nothing.
		Play("click StartCutscene", "down", "up");
		Assert.True(game.cutsceneCanvas.activeSelf);
		Assert.False(game.guiCanvas.activeSelf);
		Play("wait 3.1", "down");
		Assert.False(game.cutsceneCanvas.activeSelf);
		Assert.True(game.guiCanvas.activeSelf);
		Assert.Equal("0", game.scoreText.text);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(AudioManager.Instance.GetComponent<AudioSource>().isPlaying);
	}

	[Fact]
	public void ARoundThrowsFruitUpFromTheSpawnerBoxAndEachGoesAfterMaxLifetime()
	{
		StartRound();
		Fruit first = null;
		// Allows up to 600 frames, ten seconds, for the first throw, which should then start
		// inside the spawner box.
		for (int i = 0; i < 600 && first == null; i++)
		{
			Engine.Step(Host.Frame);
			first = Object.FindFirstObjectByType<Fruit>();
		}
		Bounds box = game.baseSpawner.GetComponent<BoxCollider>().bounds;
		Assert.InRange(first.transform.position.x, box.min.x, box.max.x);
		Assert.InRange(first.transform.position.y, box.min.y, box.max.y);
		Play("wait 1");
		// The box top is at -15.5, so after one second the fruit is above -10.5.
		Assert.True(first.transform.position.y > box.max.y + 5f);
		Play("wait 3.8");
		// 4.8 seconds after it was found it still exists; by 5.1 it is gone.
		Assert.Contains(first, Object.FindObjectsByType<Fruit>(FindObjectsSortMode.None));
		Play("wait 0.3");
		Assert.DoesNotContain(first, Object.FindObjectsByType<Fruit>(FindObjectsSortMode.None));
	}

	[Fact]
	public void ASwipeCutsAFruitAlongItAndScoresAReleasedButtonSlicesNothing()
	{
		StartRound();
		Fruit fruit = Slice(spawner.fruitsPrefab[0]).GetComponent<Fruit>();
		Assert.False(fruit.whole.activeSelf);
		Assert.True(fruit.sliced.activeSelf);
		Assert.Equal(0f, fruit.sliced.transform.rotation.eulerAngles.z);
		Assert.Equal("2", game.scoreText.text);
		Fruit missed = Object.Instantiate(spawner.fruitsPrefab[0], Vector3.zero, default).GetComponent<Fruit>();
		// Moving with the button up crosses the same spot without slicing.
		Play("mouse 340 300", "mouse 400 300", "mouse 460 300");
		Assert.True(missed.whole.activeSelf);
		Assert.Equal("2", game.scoreText.text);
	}

	[Fact]
	public void SlicesWithinASecondCountUpAComboThatEndsASecondLater()
	{
		StartRound();
		foreach (float x in new[] { -4f, 0f, 4f })
			Object.Instantiate(spawner.fruitsPrefab[0], new Vector3(x, 0f, 0f), default);
		// Fruit at x -4, 0 and 4 sit at screen x 320, 400 and 480; the swipe runs from 200 to 600
		// within a few frames.
		Swipe(new Vector3(200f, 300f, 0f), 400f);
		Assert.True(game.comboText.gameObject.activeSelf);
		Assert.Equal("3x", game.comboText.text);
		Assert.Equal("7", game.scoreText.text);
		// After 1.6 seconds the combo has run out, so the next slice counts from 1x.
		Play("wait 1.6");
		Assert.False(game.comboText.gameObject.activeSelf);
		Slice(spawner.fruitsPrefab[0]);
		Assert.Equal("1x", game.comboText.text);
	}

	[Fact]
	public void DoubleScoreMakesTheBaseScore2ForPowerUpTimerSeconds()
	{
		StartRound();
		// Shortened so the test can outlast the power-up.
		game.powerUpTimer = 1f;
		Slice(spawner.DSPrefab);
		Slice(spawner.fruitsPrefab[0]);
		// With double score two slices reach 5. After the power-up ends, one slice adds 2, to 7.
		Assert.Equal("5", game.scoreText.text);
		Play("wait 1.2");
		Slice(spawner.fruitsPrefab[0]);
		Assert.Equal("7", game.scoreText.text);
	}

	[Fact]
	public void ExtraFruitSwapsTheBaseSpawnerForTheExtraOnesForPowerUpTimerSeconds()
	{
		StartRound();
		game.powerUpTimer = 1f;
		Slice(spawner.EFPrefab);
		Assert.False(game.baseSpawner.activeSelf);
		Assert.All(game.extraSpawners, s => Assert.True(s.activeSelf));
		Play("wait 1.1");
		Assert.True(game.baseSpawner.activeSelf);
		Assert.All(game.extraSpawners, s => Assert.False(s.activeSelf));
	}

	[Fact]
	public void ABombEndsTheRoundShakesTheCameraAndShowsTheScoresAfterTheFade()
	{
		StartRound();
		Slice(spawner.fruitsPrefab[0]);
		Vector3 still = Camera.main.transform.position;
		Slice(spawner.bombPrefab);
		// The best score is saved as soon as the bomb is cut, before any fade.
		Assert.Equal(2, PlayerPrefs.GetInt("HighScore", 0));
		Assert.False(Object.FindFirstObjectByType<Blade>().enabled || spawner.enabled);
		Play("wait 0.2");
		// Moved during the shake, back in place once its time has passed.
		Assert.NotEqual(still, Camera.main.transform.position);
		Play("wait 0.5");
		Assert.Equal(still, Camera.main.transform.position);
		Assert.False(game.gameOverCanvas.activeSelf);
		// The scores appear only after 3.2 seconds in all, and time is then frozen.
		Play("wait 2.5");
		Assert.True(game.gameOverCanvas.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("2", game.currentScoreText.text);
		Assert.Equal("2", game.highScoreText.text);
	}

	[Fact]
	public void EscapePausesAndResumesTheRound()
	{
		StartRound();
		Play("key Escape");
		Assert.True(game.pauseCanvas.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Play("key Escape");
		Assert.False(game.pauseCanvas.activeSelf);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void RestartFromGameOverStartsANewRound()
	{
		StartRound();
		Slice(spawner.fruitsPrefab[0]);
		Slice(spawner.bombPrefab);
		Play("wait 3.2", "click RestartButton");
		Assert.False(game.gameOverCanvas.activeSelf);
		Assert.True(game.guiCanvas.activeSelf);
		Assert.Equal("0", game.scoreText.text);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Object.FindFirstObjectByType<Blade>().enabled && spawner.enabled);
		Assert.False(game.comboText.gameObject.activeSelf);
		Slice(spawner.fruitsPrefab[0]);
		Assert.Equal("1x", game.comboText.text);
	}

	[Fact]
	public void MainMenuFromPauseResetsTheScoreAndStopsSpawningThenQuitEndsTheProgram()
	{
		StartRound();
		Slice(spawner.fruitsPrefab[0]);
		Play("key Escape", "click MainMenuButton");
		Assert.Equal("0", game.scoreText.text);
		Assert.True(game.menuCanvas.activeSelf);
		Assert.False(game.pauseCanvas.activeSelf || game.guiCanvas.activeSelf || spawner.enabled);
		// Five seconds with spawning off leave no fruit on screen.
		Play("wait 5");
		Assert.Null(Object.FindFirstObjectByType<Fruit>());
		bool quit = false;
		// Program's exit handler is not registered in tests, so Quit only raises this event.
		Application.quitting += () => quit = true;
		Play("click QuitButton");
		Assert.True(quit);
	}
}

/// <summary>The rules that the jobs above rest on.</summary>
public class RuleTests : SceneTest
{
	[Fact]
	public void TheBestScoreIsWrittenOnlyWhenBeaten()
	{
		// The round's 2 points fall short of this 5, so the saved best stays and is shown.
		PlayerPrefs.SetInt("HighScore", 5);
		StartRound();
		Slice(spawner.fruitsPrefab[0]);
		Slice(spawner.bombPrefab);
		Assert.Equal(5, PlayerPrefs.GetInt("HighScore", 0));
		Assert.Equal("5", game.highScoreText.text);
	}

	[Fact]
	public void TheComboStopsAt8x()
	{
		StartRound();
		// Ten fruit from x -9 to 9 sit at screen x 220 to 580, all crossed by the swipe from 180
		// to 620.
		for (float x = -9f; x <= 9f; x += 2f)
			Object.Instantiate(spawner.fruitsPrefab[0], new Vector3(x, 0f, 0f), default);
		Swipe(new Vector3(180f, 300f, 0f), 440f);
		Assert.Equal("8x", game.comboText.text);
	}

	[Fact]
	public void ASecondAudioManagerRemovesItselfAndLeavesTheFirstOnesSliders()
	{
		AudioManager first = AudioManager.Instance;
		GameObject copy = new GameObject("AudioManager");
		// Inactive first, so the slider can be set before this copy's Awake runs on activation.
		copy.SetActive(false);
		AudioManager second = copy.AddComponent<AudioManager>();
		second.bgmSlider = new GameObject("Music Slider").AddComponent<UnityEngine.UI.Slider>();
		copy.SetActive(true);
		Engine.Step(Host.Frame);
		Assert.Same(first, AudioManager.Instance);
		Assert.Single(Object.FindObjectsByType<AudioManager>(FindObjectsSortMode.None));
		// The second manager's slider no longer saves, while the first's still does.
		second.bgmSlider.value = 0.2f;
		Assert.Equal(1f, PlayerPrefs.GetFloat("BGM_VOLUME", 1f));
		first.bgmSlider.value = 0.3f;
		Assert.Equal(0.3f, PlayerPrefs.GetFloat("BGM_VOLUME", 1f));
	}

	[Fact]
	public void TheDifficultyRisesAsARoundGoesOn()
	{
		StartRound();
		Play("wait 60");
		Assert.InRange(spawner.specialSpawnChance, 0.065f, 0.071f);
	}
}
