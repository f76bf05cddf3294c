/*
 * Applies the configured speed to an Animator once, on Awake.
 */
using UnityEngine;

public class AnimatorControl : MonoBehaviour
{
    void Awake()
    {
        animator.speed = speed;
    }

    public float speed = 1;
    public Animator animator;
}
