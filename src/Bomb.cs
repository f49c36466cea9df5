/*
 * When a Player-tagged collider touches a bomb, plays its sound and ends the round.
 */
using UnityEngine;

public class Bomb : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            AudioManager.Instance.PlayBombSliced();
			FindFirstObjectByType<GameManager>().Explosion();
		}
    }
}
