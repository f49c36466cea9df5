/*
 * Builds the starting scene inside one Engine.Load call, so no Awake or OnEnable runs until every
 * object exists and every reference is set, and returns the GameManager it made. It creates the
 * camera, six canvases, the audio manager with its sliders and clips, the blade, the fruit, bomb
 * and power-up prefabs, and three spawners that share those prefabs. Prefab roots are made
 * inactive, so they take no part in frames until they are copied.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// The host's scene: the objects, prefabs and inspector values that src/ expects, with placeholders
/// for art and sound. The view is 40 x 30 units around the origin; fruit is thrown from below it.
/// </summary>
public static class Scene
{
	public static GameManager Build()
	{
		// Set inside the build callback and returned after Load has woken the scene.
		GameManager game = null;
		Engine.Load(() =>
		{
			GameObject camera = new GameObject("Main Camera");
			camera.transform.position = new Vector3(0f, 0f, -10f);
			camera.AddComponent<Camera>();
			CameraShake shake = camera.AddComponent<CameraShake>();
			shake.duration = 0.5f;
			// The curve falls from 1 at time 0 to 0.2 at time 1.
			shake.animationCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.2f));

			GameObject menu = new GameObject("Menu"), options = new GameObject("Options"), cutscene = new GameObject("Cutscene");
			GameObject gui = new GameObject("GUI"), pause = new GameObject("Pause"), gameOver = new GameObject("Game Over");

			AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
			audio.bgmSlider = Node("Music Slider", options).AddComponent<Slider>();
			audio.sfxSlider = Node("Effects Slider", options).AddComponent<Slider>();
			audio.bgmClip = new AudioClip("music");
			audio.bladeSliceClips = new[] { new AudioClip("swish"), new AudioClip("swoosh") };
			audio.fruitSlicedClips = new[] { new AudioClip("splat"), new AudioClip("squelch") };
			audio.comboSoundClips = new AudioClip[8];
			for (int i = 0; i < 8; i++)
				audio.comboSoundClips[i] = new AudioClip("combo" + (i + 1));
			audio.bombSlicedClip = new AudioClip("boom");
			audio.powerupDSClip = new AudioClip("double-score");
			audio.powerupEFClip = new AudioClip("extra-fruit");

			// Its default 1-unit box is what overlaps thrown bodies in the engine's physics step.
			GameObject blade = new GameObject("Blade") { tag = "Player" };
			blade.AddComponent<BoxCollider>();
			blade.AddComponent<Blade>();
			Node("Trail", blade).AddComponent<TrailRenderer>();

			GameObject[] fruits = { Fruit("Apple"), Fruit("Orange"), Fruit("Melon") };
			GameObject bomb = Body("Bomb");
			bomb.AddComponent<Bomb>();
			// Power-ups are built exactly like fruit and differ from plain fruit only by their
			// tags PU_DS and PU_EF.
			GameObject doubleScore = Fruit("Double Score", "PU_DS"), extraFruit = Fruit("Extra Fruit", "PU_EF");

			GameObject Spawner(string name, float x, float angle, float width)
			{
				GameObject g = new GameObject(name);
				// y -16 puts every spawner one unit below the view, whose bottom edge is at -15.
				g.transform.position = new Vector3(x, -16f, 0f);
				g.transform.rotation = Quaternion.Euler(0f, 0f, angle);
				// The width sets the span of the spawner's bounds: 30 units for the base spawner
				// and 2 for each side one. The height is 1 unit, so the box runs from y -16.5 to
				// -15.5.
				g.AddComponent<BoxCollider>().size = new Vector3(width, 1f, 0f);
				Spawner spawner = g.AddComponent<Spawner>();
				spawner.fruitsPrefab = fruits;
				spawner.bombPrefab = bomb;
				spawner.DSPrefab = doubleScore;
				spawner.EFPrefab = extraFruit;
				// Only the centred spawner keeps specials; the side ones at x = ±20 have them
				// turned off.
				spawner.disableSpecials = x != 0f;
				return g;
			}

			game = new GameObject("GameManager").AddComponent<GameManager>();
			game.baseSpawner = Spawner("Spawner", 0f, 0f, 30f);
			// The side spawners sit on the view's left and right edges, and their up directions
			// lean inward. At -30 degrees, Transform.up is about (0.5, 0.87).
			game.extraSpawners = new[] { Spawner("Left Spawner", -20f, -30f, 2f), Spawner("Right Spawner", 20f, 30f, 2f) };
			foreach (GameObject extra in game.extraSpawners)
				extra.SetActive(false);
			game.scoreText = Node("Score", gui).AddComponent<TextMeshProUGUI>();
			game.comboText = Node("Combo", gui).AddComponent<TextMeshProUGUI>();
			game.comboLabelText = Node("Combo Label", gui).AddComponent<TextMeshProUGUI>();
			// Only this label gets text here; the score and combo texts start empty.
			game.comboLabelText.text = "COMBO";
			game.currentScoreText = Node("Last Score", gameOver).AddComponent<TextMeshProUGUI>();
			game.highScoreText = Node("Best Score", gameOver).AddComponent<TextMeshProUGUI>();
			game.fadeImage = new GameObject("Fade").AddComponent<Image>();
			game.fadeImage.color = Color.clear;
			game.cutsceneCanvas = cutscene;
			game.cutsceneDirector = cutscene.AddComponent<PlayableDirector>();
			game.menuCanvas = menu;
			game.optionsCanvas = options;
			game.guiCanvas = gui;
			game.pauseCanvas = pause;
			game.gameOverCanvas = gameOver;
		});
		return game;
	}

	static GameObject Node(string name, GameObject parent)
	{
		GameObject g = new GameObject(name);
		// Setting the parent keeps the world position, so each node starts at the origin. From
		// then on it moves with its parent and is active only while the parent is.
		g.transform.parent = parent.transform;
		return g;
	}

	/// <summary>A prefab root, kept out of the live scene.</summary>
	static GameObject Body(string name, string tag = "Untagged")
	{
		GameObject g = new GameObject(name) { tag = tag };
		// Made inactive during Load, so the wake-up pass after build skips the root and its
		// children. Only copies of it get Awake, fall and collide.
		g.SetActive(false);
		g.AddComponent<Rigidbody>();
		// A 2-unit cube around the centre, larger than the blade's default 1-unit box.
		g.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
		return g;
	}

	static GameObject Fruit(string name, string tag = "Untagged")
	{
		GameObject g = Body(name, tag);
		Fruit fruit = g.AddComponent<Fruit>();
		fruit.whole = Node("Whole", g);
		fruit.sliced = Node("Sliced", g);
		// Hiding this node keeps the two halves' Rigidbodies out of the physics step until it is
		// shown.
		fruit.sliced.SetActive(false);
		Node("Left Half", fruit.sliced).AddComponent<Rigidbody>();
		Node("Right Half", fruit.sliced).AddComponent<Rigidbody>();
		Node("Juice", g).AddComponent<ParticleSystem>();
		return g;
	}
}
