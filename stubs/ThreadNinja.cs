// Stand-in for Thread Ninja (CielaSpike): everything runs on the main loop, and the thread jumps continue at once.
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
    public static class Ninja
    {
        // Yielded from a routine, these finish at once, so the scheduler continues in the same step.
        public static readonly object JumpBack = new Jump();
        public static readonly object JumpToUnity = new Jump();

        sealed class Jump : IEnumerator
        {
            public object Current => null;
            public bool MoveNext() => false;
            public void Reset() { }
        }
    }

    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine) => behaviour.StartCoroutine(routine);
    }
}
