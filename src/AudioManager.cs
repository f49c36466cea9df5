using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent singleton that owns one music source and one effects source. Saved volumes are read
/// from the keys "BGM_VOLUME" and "SFX_VOLUME" and default to 1.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [Range(0f, 1f)]
    public float bgmVolume = 1f;
    [Range(0f, 1f)]
    public float sfxVolume = 1f;

	public Slider sfxSlider;
	public Slider bgmSlider;

	[Header("Music")]
	public AudioClip bgmClip; // Assign menu music in inspector

	[Header("SFX")]
	public AudioClip[] bladeSliceClips;
	public AudioClip[] fruitSlicedClips;
	public AudioClip[] comboSoundClips;
	public AudioClip bombSlicedClip;
	public AudioClip powerupDSClip;
	public AudioClip powerupEFClip;

	private AudioSource musicSource;
	private AudioSource sfxSource;
	private Coroutine sfxLoopCoroutine;

	void Awake()
	{
		// Singleton
		if (Instance == null)
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			// A second copy destroys itself and returns before touching PlayerPrefs, sources or
			// sliders, so only the first instance's sliders are ever linked.
			Destroy(gameObject);
			return;
		}

		bgmVolume = PlayerPrefs.GetFloat("BGM_VOLUME", 1f);
		sfxVolume = PlayerPrefs.GetFloat("SFX_VOLUME", 1f);

		// Set up AudioSources
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.loop = true;
		musicSource.playOnAwake = false;
		musicSource.clip = bgmClip;
		musicSource.volume = bgmVolume;

		sfxSource = gameObject.AddComponent<AudioSource>();
		sfxSource.playOnAwake = false;
		// Each one-shot passes sfxVolume as its scale, so the source itself stays at full volume.
		sfxSource.volume = 1f;

		// Link sliders if assigned
		if (bgmSlider != null)
		{
			// The saved value is applied before the listener is added, so restoring it does not
			// trigger a save.
			bgmSlider.value = bgmVolume;
			bgmSlider.onValueChanged.AddListener((b) => {
				SetBgmVolume();
			});
		}
		else
		{
			Debug.LogWarning("BGM Slider is not assigned!");
		}

		if (sfxSlider != null)
		{
			sfxSlider.value = sfxVolume;
			sfxSlider.onValueChanged.AddListener((b) => {
				SetSfxVolume();
			});
		}
		else
		{
			Debug.LogWarning("SFX Slider is not assigned!");
		}
	}

	// --- Music control ---
	public void PlayBgm()
	{
		musicSource.volume = bgmVolume; // Ensure volume is set
		musicSource.Play();
	}

	public void SetBgmVolume()
	{
		bgmVolume = bgmSlider.value;
		musicSource.volume = bgmVolume;
		// Save BGM volume
		PlayerPrefs.SetFloat("BGM_VOLUME", bgmVolume);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Plays the music at the slider position while dragging, so the player can hear the level
	/// before letting go.
	/// </summary>
	public void OnBgmDragStart()
	{
		musicSource.volume = bgmSlider.value;
		musicSource.Play();
	}
	public void OnBgmDragEnd()
	{
		musicSource.Stop();
	}

	public void StopBgm()
	{
		musicSource.Stop();
	}

	// --- SFX control ---
	public void SetSfxVolume()
	{
		// Only the stored value changes here. Each one-shot passes sfxVolume as its scale.
		sfxVolume = sfxSlider.value;
		// Save SFX volume
		PlayerPrefs.SetFloat("SFX_VOLUME", sfxVolume);
		PlayerPrefs.Save();
	}
	public void OnSfxDragEnd()
	{
		PlayBladeSlice(); // Play a sample SFX
	}
	public void PlayBladeSlice()
	{
		if (bladeSliceClips.Length == 0) 
			return;
		
		// The int overload of Random.Range excludes the upper bound, so every index is valid.
		var clip = bladeSliceClips[Random.Range(0, bladeSliceClips.Length)];
		sfxSource.PlayOneShot(clip, sfxVolume); // Use OneShot for non-looping SFX
	}

	public void PlayFruitSliced()
	{
		if (fruitSlicedClips.Length == 0) 
			return;
		
		var clip = fruitSlicedClips[Random.Range(0, fruitSlicedClips.Length)];
		sfxSource.PlayOneShot(clip, sfxVolume);
	}

	public void PlayBombSliced()
	{
		if (bombSlicedClip != null)
			sfxSource.PlayOneShot(bombSlicedClip, sfxVolume);
	}

	public void PlayPowerupSliced(string type) // "DS" or "EF"
	{
		if (type == "DS" && powerupDSClip != null)
			sfxSource.PlayOneShot(powerupDSClip, sfxVolume);
		else if (type == "EF" && powerupEFClip != null)
			sfxSource.PlayOneShot(powerupEFClip, sfxVolume);
	}

	public void PlayComboSound(int comboIndex)
	{
		if (comboSoundClips.Length == 0) 
			return;

		// Clamp to last index if comboCount exceeds array size
		int clampedIndex = Mathf.Clamp(comboIndex - 1, 0, comboSoundClips.Length - 1);
		var clip = comboSoundClips[clampedIndex];
		if (clip != null)
			sfxSource.PlayOneShot(clip, sfxVolume / 0.9f);
	}

}
