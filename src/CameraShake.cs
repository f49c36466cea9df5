/*
 * Shakes this object once for each time startShake is set, as GameManager's Explosion does. A
 * coroutine offsets the position randomly around where it started, with a radius read from
 * animationCurve over duration, and then puts it back.
 */
using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public float duration = 1f;
    public bool startShake;
    public AnimationCurve animationCurve;

    void Update()
    {
        if(startShake)
        {
            // Clearing the flag here means one request starts exactly one shake.
            startShake = false;
            StartCoroutine(Shaking());
        }
    }

    IEnumerator Shaking()
    {
        Vector3 startPosition = transform.position;
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float strength = animationCurve.Evaluate(elapsedTime / duration);
            // The offset radius follows the curve over normalized time 0 to 1.
            transform.position = startPosition + Random.insideUnitSphere * strength;
            yield return null;

        }
        // The last frame leaves an offset, so the start position is restored exactly.
        transform.position = startPosition;
    }
}
