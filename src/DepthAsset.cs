/*
 * Asset that holds per-depth settings. GetData clamps depths past the end to the last entry, so
 * depth 7 with five entries returns data[4]. CompileProcessors compiles each depth's Perlin,
 * projection, optional perfect-variation and colour-variation constructors, then the bonus
 * processors, passing false every time.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Depth Asset", menuName = "Depth Asset")]
public class DepthAsset : ScriptableObject
{
    public DepthData[] data;
    public DepthData botData;

    public PerlinConstructor[] bonusProcessors;

    public DepthData GetData(int depth)
    {
        return depth >= data.Length ? data[data.Length - 1] : data[depth];
    }

    public void CompileProcessors()
    {
        for(int i = 0; i < data.Length; i++)
        {
            data[i].perlinConstructor.CompileProcessors(false);
            data[i].projectionSurfaceConstructor.CompileProcessors(false);
            if(data[i].perfectVariationConstructor != null)
                data[i].perfectVariationConstructor.CompileProcessors(false);

            data[i].colorConstructor.spatialVariation.CompileProcessors(false);
        }

        for(int i = 0; i < bonusProcessors.Length; i++)
            bonusProcessors[i].CompileProcessors(false);
    }
}
