// Stand-in for Animancer: keeps which clip plays, with its fade settings and curve; nothing is animated.
using System.Collections.Generic;
using UnityEngine;

namespace Animancer
{
    public enum FadeMode { FixedSpeed }

    public class AnimancerState
    {
        public AnimationClip Clip { get; internal set; }
        public bool IsPlaying { get; internal set; }
        public float FadeDuration { get; internal set; }
        public FadeMode FadeMode { get; internal set; }
        public AnimationCurve FadeCurve { get; internal set; }
    }

    public class AnimancerComponent : MonoBehaviour
    {
        readonly Dictionary<AnimationClip, AnimancerState> states = new Dictionary<AnimationClip, AnimancerState>();

        public Animator Animator => GetComponent<Animator>();
        // Host side: the state of the clip played last, or null once it is stopped.
        public AnimancerState CurrentState { get; private set; }

        public AnimancerState Play(AnimationClip clip, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed)
        {
            if (!states.TryGetValue(clip, out AnimancerState state)) states[clip] = state = new AnimancerState { Clip = clip };
            if (CurrentState != null && CurrentState != state) CurrentState.IsPlaying = false;
            state.IsPlaying = true;
            state.FadeDuration = fadeDuration;
            state.FadeMode = mode;
            state.FadeCurve = null;
            return CurrentState = state;
        }

        public AnimancerState Stop(AnimationClip clip)
        {
            if (clip == null || !states.TryGetValue(clip, out AnimancerState state)) return null;
            state.IsPlaying = false;
            if (CurrentState == state) CurrentState = null;
            return state;
        }
    }

    public static class CustomFade
    {
        // Keeps the curve that shapes the state's fade.
        public static void Apply(AnimancerState state, AnimationCurve curve) => state.FadeCurve = curve;
    }
}
