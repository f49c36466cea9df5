/*
 * Runs the round and its score. Start freezes time on the menu, StartCutscene plays a timeline
 * whose end lets the next click call NewGame, and NewGame unfreezes time and enables Blade and
 * Spawner. Fruit calls the score and power-up methods, and Bomb calls Explosion, which saves the
 * high score and fades to a frozen game-over screen. Score, combo state and currScoreCount are
 * shared by these paths, and the power-up coroutines change currScoreCount or which spawners are
 * active for powerUpTimer seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Playables;
using UnityEngine.InputSystem;

public class GameManager : MonoBehaviour
{
	public TextMeshProUGUI scoreText;
	public TextMeshProUGUI currentScoreText;
	public TextMeshProUGUI highScoreText;

	public GameObject[] extraSpawners;
	public GameObject baseSpawner;
	public Image fadeImage;

	public bool powerUp;
	public float powerUpTimer = 10f;

	[Header("Cutscene")]
	public GameObject cutsceneCanvas;
	public PlayableDirector cutsceneDirector;
	/// <summary>
	/// Set only by the director's stopped event, so Update starts the game on the first click after
	/// the timeline ends.
	/// </summary>
	private bool cutsceneFinished;
	
	// Canvases
	public GameObject pauseCanvas;
	public GameObject menuCanvas;
	public GameObject optionsCanvas;
	public GameObject guiCanvas;
	public GameObject gameOverCanvas;

	// Script Components
	private Blade blade;
	private Spawner spawner;
	private CameraShake cameraShake;

	// Score
	private int currScoreCount = 1;

	// States
	private int score = 0;
	private bool isPaused = false;
	private bool isPlaying = false;

	// Combo
	private int comboCount = 0;
	/// <summary>
	/// Counts scaled seconds since the last combo cut; reaching comboResetTime ends the combo.
	/// </summary>
	private float comboTimer = 0f;
	private const float comboResetTime = 1f;
	private const int maxCombo = 8;

	public TextMeshProUGUI comboText;
	public TextMeshProUGUI comboLabelText;

	private Coroutine comboFadeCoroutine;
	private bool comboUIVisible = false;

	#region Methods
	void Start()
	{
		blade = FindFirstObjectByType<Blade>();
		spawner = FindFirstObjectByType<Spawner>();
		cameraShake = FindFirstObjectByType<CameraShake>();

		// Time stays at zero under the menu until NewGame sets timeScale back to 1.
		Time.timeScale = 0f;
		blade.enabled = false;

		menuCanvas.SetActive(true);
		guiCanvas.SetActive(false);
		gameOverCanvas.SetActive(false);
		optionsCanvas.SetActive(false);
		cutsceneCanvas.SetActive(false);

		pauseCanvas.SetActive(false);

		// Ensure combo text starts hidden
		comboText.gameObject.SetActive(false);
		comboLabelText.gameObject.SetActive(false);
		// Alpha starts at 0 so the first fade-in rises from invisible.
		SetTextAlpha(comboText, 0f);
		SetTextAlpha(comboLabelText, 0f);
	}

	public void StartCutscene()
	{
		menuCanvas.SetActive(false);
		cutsceneCanvas.SetActive(true);
		cutsceneFinished = false;
		cutsceneDirector.Play();
		// The handler only raises a flag, and the click that follows is handled in Update.
		cutsceneDirector.stopped += OnCutsceneFinished;
	}

	void OnCutsceneFinished(PlayableDirector director)
	{
		cutsceneFinished = true;
	}

	void Update()
	{
		if (cutsceneFinished && Input.GetMouseButtonDown(0))
		{
			cutsceneFinished = false;
			cutsceneCanvas.SetActive(false);
			NewGame();
		}

		// Time.deltaTime is scaled, so while paused at timeScale 0 the combo timer does not
		// advance.
		if (isPlaying && comboCount > 0)
		{
			comboTimer += Time.deltaTime;
			if (comboTimer >= comboResetTime)
			{
				comboCount = 0;
				comboTimer = 0f;
				if (comboFadeCoroutine != null) StopCoroutine(comboFadeCoroutine);
				// Any running fade is stopped first so that two fades don't fight over the alpha.
				comboFadeCoroutine = StartCoroutine(FadeComboUI(false));
				comboUIVisible = false;
			}
		}

		if (Input.GetKeyDown(KeyCode.Escape) && isPlaying)
		{
			if (isPaused)
				Resume();
			else
				Pause();
		}
	}

	public void IncreaseScoreWithCombo()
	{
		// The combo count is capped at maxCombo, so the ninth quick cut still shows 8x.
		comboCount = Mathf.Min(comboCount + 1, maxCombo);
		comboTimer = 0f;

		// Update combo UI
		comboText.text = comboCount + "x";

		// Fade in UI if it's not showing
		if (!comboUIVisible)
		{
			if (comboFadeCoroutine != null) StopCoroutine(comboFadeCoroutine);
			comboFadeCoroutine = StartCoroutine(FadeComboUI(true));
			comboUIVisible = true;
		}


		// Shake both combo count and label
		StartCoroutine(ShakeComboUI());
		
		// Instantly increase score
		int addScore = currScoreCount + Mathf.Max(0, (comboCount - 1) / 2);
		// For comboCount 5 with currScoreCount 1, (5 - 1) / 2 = 2, so 3 points are added; at 8x
		// with double score it is 2 + 3 = 5.
		score += addScore;
		scoreText.text = score.ToString();

		// Play combo sound
		int comboIndex = Mathf.Min(comboCount, maxCombo); // 1 to maxCombo
		// Gets 1 to 8, which AudioManager lowers by one and clamps to its clip array.
		AudioManager.Instance.PlayComboSound(comboIndex);

	}

	private void SetTextAlpha(TextMeshProUGUI text, float alpha)
	{
		Color c = text.color;
		c.a = alpha;
		text.color = c;
	}

	/// <summary>
	/// Scale starts at overshoot and eases back as t²: at t = 0.5 it is 1.25 − 0.25 × 0.25 =
	/// 1.1875, and it ends at exactly 1.
	/// </summary>
	private IEnumerator ShakeComboUI(float duration = 0.15f, float overshoot = 1.25f)
	{
		RectTransform rtCombo = comboText.rectTransform;
		RectTransform rtLabel = comboLabelText.rectTransform;
		float elapsed = 0f;

		// Start at 1.0 (previous scale)
		rtCombo.localScale = Vector3.one;
		rtLabel.localScale = Vector3.one;

		while (elapsed < duration)
		{
			float t = elapsed / duration;
			// Animate to overshoot immediately, then back to 1.0
			float scale = Mathf.LerpUnclamped(overshoot, 1f, t * t);
			rtCombo.localScale = Vector3.one * scale;
			rtLabel.localScale = Vector3.one * scale;

			elapsed += Time.deltaTime;
			yield return null;
		}
		rtCombo.localScale = Vector3.one;
		rtLabel.localScale = Vector3.one;
	}

	public void Resume()
	{
		pauseCanvas.SetActive(false);
		Time.timeScale = 1f;
		isPaused = false;
	}

	public void Pause()
	{
		pauseCanvas.SetActive(true);
		Time.timeScale = 0f;
		isPaused = true;
	}

	public void NewGame()
	{
		isPlaying = true;

		AudioManager.Instance.PlayBgm();

		menuCanvas.SetActive(false);
		guiCanvas.SetActive(true);

		Time.timeScale = 1f;
		blade.enabled = true;
		spawner.enabled = true;

		powerUp = false;
		score = 0;
		scoreText.text = score.ToString();

		// A combo left from the last round ends here, with its count and display.
		comboCount = 0;
		comboUIVisible = false;
		comboText.gameObject.SetActive(false);
		comboLabelText.gameObject.SetActive(false);

		// Removes fruit and bombs left over from the last round or the menu.
		ClearScene();
	}

	private void ClearScene()
	{
		Fruit[] fruits = FindObjectsByType<Fruit>(FindObjectsSortMode.None);
		foreach (Fruit fruit in fruits)
		{
			Destroy(fruit.gameObject);
		}

		Bomb[] bombs = FindObjectsByType<Bomb>(FindObjectsSortMode.None);
		foreach (Bomb bomb in bombs)
		{
			Destroy(bomb.gameObject);
		}
	}

	public void IncreaseScore()
	{
		score += currScoreCount;
		scoreText.text = score.ToString();
	}

	public void Explosion()
	{
		blade.enabled = false;
		spawner.enabled = false;

		// CameraShake picks up the flag on its own next Update.
		cameraShake.startShake = true;

		EndGame();

		StartCoroutine(ExplosionGameOverSeq());
	}

	private void EndGame()
	{
		isPlaying = false;
		AudioManager.Instance.StopBgm();
		currentScoreText.text = score.ToString();

		powerUp = false;
		currScoreCount = 1;

		// Save highscore
		int high = PlayerPrefs.GetInt("HighScore", 0);
		// Only a strictly higher score is written, so a tie keeps the stored value.
		if (score > high)
		{
			PlayerPrefs.SetInt("HighScore", score);
			PlayerPrefs.Save();
		}

		highScoreText.text = PlayerPrefs.GetInt("HighScore", 0).ToString();
	}

	IEnumerator ExplosionGameOverSeq()
	{
		// timeScale is still 1 here, so this is one second of normal play after the blast.
		yield return new WaitForSeconds(1f);

		float elapsed = 0f;
		float duration = 0.5f;

		while (elapsed < duration)
		{
			float t = Mathf.Clamp01(elapsed / duration);

			fadeImage.color = Color.Lerp(Color.clear, Color.white, t);

			// Time slows along with the fade-out: at t = 0.5 the game runs at half speed, which is
			// why elapsed uses unscaled time.
			Time.timeScale = 1f - t;

			elapsed += Time.unscaledDeltaTime;
			yield return null;
		}

		// Real time is needed because timeScale is now close to zero.
		yield return new WaitForSecondsRealtime(1f);

		elapsed = 0f;
		while (elapsed < duration)
		{
			float t = Mathf.Clamp01(elapsed / duration);

			fadeImage.color = Color.Lerp(Color.white, Color.clear, t);

			elapsed += Time.unscaledDeltaTime;
			yield return null;
		}

		// The first loop stops just short of t = 1 and leaves timeScale slightly above zero; this
		// freezes the scene under the game-over canvas.
		Time.timeScale = 0f;

		gameOverCanvas.SetActive(true);
	}

	public void PU_DsSliced()
	{
		StartCoroutine(EnableDoubleScoreTemporarily());
	}
	/// <summary>
	/// The timer uses scaled time, so pausing holds the power-up's remaining time.
	/// </summary>
	IEnumerator EnableDoubleScoreTemporarily()
	{
		powerUp = true;
		currScoreCount = 2;

		float timer = powerUpTimer;
		while (timer > 0f)
		{
			timer -= Time.deltaTime;
			yield return null;
		}

		currScoreCount = 1;
		powerUp = false;
	}

	public void PU_EfSliced()
	{
		StartCoroutine(EnableExtraSpawnersTemporarily());
	}

	IEnumerator EnableExtraSpawnersTemporarily()
	{
		powerUp = true;
		// Deactivating a Spawner's object stops its spawn coroutine through OnDisable, and
		// reactivating it restarts spawning through OnEnable after spawnerDelay.
		baseSpawner.SetActive(false);

		foreach (GameObject spawner in extraSpawners)
		{
			spawner.SetActive(true);
		}

		float timer = powerUpTimer;
		while (timer > 0f)
		{
			timer -= Time.deltaTime;
			yield return null;
		}
		
		baseSpawner.SetActive(true);
		foreach (GameObject spawner in extraSpawners)
		{
			spawner.SetActive(false);
		}

		powerUp = false;
	}

	public void QuitButton()
	{
		Application.Quit();
	}


	/// <summary>
	/// Stops play and resets score, power-up and pause state before showing the menu.
	/// </summary>
	public void MainMenuButton()
	{
		blade.enabled = false;
		spawner.enabled = false;

		foreach(GameObject spawner in extraSpawners)
		{
			spawner.SetActive(false);
		}

		AudioManager.Instance.StopBgm();

		isPlaying = false;
		isPaused = false;
		powerUp = false;
		currScoreCount = 1;
		score = 0;
		scoreText.text = "0";

		menuCanvas.SetActive(true);
		gameOverCanvas.SetActive(false);
		guiCanvas.SetActive(false);
		pauseCanvas.SetActive(false);

		// Unlike Start, the menu reached from here runs at normal time.
		Time.timeScale = 1f;

		ClearScene();
	}

	public void RestartButton()
	{
		gameOverCanvas.SetActive(false);
		NewGame();
	}

	public void OptionsButton()
	{
		menuCanvas.SetActive(false);
		optionsCanvas.SetActive(true);
	}

	public void BackButton()
	{
		menuCanvas.SetActive(true);
		optionsCanvas.SetActive(false);
	}

	#region Combo UI Fade
	/// <summary>
	/// Alpha moves linearly on scaled time. A fade-in activates both texts before raising the
	/// alpha, and a fade-out deactivates them once they are fully transparent.
	/// </summary>
	private IEnumerator FadeComboUI(bool fadeIn, float duration = 0.5f)
	{
		TextMeshProUGUI[] texts = new TextMeshProUGUI[] { comboText, comboLabelText };
		float startAlpha = fadeIn ? 0f : 1f;
		float endAlpha = fadeIn ? 1f : 0f;
		float elapsed = 0f;

		if (fadeIn)
		{
			foreach (var t in texts)
				t.gameObject.SetActive(true);
		}

		while (elapsed < duration)
		{
			float alpha = Mathf.Lerp(startAlpha, endAlpha, elapsed / duration);
			foreach (var t in texts)
			{
				Color c = t.color;
				c.a = alpha;
				t.color = c;
			}
			elapsed += Time.deltaTime;
			yield return null;
		}

		// Set final alpha and hide if faded out
		foreach (var t in texts)
		{
			Color c = t.color;
			c.a = endAlpha;
			t.color = c;
			if (!fadeIn)
				t.gameObject.SetActive(false);
		}
	}
	#endregion

	#endregion
}
