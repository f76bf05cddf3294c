/*
 * Fades every SpriteRenderer, MaterialControl, LineRenderer and particle colour-over-lifetime
 * gradient below this object by a single opacity value. PrepareOpacities records each element's
 * starting alpha once. UpdateOpacity then sets every alpha to that stored value times opacity, so
 * repeated updates never compound. Update reapplies only when opacity has changed since the last
 * apply, while SetOpacity applies at once and prepares first if needed. Unless blockAnimators is
 * set, child Animators switch off at opacity 0 and back on above it.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpacityGroup : MonoBehaviour
{
    void Awake()
    {
        // Preparation may already have run through SetOpacity. Preparing twice would re-add the
        // same keys, and Dictionary.Add throws on a duplicate key.
        if(spriteRenderers == null) PrepareOpacities();
    }

    private void Start()
    {
        UpdateOpacity();
    }
    
    // Update is called once per frame
    void Update()
    {
        if(lastOpacity != opacity)
            UpdateOpacity();
    }
    
    /// <summary>
    /// -1 is outside the 0–1 range, so the next Update reapplies, and either animator branch can
    /// fire from it.
    /// </summary>
    private void OnEnable() {lastOpacity = -1;}

    [ContextMenu("Prepare Opacities")]
    public void PrepareOpacities()
    {
        // GetComponentsInChildren includes this object and, by default, skips inactive children.
        // Elements that are inactive at this moment are therefore never faded.
        spriteRenderers = transform.GetComponentsInChildren<SpriteRenderer>();
        particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
        lineRenderers = transform.GetComponentsInChildren<LineRenderer>();
        materialControls = transform.GetComponentsInChildren<MaterialControl>();

        if(!blockAnimators)
            animators = transform.GetComponentsInChildren<Animator>();
        else
            animators = new Animator[0];

        // Keys are GameObjects, so each child may carry only one of the sprite, material-control
        // and line components; a second would make Add throw.
        for(int i = 0; i < spriteRenderers.Length; i++)
            initialOpacities.Add(spriteRenderers[i].gameObject, spriteRenderers[i].color.a);
        
        for(int i = 0; i < materialControls.Length; i++)
            initialOpacities.Add(materialControls[i].gameObject, materialControls[i].c.a);

        for(int i = 0; i < lineRenderers.Length; i++)
            initialOpacities.Add(lineRenderers[i].gameObject, lineRenderers[i].startColor.a);

        for(int i = 0; i < particleSystems.Length; i++)
            initialAlphaKeys.Add(particleSystems[i].gameObject, particleSystems[i].colorOverLifetime.color.gradient.alphaKeys);
    }

    [ContextMenu("Update Opacities")]
    public void UpdateOpacity()
    {
        for(int i = 0; i < spriteRenderers.Length; i++)
        {
            Color c = spriteRenderers[i].color;
            // Example: a sprite that started at alpha 0.8 gets 0.4 at opacity 0.5, whatever alpha
            // it holds now.
            c.a = initialOpacities[spriteRenderers[i].gameObject] * opacity;
            spriteRenderers[i].color = c;
        }

        for(int i = 0; i < materialControls.Length; i++)
        {
            Color c = materialControls[i].c;
            c.a = initialOpacities[materialControls[i].gameObject] * opacity;
            materialControls[i].SetColor(c);
        }

        for(int i = 0; i < lineRenderers.Length; i++)
        {
            Color c = lineRenderers[i].startColor;
            c.a = initialOpacities[lineRenderers[i].gameObject] * opacity;
            // Both ends take the start alpha; each keeps its own colour.
            Color e = lineRenderers[i].endColor;
            e.a = c.a;
            lineRenderers[i].startColor = c;
            lineRenderers[i].endColor = e;
        }

        for(int i = 0; i < particleSystems.Length; i++)
        {
            // alphaKeys and the MinMaxGradient are copies, so the edited keys are written back
            // through gradient, gradientRaw and module.color in turn.
            ParticleSystem.ColorOverLifetimeModule module = particleSystems[i].colorOverLifetime;
            ParticleSystem.MinMaxGradient gradientRaw = module.color;
            Gradient gradient = gradientRaw.gradient;
            GradientAlphaKey[] alphaKeys = gradient.alphaKeys;

            for(int j = 0; j < alphaKeys.Length; j++)
                alphaKeys[j].alpha = initialAlphaKeys[particleSystems[i].gameObject][j].alpha * opacity;

            gradient.alphaKeys = alphaKeys;
            gradientRaw.gradient = gradient;
            module.color = gradientRaw;
        }

        // Animators turn on when opacity rises from 0 or below, which includes the -1 set by
        // OnEnable. They turn off only when opacity reaches exactly 0, and values in between leave
        // them as they are.
        if(lastOpacity <= 0 && opacity > 0)
            for(int i = 0; i < animators.Length; i++)
                animators[i].enabled = true;
        else if(opacity == 0 && lastOpacity != 0)
            for(int i = 0; i < animators.Length; i++)
                animators[i].enabled = false;

        // Storing the applied value lets Update skip frames where opacity has not changed.
        lastOpacity = opacity;
    }

    public void SetOpacity(float opacity)
    {
        this.opacity = opacity;
        if(spriteRenderers == null) PrepareOpacities();
        UpdateOpacity();
    }

    private Dictionary<GameObject, float> initialOpacities = new Dictionary<GameObject, float>();
    private Dictionary<GameObject, GradientAlphaKey[]> initialAlphaKeys = new Dictionary<GameObject, GradientAlphaKey[]>();
    private SpriteRenderer[] spriteRenderers;
    private ParticleSystem[] particleSystems;
    private LineRenderer[] lineRenderers;
    private MaterialControl[] materialControls;
    private Animator[] animators;
    public bool blockAnimators;

    [Range(0, 1)]
    public float opacity;
    private float lastOpacity;
}
