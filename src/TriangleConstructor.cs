/*
 * Maps three uniform draws in [0,1] through their curves into shared static noise settings,
 * flooring the seed quality to an int. Audio ambience is regenerated only after all three are set.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Triangle Constructor", menuName = "Triangle Constructor")]
public class TriangleConstructor : ScriptableObject
{
    public static float curveTypePosition;
    public ConditionalAnimationCurve curveTypePositionFrequency;
    public ConditionalAnimationCurve triangleQualityFrequency;
    public ConditionalAnimationCurve triangleModFrequency;

    public void GenerateTriangleSettings()
    {
        curveTypePosition = curveTypePositionFrequency.Evaluate(Random.Range(0f, 1f));
        PerlinNoise.seedQuality = Mathf.FloorToInt(triangleQualityFrequency.Evaluate(Random.Range(0f, 1f)));
        PerlinNoise.triangleMod = triangleModFrequency.Evaluate(Random.Range(0f, 1f));
        AudioManager.instance.GenerateAmbience();
    }
}
