/*
 * Handles a fruit or power-up being cut by the Player-tagged blade. It reads Blade's direction,
 * position and sliceForce, swaps the whole model for the sliced one and pushes the pieces. Then
 * its own tag decides whether GameManager gets a power-up call or a combo score, along with the
 * matching AudioManager sound.
 */
using UnityEngine;

public class Fruit : MonoBehaviour
{
	public GameObject whole;
	public GameObject sliced;

	private Rigidbody fruitRigidbody;
	private Collider fruitCollider;
	private ParticleSystem fruitParticleSystem;

	private GameManager gameManager;

	private void Awake()
	{
		fruitRigidbody = GetComponent<Rigidbody>();
		fruitCollider = GetComponent<Collider>();
		fruitParticleSystem = GetComponentInChildren<ParticleSystem>();

		gameManager = FindFirstObjectByType<GameManager>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			Blade blade = FindFirstObjectByType<Blade>();
			// Slice runs before the tag branch, so every cut object, including power-ups, first
			// adds currScoreCount through IncreaseScore.
			Slice(blade.direction, blade.transform.position, blade.sliceForce);

			if (gameObject.CompareTag("PU_DS"))
			{
				gameManager.PU_DsSliced();
				AudioManager.Instance.PlayPowerupSliced("DS");
			}
			else if (gameObject.CompareTag("PU_EF"))
			{
				gameManager.PU_EfSliced();
				AudioManager.Instance.PlayPowerupSliced("EF");
			}
			else
			{
				AudioManager.Instance.PlayFruitSliced();
				// For a plain fruit at combo 1 with no power-up, this adds 1 more after Slice's 1,
				// so the cut gives 2 points.
				gameManager.IncreaseScoreWithCombo();
			}
		}
	}

	private void Slice(Vector3 direction, Vector3 position, float force)
	{
		gameManager.IncreaseScore();
		whole.SetActive(false);
		sliced.SetActive(true);

		// Without a child particle system, the first ParticleSystem found in the scene is played
		// instead.
		if(fruitParticleSystem == null)
		{
			fruitParticleSystem = FindFirstObjectByType<ParticleSystem>();
			fruitParticleSystem.Play();
		}
		else
		{
			fruitParticleSystem.Play();
		}

		// Turning the collider off stops a second trigger from slicing and scoring the same fruit
		// again.
		fruitCollider.enabled = false;

		// Atan2(y, x) measures from +X toward +Y, so a rightward swipe (1, 0) gives 0°.
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		// An upward swipe (0, 1) gives 90°, so the slice line lines up with the swipe.
		sliced.transform.rotation = Quaternion.Euler(0f, 0f, angle);

		Rigidbody[] slices = sliced.GetComponentsInChildren<Rigidbody>();

		foreach (Rigidbody slice in slices)
		{
			// Pieces keep the fruit's flight velocity, and then the impulse at the blade's
			// position pushes them along the swipe and can add spin.
			slice.linearVelocity = fruitRigidbody.linearVelocity;
			slice.AddForceAtPosition(direction * force, position, ForceMode.Impulse);
		}
	}
}
