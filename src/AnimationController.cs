/*
 * Plays clips through Animancer with a fixed-speed fade, then hands the fade to CustomFade.Apply
 * with a curve. Each fade length is multiplied by exitMod, and each play then sets exitMod from
 * the new state, so a transition's length depends on what played before it. Awake clears the
 * Animator's controller so that only Animancer drives it, and OnDisable stops every listed clip.
 */
using UnityEngine;
using Animancer;

public class AnimationController : MonoBehaviour
{
    void Awake()
    {
        animancer.Animator.runtimeAnimatorController = null;

        if(playOnAwake)
            PlayCurrentAnimation();
    }

    private void OnDisable()
    {
        for(int i = 0; i < states.Length; i++)
            animancer.Stop(states[i].clip);
    }

    public void PlayCurrentAnimation() {PlayAnimation(animationID);}
    public void PlayAnimation(int animation, bool instant = false) {PlayAnimation(states[animation], instant);}
    public void PlayAnimation(AnimationState animation, bool instant = false)
    {
        // Example: a state with enterDuration 0.5, played after one whose exitDurationModifier was
        // 2, fades over 1 second. Passing instant gives a fade time of 0.
        CustomFade.Apply(animancer.Play(animation.clip, instant ? 0 : (animation.enterDuration * exitMod), FadeMode.FixedSpeed), animation.transitionCurve);
        exitMod = animation.exitDurationModifier;
        playing = true;
    }
    public void PlayAnimation(AnimationClip clip, bool instant = false)
    {
        CustomFade.Apply(animancer.Play(clip, instant ? 0 : (fallbackTransitionTime * exitMod), FadeMode.FixedSpeed), fallbackCurve);
        exitMod = 1;
        playing = true;
    }

    public bool playOnAwake;
    public AnimationState[] states;
    public AnimancerComponent animancer;
    public AnimationCurve fallbackCurve;
    public float fallbackTransitionTime = 0.25f;
    private float exitMod = 1;

    public int animationID;

    private bool playing;
}
