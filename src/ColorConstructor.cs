/*
 * Builds a random colour setup for a generated world. This ScriptableObject draws random numbers
 * through designer-authored curves and turns them into a ColorProfile for terrain. It also writes
 * skybox, overlay, material, fog, light and shimmer settings directly onto shared scene objects.
 * The coroutine first derives a main gradient. When a noise profile is given, it also builds
 * per-octave feature colours, extra gradients varied from the main one, and a perlin profile that
 * chooses among them. ColorProfile.SampleColor uses that perlin value to pick or blend
 * neighbouring ColorFeatures, and each ColorFeature colours by height and then pulls toward its
 * octave colours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Color Constructor", menuName = "Color Constructor")]
public class ColorConstructor : ScriptableObject
{
    
    public float maxSkyOverlayColorVariance = 0.1f;
    public float maxSkyMilkColorVariance = 0.2f;
    public float maxSkyColorVariance = 0.2f;
    public float maxFogColorVariance = 0.3f;
    /// <summary>
    /// Pool for the random main gradient. It is indexed on every call, even when useGradient or
    /// colour control later replace the choice, so it needs at least one entry.
    /// </summary>
    public Gradient[] gradients;
    public Gradient[] overwriteGradients;
    /// <summary>
    /// Most curves here are evaluated at a uniform random number between 0 and 1, so a curve's
    /// shape sets the distribution of the value drawn. Curves whose names contain ByDayness are
    /// evaluated at the drawn dayness, varianceModByGradientCount at the gradient count, and
    /// brightnessOverHue at a hue.
    /// </summary>
    public ConditionalAnimationCurve chanceOctave;
    public float dummy;
    public ConditionalAnimationCurve chanceOctaveOffset;
    public ConditionalAnimationCurve octaveColorVariation;
    public ConditionalAnimationCurve featureVariation;
    public ConditionalAnimationCurve keyCountFrequency;
    public ConditionalAnimationCurve gradientCountFrequency;
    public ConditionalAnimationCurve varianceModByGradientCount;
    public ConditionalAnimationCurve mainVarianceFrequncy;
    public ConditionalAnimationCurve secondaryVarianceFrequency;
    public ConditionalAnimationCurve frequencyMod;
    public ConditionalAnimationCurve gradientWidthFrequency;
    public PerlinConstructor spatialVariation;

    public ConditionalAnimationCurve daynessFrequency;
    public ConditionalAnimationCurve brightnessOverHue;
    public ConditionalAnimationCurve atmosphereThickness;
    public ConditionalAnimationCurve overlayDarknessByDayness;
    public ConditionalAnimationCurve overlayDarknessVariation;
    public ConditionalAnimationCurve overlayOpacityByDayness;
    public ConditionalAnimationCurve overlayOpacityVariation;
    public ConditionalAnimationCurve starDensity;
    public ConditionalAnimationCurve starClusterSize1;
    public ConditionalAnimationCurve starClusterSize2;
    public ConditionalAnimationCurve starClusterSize3;
    public ConditionalAnimationCurve starPower;
    public ConditionalAnimationCurve voronoiPower;
    public ConditionalAnimationCurve starStrengthByDayness;
    public ConditionalAnimationCurve starStrengthOffset;
    public ConditionalAnimationCurve milkScale;
    public ConditionalAnimationCurve milkStrengthByDayness;
    public ConditionalAnimationCurve milkStrengthVariation;
    public Color[] starColors;
    public float maxStarColorVariation;
    public ConditionalAnimationCurve nightEmissionMultiplier;
    public ConditionalAnimationCurve nightColorStepMultiplier;
    public ConditionalAnimationCurve skyColorStep;
    public ConditionalAnimationCurve mainLightByDayness;
    public ConditionalAnimationCurve mainLightVariationByDayness;
    public ConditionalAnimationCurve fillLightByDayness;
    public ConditionalAnimationCurve fillLightVariationByDayness;
    public ConditionalAnimationCurve exponentialSquareChance;
    public ConditionalAnimationCurve fogDistanceSquareExponential;
    public ConditionalAnimationCurve fogDistanceExponential;
    public ConditionalAnimationCurve fogDarknessByDayness;
    public ConditionalAnimationCurve fogDarknessOffset;
    public float fogStartDistance = 5f;
    public ConditionalAnimationCurve keyLightAngle;
    public ConditionalAnimationCurve shimmerSpeed;
    public float randomEmissionOffset = 0.1f;
    public float randomColorStepOffset = 1f;

    /// <summary>
    /// Must run as a coroutine, since its only yield waits for the spatial perlin profile. With
    /// noise null, no colour features or perlin profile are built, so the returned profile has no
    /// colorFeatures. The final gradient is written back to NoiseManager only when useGradient is
    /// false.
    /// </summary>
    public IEnumerator GenerateProfile(Action<ColorProfile> result = null, PerlinProfile noise = null, bool useGradient = false)
    {
        ColorProfile colors = new ColorProfile();
        
        // Random centre passed to GetSimilarGradient as gradientPosition. Reusing it for every
        // derived gradient keeps all of them sampling the same region of their source.
        float mainVarianceMod = UnityEngine.Random.Range(0f, 1f);
        // Rounded curve sample that sizes the feature array below. When noise is given it must
        // round to at least 1, because slot 0 is always filled.
        int gradientCount = Mathf.RoundToInt(gradientCountFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)));
        Gradient mainGradient = gradients[UnityEngine.Random.Range(0, gradients.Length)];
        if(useGradient)
        {
            mainGradient = NoiseManager.instance.colorGradient;
        }

        bool controlledColor = false;

        // Colour control needs both a noise profile and the manager flag. It swaps in an overwrite
        // gradient and cuts the variance on the next line to 30 percent.
        if(noise != null && NoiseManager.instance.useColorControl)
        {
            var index = NoiseManager.instance.colorControl;
            Debug.Log("Tried to use custom color... " + index + " " + SaveManager.instance.currentState.favColor);
            controlledColor = true;
            mainGradient = overwriteGradients[index];
        }

        
        // The variance is a random draw times a gradient-count factor times the control factor,
        // e.g. 0.2 × 1.5 × 0.3 = 0.09 for a controlled colour.
        mainGradient = GetSimilarGradient(mainGradient, (mainVarianceFrequncy.Evaluate(UnityEngine.Random.Range(0f, 1f)) * varianceModByGradientCount.Evaluate(gradientCount) * (controlledColor ? 0.3f : 1f)), mainVarianceMod);

        if(noise != null)
        {
            float octaveChanceOffset = chanceOctaveOffset.Evaluate(UnityEngine.Random.Range(0f, 1f));
            float octaveColorVarianceMod = octaveColorVariation.Evaluate(UnityEngine.Random.Range(0f, 1f));
            float featureVarianceMod = featureVariation.Evaluate(UnityEngine.Random.Range(0f, 1f));
            float[] octaveModMasking = new float[noise.octaves.Length];
            ColorOctaveFeature[] octaveFeatures = new ColorOctaveFeature[noise.octaves.Length];
            List<ColorOctaveFeature> mainOctaveFeatures = new List<ColorOctaveFeature>();

            float chanceOctaveValue = chanceOctave.Evaluate(UnityEngine.Random.Range(0f, 1f));

            for (int i = 0; i < noise.octaves.Length; i++)
            {
                
                // Each octave joins the main feature with probability chanceOctaveValue, which is
                // drawn once for all octaves. octaveModMasking then holds the chance that each
                // extra gradient includes that octave: with an offset of 0.2, octaves in the main
                // feature get 0.8 and the others 0.2.
                bool useOctaveValue = UnityEngine.Random.Range(0f, 1f) < chanceOctaveValue;

                octaveModMasking[i] = (useOctaveValue) ? 1f - octaveChanceOffset : octaveChanceOffset;

                // Every octave gets a colour whether or not the main feature uses it, because
                // extra gradients may pick any octave. The colour is read at a random time from a
                // freshly varied copy of the main gradient.
                octaveFeatures[i] = new ColorOctaveFeature(i, GetSimilarGradient(mainGradient, octaveColorVarianceMod, mainVarianceMod).Evaluate(UnityEngine.Random.Range(0f, 1f)));
                if(useOctaveValue)
                {
                    mainOctaveFeatures.Add(new ColorOctaveFeature(i, octaveFeatures[i].color));
                }
            }

            // Slot 0 holds the main gradient with the octaves chosen above. Slots from 1 hold
            // varied gradients whose octave sets are drawn anew from octaveModMasking.
            ColorFeature[] variedGrads = new ColorFeature[gradientCount];
            variedGrads[0] = new ColorFeature(mainGradient, mainOctaveFeatures.ToArray());

            for (int j = 1; j < gradientCount; j++)
            {
                Gradient variedGrad = GetSimilarGradient(mainGradient, (secondaryVarianceFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)) * varianceModByGradientCount.Evaluate(gradientCount)), mainVarianceMod);
                
                List<ColorOctaveFeature> octaveFeat = new List<ColorOctaveFeature>();

                for (int i = 0; i < octaveModMasking.Length; i++)
                {
                    if(UnityEngine.Random.Range(0f, 1f) < octaveModMasking[i])
                    {
                        // Shifted from the octave's base colour by featureVarianceMod, so features
                        // that share an octave get related but unequal colours.
                        octaveFeat.Add(new ColorOctaveFeature(i, GetSimilarColor(octaveFeatures[i].color, featureVarianceMod)));
                    }
                }

                variedGrads[j] = new ColorFeature(variedGrad, octaveFeat.ToArray());
            }

            colors.colorFeatures = variedGrads;

            PerlinProfile perlin = null;
            // perlin is set by the yielded routine's callback, so it is ready only once Unity has
            // run that routine to its end before resuming here.
            yield return spatialVariation.GenerateProfile(0, value => perlin = value, 1f);

            colors.perlinContribution = perlin;
        }

        Color mainSkyColor = mainGradient.Evaluate(0.5f);

        float hue, saturation, value;
        Color.RGBToHSV(mainSkyColor, out hue, out saturation, out value);

        // A grey colour ignores the hue curve and gives just its value, e.g. value 0.8 gives 0.8.
        // A fully saturated colour gives brightnessOverHue(hue) × value. The result lowers
        // emission and colour steps further down.
        float skyVarianceMul = Mathf.Clamp01(Mathf.Lerp(1f, brightnessOverHue.Evaluate(hue), saturation) * value);

        UtilsManager utils = UtilsManager.instance;
        // Drawn once and shared by every ByDayness curve, so overlay, stars, milk, fog and lights
        // shift together.
        float dayness = daynessFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f));

        // Opposite hue of the main sky colour, pushed toward full saturation and value, then
        // varied by a random amount up to maxSkyColorVariance.
        Color skyTint = GetSimilarColor(GetComplementaryColor(mainSkyColor), UnityEngine.Random.Range(0f, maxSkyColorVariance));

        utils.skyboxMat.SetColor("_SkyTint", skyTint);     

        // Without noise, the ground colour is the main sky colour. With noise, it comes from
        // samples of the finished profile. Those samples pass null octave values, so only the
        // height gradients count, and they use the default frequencyMod because the real one is
        // set near the end.
        Color groundColor = mainSkyColor;

        if(noise != null)
        {
            for (int j = 0; j < 10; j++)
            {
                Vector3 testPos = new Vector3(UnityEngine.Random.Range(-100f, 100f), 0, UnityEngine.Random.Range(-100f, 100f));
                // Height comes from NoiseManager's own noise, not from the noise argument;
                // ColorFeature clamps it into 0–1.
                testPos.y = NoiseManager.instance.noise.SampleFloat(testPos.x, testPos.z);
                Color c = colors.SampleColor(testPos.x, testPos.z, testPos.y, null, null);
                // Sample j gets weight 1 / (j + 1), a running mean, so the ground colour ends as
                // the average of the ten sampled terrain colours.
                groundColor = Color.Lerp(groundColor, c, 1f / (j + 1));
            }
        }

        utils.skyboxMat.SetColor("_GroundColor", GetSimilarColor(groundColor, UnityEngine.Random.Range(0f, maxSkyColorVariance)));       

        utils.skyboxMat.SetFloat("_AtmosphereThickness", atmosphereThickness.Evaluate(UnityEngine.Random.Range(0f, 1f)));

        utils.overlaySkyboxMat.SetVector("_Seed", new Vector4(UnityEngine.Random.Range(-10000, 10000), UnityEngine.Random.Range(-10000, 10000)));

        // The overlay colour is a variation of the sky tint, darkened toward black by dayness plus
        // a random offset, clamped to 0–1. Its alpha is built the same way from the opacity
        // curves.
        Color skyOverlayColor = Color.Lerp(GetSimilarColor(skyTint, maxSkyOverlayColorVariance), Color.black, Mathf.Clamp01(
            overlayDarknessByDayness.Evaluate(dayness) + overlayDarknessVariation.Evaluate(UnityEngine.Random.Range(0f, 1f))));
        skyOverlayColor.a = Mathf.Clamp01(overlayOpacityByDayness.Evaluate(dayness) + overlayOpacityVariation.Evaluate(UnityEngine.Random.Range(0f, 1f)));

        utils.overlaySkyboxMat.SetColor("_OverlayColor", skyOverlayColor);

        utils.overlaySkyboxMat.SetFloat("_StarDensity", starDensity.Evaluate(UnityEngine.Random.Range(0f, 1f)) );
        utils.overlaySkyboxMat.SetFloat("_StarClusterSize1", starClusterSize1.Evaluate(UnityEngine.Random.Range(0f, 1f)) );
        utils.overlaySkyboxMat.SetFloat("_StarClusterSize2", starClusterSize2.Evaluate(UnityEngine.Random.Range(0f, 1f)) );
        utils.overlaySkyboxMat.SetFloat("_StarClusterSize3", starClusterSize3.Evaluate(UnityEngine.Random.Range(0f, 1f)) );
        utils.overlaySkyboxMat.SetFloat("_StarPower", starPower.Evaluate(UnityEngine.Random.Range(0f, 1f)) );
        utils.overlaySkyboxMat.SetFloat("_VoronoiPower",  voronoiPower.Evaluate(UnityEngine.Random.Range(0f, 1f)) );

        float starStrength = Mathf.Clamp01(starStrengthByDayness.Evaluate(dayness) + starStrengthOffset.Evaluate(UnityEngine.Random.Range(0f, 1f)));

        utils.overlaySkyboxMat.SetFloat("_StarStrength",  starStrength);

        utils.overlaySkyboxMat.SetColor("_MilkColor", GetSimilarColor(skyTint, maxSkyMilkColorVariance));
        utils.overlaySkyboxMat.SetFloat("_MilkStrength",  Mathf.Clamp01(milkStrengthByDayness.Evaluate(dayness) + milkStrengthVariation.Evaluate(UnityEngine.Random.Range(0f, 1f))));

        utils.overlaySkyboxMat.SetColor("_StarColor1", GetSimilarColor(starColors[UnityEngine.Random.Range(0, starColors.Length)], maxStarColorVariation));
        utils.overlaySkyboxMat.SetColor("_StarColor2", GetSimilarColor(starColors[UnityEngine.Random.Range(0, starColors.Length)], maxStarColorVariation));
        utils.overlaySkyboxMat.SetVector("_StartColorSpeed", new Vector4(UnityEngine.Random.Range(-1000, 1000), UnityEngine.Random.Range(-1000, 1000)));

        // STARS_ON is a global shader keyword, so this switch reaches every shader that checks it,
        // not only the overlay.
        if(starStrength >= 0.2f)
        {
            Shader.EnableKeyword("STARS_ON");
        }
        else
        {
            Shader.DisableKeyword("STARS_ON");
        }

        if(InterfaceManager.instance != null)
        {
            InterfaceManager.instance.SetWorldColor(groundColor);
        }

        // The night factor fades to 1 as dayness reaches 1: a draw of 0.4 at dayness 0.5 gives
        // 0.7.
        float nightMultiplier = Mathf.Lerp(nightEmissionMultiplier.Evaluate(UnityEngine.Random.Range(0f, 1f)), 1f, dayness);

        // Brighter, more vivid sky colours give a lower base emission, remapped from 0–1 onto 0.5
        // down to 0, before the night factor and random offset apply.
        utils.environmentMat.SetFloat("_Emission", (Utils.Remap(skyVarianceMul, 0f, 1f, 0.5f, 0f) * nightMultiplier) + UnityEngine.Random.Range(-randomEmissionOffset, randomEmissionOffset));

        float nightMultiplierColorStep = Mathf.Lerp(nightColorStepMultiplier.Evaluate(UnityEngine.Random.Range(0f, 1f)), 1f, dayness);

        // Same scheme for the effects colour steps, remapped onto 20 down to 10.
        utils.effectsMat.SetFloat("_ColorSteps", (Utils.Remap(skyVarianceMul, 0f, 1f, 20f, 10f) * nightMultiplierColorStep) + UnityEngine.Random.Range(-randomColorStepOffset, randomColorStepOffset));
        
        utils.overlaySkyboxMat.SetFloat("_ColorSteps", skyColorStep.Evaluate(UnityEngine.Random.Range(0f, 1f)) * (noise == null ? 2 : 1));

        bool useExponentialSquare = UnityEngine.Random.Range(0f, 1f) < exponentialSquareChance.Evaluate(UnityEngine.Random.Range(0f, 1f));

        RenderSettings.fogColor = Color.Lerp(GetSimilarColor(mainSkyColor, UnityEngine.Random.Range(0f, maxFogColorVariance)), Color.black, Mathf.Clamp01(fogDarknessByDayness.Evaluate(dayness) + fogDarknessOffset.Evaluate(UnityEngine.Random.Range(0f, 1f)) ));
        RenderSettings.fogMode = useExponentialSquare ? FogMode.ExponentialSquared : FogMode.Exponential;
        RenderSettings.fogDensity = (useExponentialSquare ? fogDistanceSquareExponential : fogDistanceExponential).Evaluate(UnityEngine.Random.Range(0f, 1f));
        RenderSettings.fogStartDistance = fogStartDistance;

        if(utils.mainLight != null)
        {
            utils.lightContainer.eulerAngles = new Vector3(utils.lightContainer.eulerAngles.x, UnityEngine.Random.Range(0f, 360f), utils.lightContainer.eulerAngles.z);

            utils.keyLight.eulerAngles = new Vector3(keyLightAngle.Evaluate(UnityEngine.Random.Range(0f, 1f)), utils.keyLight.eulerAngles.y, utils.keyLight.eulerAngles.z);
            
            Light mainLight = utils.mainLight;
            Light fillLight = utils.fillLight; 

            float mainLightVariation = mainLightVariationByDayness.Evaluate(dayness);
            float fillLightVariation = fillLightVariationByDayness.Evaluate(dayness);

            mainLight.intensity = mainLightByDayness.Evaluate(dayness) + UnityEngine.Random.Range(-mainLightVariation, mainLightVariation);
            fillLight.intensity = fillLightByDayness.Evaluate(dayness) + UnityEngine.Random.Range(-fillLightVariation, fillLightVariation);
        }

        utils.shimmerAnimator.speed = shimmerSpeed.Evaluate(UnityEngine.Random.Range(0f, 1f));

        if(noise != null)
        {
            // Dividing by the feature count slows the spatial noise as features are added, e.g. a
            // draw of 0.03 with three features gives 0.01.
            colors.frequencyMod = frequencyMod.Evaluate(UnityEngine.Random.Range(0f, 1f)) / colors.colorFeatures.Length;
        }

        // Storing the final gradient lets a later call with useGradient start from this varied
        // result.
        if(!useGradient && NoiseManager.instance != null)
        {
            NoiseManager.instance.colorGradient = mainGradient;
        }

        result?.Invoke(colors);
    }

    /// <summary>
    /// Builds keyCount colour keys in a window of half-width gradientVariation around
    /// gradientPosition, clamped to 0–1. The first key sits at the window start, the last at its
    /// end, and the rest at random times between. Each key takes the source colour at its own time
    /// and then varies it. For position 0.9 and width 0.3 the window runs from 0.6 to 1. With one
    /// key, only the start key is made.
    /// </summary>
    public Gradient GetSimilarGradient(Gradient gradient, float variance, float gradientPosition)
    {
        Gradient similarGradient = new Gradient();
        
        float gradientVariation = gradientWidthFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f));
        int keyCount = Mathf.RoundToInt(keyCountFrequency.Evaluate(UnityEngine.Random.Range(0f, 1f)));

        GradientColorKey[] colorKeys = new GradientColorKey[keyCount];

        for (int i = 0; i < keyCount; i++)
        {
            float time;
            if(i == 0)
            {
                time = Mathf.Clamp01(gradientPosition - gradientVariation);
            }
            else if (i == keyCount - 1)
            {
                time = Mathf.Clamp01(gradientPosition + gradientVariation);
            }
            else
            {
                time = UnityEngine.Random.Range(Mathf.Clamp01(gradientPosition - gradientVariation), Mathf.Clamp01(gradientPosition + gradientVariation));
            }
            colorKeys[i] = new GradientColorKey(GetSimilarColor(gradient.Evaluate(time), variance), time);
        }
        
        similarGradient.colorKeys = colorKeys;
        
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
        for (int i = 0; i < alphaKeys.Length; i++)
        {
            alphaKeys[i] = new GradientAlphaKey(1f, i);
        }

        similarGradient.alphaKeys = alphaKeys;
        
        return similarGradient;
    }

    /// <summary>
    /// Shifts hue, saturation and value each by its own uniform draw in ±variance. Hue wraps, so
    /// 0.95 + 0.1 becomes 0.05, while saturation and value are clamped.
    /// </summary>
    public Color GetSimilarColor(Color c, float variance)
    {
        float hue, saturation, value;
        Color.RGBToHSV(c, out hue, out saturation, out value);

        return Color.HSVToRGB(
            Mathf.Repeat(hue + UnityEngine.Random.Range(-variance, variance), 1), 
            Mathf.Clamp01(saturation + UnityEngine.Random.Range(-variance, variance)), 
            Mathf.Clamp01(value + UnityEngine.Random.Range(-variance, variance)));
    }

    /// <summary>
    /// Turns the hue half way round and moves saturation and value halfway to 1, e.g. saturation
    /// 0.2 becomes 0.6 and value 0.4 becomes 0.7.
    /// </summary>
    public Color GetComplementaryColor(Color c)
    {
        float hue, saturation, value;
        Color.RGBToHSV(c, out hue, out saturation, out value);

        return Color.HSVToRGB(Mathf.Repeat(hue + 0.5f, 1), 
            Mathf.Lerp(saturation, 1f, 0.5f), 
            Mathf.Lerp(value, 1f, 0.5f));
    }
}

[System.Serializable]
public class ColorFeature
{
    public Gradient gradient;
    public ColorOctaveFeature[] octaveFeatures;

    public ColorFeature(Gradient gradient, ColorOctaveFeature[] octaveFeatures)
    {
        this.gradient = gradient;
        this.octaveFeatures = octaveFeatures;
    }

    /// <summary>
    /// Clamps height into 0–1 and reads the gradient there. With octaveValues null, that colour is
    /// the result. Otherwise each octave feature in turn lerps toward its own colour by the
    /// octave's value scaled from its sampled range to 0–1, so later features blend over earlier
    /// ones. perlin must hold every octave the features name.
    /// </summary>
    public Color Evaluate(float height, float[] octaveValues, PerlinProfile perlin)
    {
        if(height > 1)
        {
            height = 1;
        }
        else if (height < 0)
        {
            height = 0;
        }

        Color baseColor = gradient.Evaluate(height);

        if(octaveValues == null)
        {
            return baseColor;
        }
        
        int octaveCount = octaveFeatures.Length;
        // Loops over this feature's octave features; each takes its octave, its value and its
        // range by its octaveID.
        for (int i = 0; i < octaveCount; i++)
        {
            PerlinOctave octave = perlin.octaves[octaveFeatures[i].octaveID];
            // A lower bound above 100000 marks a range not yet measured, and GetSampledRange
            // supplies one before the remap.
            if (octave.sampledRange.x > 100000f)
            {
                octave.sampledRange = octave.GetSampledRange();
            }
            
            // Color.Lerp clamps its factor, so values beyond the sampled range give the plain
            // colour or the full octave colour.
            baseColor = Color.Lerp(baseColor, octaveFeatures[i].color, Utils.Remap(octaveValues[octaveFeatures[i].octaveID], octave.sampledRange.x, octave.sampledRange.y, 0f, 1f));
        }

        return baseColor;
    }
}

[System.Serializable]
public class ColorOctaveFeature
{
    public int octaveID;
    public Color color;

    public ColorOctaveFeature(int octaveID, Color color)
    {
        this.octaveID = octaveID;
        this.color = color;
    }
}

[System.Serializable]
public class ColorProfile
{
	public ColorFeature[] colorFeatures;
    public PerlinProfile perlinContribution;
    public float frequencyMod = 0.01f;

    /// <summary>
    /// The perlin value, read at coordinates scaled by frequencyMod, is remapped from its measured
    /// range onto feature indices and clamped at both ends. Between two indices, the neighbouring
    /// features are blended: with three features, 1.25 blends features 1 and 2 at 0.25.
    /// </summary>
    public Color SampleColor(float x, float y, float height, float[] octaveValues, PerlinProfile perlin)
    {
        float perlinValue = perlinContribution.SampleFloat(x * frequencyMod, y * frequencyMod);

        // Same not-yet-measured marker as in ColorFeature; the range is measured here and kept on
        // the profile for later calls.
        if (perlinContribution.range.x > 100000f)
        {
            perlinContribution.range = perlinContribution.GetSampledRange(20);
        }

        perlinValue = Utils.Remap(perlinValue, perlinContribution.range.x, perlinContribution.range.y, 0, colorFeatures.Length - 1);

        if(perlinValue <= 0)
        {
            return colorFeatures[0].Evaluate(height, octaveValues, perlin);
        }
        
        if(perlinValue >= colorFeatures.Length - 1)
        {
            return colorFeatures[colorFeatures.Length - 1].Evaluate(height, octaveValues, perlin);
        }

        Color c1 = colorFeatures[FloorToInt(perlinValue)].Evaluate(height, octaveValues, perlin);
        Color c2 = colorFeatures[CeilToInt(perlinValue)].Evaluate(height, octaveValues, perlin);

        return Color.Lerp(c1, c2, perlinValue - Mathf.Floor(perlinValue));
    }

    /// <summary>
    /// Adding 32768 before the cast turns truncation toward zero into a floor for inputs above
    /// -32768: -1.5 becomes 32766.5, truncates to 32766, and minus 32768 gives -2.
    /// </summary>
    public static int FloorToInt(float f)
	{
		return (int)(f + 32768f) - 32768;
	}

	/// <summary>
	/// Mirror of the floor trick: 1.25 gives 32768 - (int)32766.75 = 32768 - 32766 = 2.
	/// </summary>
	public static int CeilToInt(float f)
	{
		return 32768 - (int)(32768f - f);
	}
}
