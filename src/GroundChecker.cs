/*
 * Tracks ground contact. A collision contact that lies below the transform, with its x,z offset
 * within maxSqrRadius as measured by Utils.SqrMagnitude, resets both counters. LateUpdate ages the
 * time counter each frame, and FixedUpdate ages the frame counter each physics step.
 */
using UnityEngine;

public class GroundChecker : MonoBehaviour
{
    public float timeSinceGrounded = 1000f;

    private int framesSinceGrounded = 0;
    public float maxSqrRadius = 1f;

    private ContactPoint contact;

    /// <summary>
    /// Stays true through the next two FixedUpdate calls after a reset and turns false on the
    /// third.
    /// </summary>
    public bool onGround => framesSinceGrounded <= 2;

    private void LateUpdate()
    {
        timeSinceGrounded += Time.deltaTime;
    }

    private void OnCollisionStay(Collision collision)
    {
        // Checked again in each physics step, as several can run in one frame.
        if (timeSinceGrounded > 0f || framesSinceGrounded > 0)
        {
            for (int i = 0; i < collision.contactCount; i++)
            {
                contact = collision.GetContact(i);
                if (contact.point.y < transform.position.y && Utils.SqrMagnitude(contact.point.x - transform.position.x, contact.point.z - transform.position.z) <= maxSqrRadius)
                {
                    timeSinceGrounded = 0f;
                    framesSinceGrounded = 0;
                    //Get the fuck out the loop
                    return;
                }
            }
        }
    }

    private void FixedUpdate()
    {
        framesSinceGrounded++;
    }
}
