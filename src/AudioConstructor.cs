using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Audio Constructor", menuName = "Audio Constructor")]
public class AudioConstructor : ScriptableObject
{
    public AudioSet[] audioSets;
    /// <summary>
    /// How many sets a block gets; by default one.
    /// </summary>
    public ConditionalAnimationCurve setCountFrequency = Utils.GetDefaultConditionalCurve(CurveType.flatOne, 1f, 1f);

    /// <summary>
    /// Draws the sets without replacement, so a block never holds one set twice and never more
    /// sets than there are.
    /// </summary>
    public AudioBlock GetAudioBlock()
    {
        int setCount = System.Math.Min(Mathf.RoundToInt(setCountFrequency.Evaluate(Random.Range(0f, 1f))), audioSets.Length);
        List<AudioSet> setsCache = new List<AudioSet>(audioSets);

        AudioBlock block = new AudioBlock();
        block.audioSets = new AudioSet[setCount];
        for (int i = 0; i < setCount; i++)
        {
            int randomPull = Random.Range(0, setsCache.Count);
            block.audioSets[i] = setsCache[randomPull];
            setsCache.RemoveAt(randomPull);
        }
        return block;
    }
}
