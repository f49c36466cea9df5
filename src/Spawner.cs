using System.Collections;
using UnityEngine;

/// <summary>
/// Fruit spawner to dynamically adjust based on difficulty
/// </summary>
public class Spawner : MonoBehaviour
{
	// Spawner BoxCollider
	private BoxCollider boxCol;

	// Fruit and Bomb Prefabs
	public GameObject[] fruitsPrefab;
	public GameObject bombPrefab;
	public GameObject DSPrefab;
	public GameObject EFPrefab;

	// Elapsed Time
	private float elapsedTime;

	// Spawner Settings
	[Header("Spawn Settings")]
	public float specialSpawnChance = 0.05f;
	public float minSpawnDelay = 0.25f;
	public float maxSpawnDelay = 1f;
	public float spawnerDelay = 3f;
	public float minSpawnAngle = -15f;
	public float maxSpawnAngle = 15f;
	public float minForce = 18f;
	public float maxForce = 22f;
	public float maxLifetime = 5f;

	// Spawner Behavior
	[Header("Progression Settings")]
	public bool enableProgression = true;
	public float progressionRate = 30f;
	[Header("Spawner Behavior")]
	public bool disableSpecials;

	private const float minSpawnDelayLimit = 0.1f;
	private const float maxSpawnDelayLimit = 0.3f;
	private const float maxSpecialChance = 0.1f;

	private void Awake()
	{
		boxCol = GetComponent<BoxCollider>();
	}

	/// <summary>
	/// Each enable starts a fresh loop after spawnerDelay, and OnDisable stops it. elapsedTime is
	/// never reset, so progression carries over.
	/// </summary>
	private void OnEnable()
	{
		StartCoroutine(Spawn());
	}


	private void OnDisable()
	{
		StopAllCoroutines();

	}

	private void Update()
	{
		elapsedTime += Time.deltaTime;
	}

	private IEnumerator Spawn()
	{
		// Scaled time is used, so spawning stays frozen while timeScale is 0.
		yield return new WaitForSeconds(spawnerDelay);

		while (enabled)
		{
			// Update counts elapsedTime in scaled time. With progressionRate 30, p = elapsedTime / 30.
			float p = enableProgression && progressionRate > 0 ? elapsedTime / progressionRate : 0f;

			// Dynamically adjust specialSpawnChance
			if (!disableSpecials)
			{
				// The chance is 0.05 + 0.01p, capped at 0.1 once p reaches 5.
				specialSpawnChance = Mathf.Min(0.05f + (p * 0.01f), maxSpecialChance);

			}
			else
			{
				specialSpawnChance = 0f;
			}

			// Dynamically reduce delay (faster spawns), clamp to min
			float spawnDelay = Mathf.Max(minSpawnDelay - (p * 0.01f), minSpawnDelayLimit);
			float spawnDelayMax = Mathf.Max(maxSpawnDelay - (p * 0.015f), maxSpawnDelayLimit);

			// Pick a random fruit
			GameObject spawneeObject = fruitsPrefab[Random.Range(0, fruitsPrefab.Length)];

			// A special roll splits evenly between bomb, DS and EF. At a 5% chance, each is about
			// 1.67%.
			if (Random.value < specialSpawnChance)
			{
				// Spawn a bomb or special fruit based on a 1/3 chance
				spawneeObject = Random.Range(0, 3) switch
				{
					0 => bombPrefab,
					1 => DSPrefab,
					_ => EFPrefab
				};
			}

			// Randomize the spawn position
			Vector3 spawnPosition = new Vector3
			{
				x = Random.Range(boxCol.bounds.min.x, boxCol.bounds.max.x),
				y = Random.Range(boxCol.bounds.min.y, boxCol.bounds.max.y),
				z = Random.Range(boxCol.bounds.min.z, boxCol.bounds.max.z)
			};

			Quaternion spawnRotation = Quaternion.Euler(0f, 0f, Random.Range(minSpawnAngle, maxSpawnAngle));

			GameObject newSpawnee = Instantiate(spawneeObject, spawnPosition, spawnRotation);

			// Every spawn is destroyed after maxLifetime, whether sliced or not.
			Destroy(newSpawnee, maxLifetime);

			// Randomize force
			float force = Random.Range(minForce, maxForce);

			// Add velocity to the fruit
			newSpawnee.GetComponent<Rigidbody>().AddForce(transform.up * force, ForceMode.Impulse);

			// Randomize delay
			yield return new WaitForSeconds(Random.Range(spawnDelay, spawnDelayMax));

		}

	}
}
