/*
 * On Awake, reseeds the Perlin generator and logs 1000 samples taken at y = 100 along x from 0 to
 * 19.98 in steps of 1/50. GetValue returns either a fixed value or a Perlin sample clamped to the
 * float's min and max.
 */
using UnityEngine;

public class Benchmark : MonoBehaviour
{
    public int trialCount = 1000;

    public Vector2 offset;

    public PerlinProfile noise;
    public int noiseType;

    void Awake()
    {
        PerlinNoise.Reseed();

        Vector2[] points = new Vector2[1000];
        for(int i = 0; i < points.Length; i++)
            points[i] = new Vector2(i / 50f, PerlinNoise.SampleFloat(noise, i / 50f, 100));
        Debug.Log(Utils.Vector2ArrayToString(points));
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// A cast truncates toward zero, so shifting by 32768 first floors negatives down to -32768.
    /// Example: -1.5 becomes 32766.5, truncates to 32766, and gives -2.
    /// </summary>
    private int FastFloorToInt(float f) {return (int)(f + 32768f) - 32768;}

    public float GetValue(PerlinFloat f, float x, float y)
    {
        if(f.usePerlin)
        {
            float val = PerlinNoise.SampleFloat(f.perlin, x, y);
            if(val > f.maxValue) return f.maxValue;
            else if(val < f.minValue) return f.minValue;
            else return val;
        }
        else    
            return f.value;
    }
}
