/*
 * Serializable settings for one state: its clip, fade curve, enter duration, exit-duration
 * modifier and extra flags.
 */
using UnityEngine;

[System.Serializable]
public class AnimationState
{
    public AnimationClip clip;
    public AnimationCurve transitionCurve;

    public float enterDuration = 1;
    public float exitDurationModifier = 1;
    public bool playOnce;

    public AnimationClip loopingState;
}
