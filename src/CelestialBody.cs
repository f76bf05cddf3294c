/*
 * Places this body at a fixed distance opposite the main light's forward direction, tilted by the
 * offset Euler angles, and turns it to face the main camera every frame.
 */
using UnityEngine;

public class CelestialBody : MonoBehaviour
{
    public float distance = 1000f;
    public Transform mainLight;
    public Vector3 offset;

    void Awake() 
    {
        UpdatePosition();
    }

    void Update()
    {
        transform.LookAt(Utils.mainCamera.transform, Vector3.up);
    }

    public void UpdatePosition()
    {
        transform.localPosition = mainLight.transform.rotation * Quaternion.Euler(offset) * Vector3.back * distance;
    }
}
