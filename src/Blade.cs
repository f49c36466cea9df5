/*
 * Moves a blade to follow the mouse while the left button is held, so that its collider can cut
 * what it passes through. Update sends press, release and hold to StartSlicing, StopSlicing and
 * ContinueSlicing, and each frame's movement is kept in direction, which Fruit reads to push the
 * slices.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Blade : MonoBehaviour
{
    public float minBladeVel = 0.001f;
    public float sliceForce = 5f;

    public bool slicing;

    // Blade Components
    private Collider bladeCol;
    private Camera cam;
    private TrailRenderer trailRenderer;
    public Vector3 direction { get; private set; }

    #region  Methods for Blade

    private void Awake()
    {
        bladeCol = GetComponent<Collider>();
        cam = Camera.main;
        trailRenderer = GetComponentInChildren<TrailRenderer>();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0)) // Mouse button pressed
        {
			AudioManager.Instance.PlayBladeSlice(); 
            StartSlicing();
            Debug.Log("m1 on");

        }
        else if (Input.GetMouseButtonUp(0))
        {
            StopSlicing();
            Debug.Log("m1 off");

        }
        else if (slicing)
        {
            ContinueSlicing();
        }
    }

    private void StartSlicing()
    {
        Vector3 mousePos = Mouse.current.position.ReadValue();
        // The depth passed in is the camera distance of the world origin, so the cursor maps onto
        // the plane through z = 0.
        Vector3 newPosition = cam.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, cam.WorldToScreenPoint(Vector3.zero).z));
        newPosition.z = 0;

		Debug.Log(newPosition + " >> " + transform.position);

        // Jumping straight to the cursor and then clearing the trail keeps it from drawing a
        // streak from the last release point.
        transform.position = newPosition;
        
        slicing = true;
        float velocity = direction.magnitude / Time.deltaTime;
        bladeCol.enabled = velocity > minBladeVel;
        trailRenderer.enabled = true;
        trailRenderer.Clear();
    }

    private void StopSlicing()
    {
        slicing = false;
        bladeCol.enabled = false;
        trailRenderer.enabled = false;

    }

    private void ContinueSlicing()
    {
        Vector3 mousePos = Mouse.current.position.ReadValue();
        Vector3 newPosition = cam.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, cam.WorldToScreenPoint(Vector3.zero).z));
        newPosition.z = 0;

        // With 0.05 units moved in a 0.02 s frame the speed is 2.5 units/s, above minBladeVel, so
        // the collider stays on; holding still turns it off.
        direction = newPosition - transform.position;
        float velocity = direction.magnitude / Time.deltaTime;
        bladeCol.enabled = velocity > minBladeVel;

        transform.position = newPosition;
    }


    /// <summary>
    /// Both enable and disable reset the blade to not slicing, so the collider and trail never stay
    /// on across a toggle.
    /// </summary>
    private void OnDisable()
    {
        StopSlicing();
    }
    private void OnEnable()
    {
        StopSlicing();
    }
	#endregion
}
