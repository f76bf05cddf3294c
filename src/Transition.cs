/*
 * Runs full-screen fades through an OpacityGroup and switches between a loading view and a scene
 * view. Awake registers the static instance and fades in from opaque. When that fade ends, loading
 * starts unless the world is instant or the depth data turns automatic loading off. SwitchScene
 * covers the screen, can show a text card, swaps object groups, player control, camera far clip
 * and generation mode for the chosen view, then uncovers the screen. SetScene covers the screen
 * and loads another Unity scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Transition : MonoBehaviour
{
    private void Awake()
    {
        instance = this;

        StartCoroutine(TransitionIn());
    }

    // Update is called once per frame
    private void Update()
    {
        // A negative target, the default -1, leaves opacity to the coroutines. Otherwise this
        // easing and any running fade both write the group's opacity.
        if(target < 0) return;

        // At 60 fps this closes about 13% of the gap per frame. It uses scaled time, so it stops
        // while timeScale is 0.
        group.SetOpacity(Mathf.Lerp(group.opacity, target, Time.deltaTime * 8));
    }
    
    public void SwitchToScene(bool loading, string text = "")
    {
        StartCoroutine(SwitchScene(loading, text));
    }

    public void InstantSwitchToScene(bool loading)
    {
        StartCoroutine(SwitchScene(loading, "", true));
    }

    private IEnumerator SwitchScene(bool loading, string text = "", bool instant = false)
    {
        // Entering the loading view starts the music if it is not already playing, and leaving the
        // loading view stops it.
        if(loading && !AudioManager.instance.playing)
            AudioManager.instance.StartMusic();
        else if(!loading)
            AudioManager.instance.StopMusic();

        // loading becomes true here at the start, but becomes false only at the end, after the
        // fade-in.
        if(loading) this.loading = loading;

        if(loading)
        {
            PlayerController.instance.SetCanControl(false);
            PlayerController.instance.SetFrozen(true);
        }

        float time = 0;
        if(!instant)
        {
            while(time < 1)
            {
                // Each step equals the frame time capped at 0.1. The fade therefore lasts about
                // one second of real time and never fewer than ten frames.
                time = Mathf.MoveTowards(time, 1, Mathf.Min(Time.unscaledDeltaTime, 0.1f));
                group.SetOpacity(time);
                yield return null;
            }

            yield return new WaitForSecondsRealtime(0.3f);
        }

        if(text.Length > 0)
        {
            textAnimator.gameObject.SetActive(true);
            // The <favColor> tag is replaced with the saved favourite colour before display.
            textAnimator.SyncText(text.Replace("<favColor>", SaveManager.instance.currentState.favColor), false);

            // The text fades in at twice the screen fade's rate, about half a second, holds for
            // 2.3 seconds, then fades out the same way. It starts from the text's current alpha.
            Color c = textAnimator.tmproText.color;
            while(c.a < 1)
            {
                c.a = Mathf.MoveTowards(c.a, 1, Mathf.Min(Time.unscaledDeltaTime, 0.1f) * 2);
                textAnimator.tmproText.color = c;
                yield return null;
            }

            yield return new WaitForSecondsRealtime(2.3f);

            while(c.a > 0)
            {
                c.a = Mathf.MoveTowards(c.a, 0, Mathf.Min(Time.unscaledDeltaTime, 0.1f) * 2);
                textAnimator.tmproText.color = c;
                yield return null;
            }
            textAnimator.gameObject.SetActive(false);

            yield return new WaitForSecondsRealtime(0.3f);
        }

        PlayerController.instance.gameObject.SetActive(true);
        if(!loading)
        {
            PlayerController.instance.SetCanControl(true);
            PlayerController.instance.SetFrozen(false);

            // The scene view draws out to 1000 units. The loading view clips everything beyond
            // 0.11 units.
            PlayerController.instance.vcam.m_Lens.FarClipPlane = 1000f;
        }
        else
            PlayerController.instance.vcam.m_Lens.FarClipPlane = 0.11f;
        // The loading view generates in above mode and the scene view in below mode.
        NoiseManager.instance.generationMode = loading ? GenerationMode.above : GenerationMode.below;

        for(int i = 0; i < loadingObjects.Length; i++)
            loadingObjects[i].SetActive(loading);

        // Double-loading objects always switch off when returning to the scene. They switch on for
        // loading only when depth exceeds the dialogue manager's doubleThreshold and no seed is in
        // use.
        if(!loading || (UtilsManager.instance.depth > DialogueManager.instance.doubleThreshold && !SaveManager.instance.usingSeed))
        {
             for(int i = 0; i < loadingDoubleObjects.Length; i++)
            loadingDoubleObjects[i].SetActive(loading);
        }
        
        for(int i = 0; i < sceneObjects.Length; i++)
            sceneObjects[i].SetActive(!loading);

        if(!instant)
        {
            // The views are swapped while the screen is fully covered, and only then does this
            // fade reveal them.
            time = 1;
            while(time > 0)
            {
                time = Mathf.MoveTowards(time, 0, Mathf.Min(Time.unscaledDeltaTime, 0.1f));
                group.SetOpacity(time);
                yield return null;
            }
        }

        if(!loading)
        {
            this.loading = loading;

            // The tutorial starts half a second after the view returns, but only if it has not
            // been shown and the world is not instant. An instant world marks it as shown without
            // running it.
            if(!InterfaceManager.instance.shownTutorial && !NoiseManager.instance.instantWorld)
            {
                yield return new WaitForSecondsRealtime(0.5f);
                // Started on InterfaceManager, so it runs as a coroutine of that component.
                InterfaceManager.instance.StartCoroutine(InterfaceManager.instance.BeginTutorial());
            }
            else if(NoiseManager.instance.instantWorld)
                InterfaceManager.instance.shownTutorial = true;
        }
    }

    public void SetScene(string name)
    {
        StartCoroutine(SetSceneIEnum(name));
    }

    private IEnumerator SetSceneIEnum(string name)
    {
        float time = 0;
        while(time < 1)
        {
            time = Mathf.MoveTowards(time, 1, Mathf.Min(Time.unscaledDeltaTime, 0.1f));
            group.SetOpacity(time);
            yield return null;
        }
        // Sets full opacity once more and waits one frame, so a fully covered frame is drawn
        // before the load.
        group.SetOpacity(1);
        yield return null;

        // Time.timeScale is global and persists across scene loads, so it is reset before loading.
        Time.timeScale = 1;
        SceneManager.LoadScene(name);
    }

    private IEnumerator TransitionIn()
    {
        // Starts opaque, so the scene stays hidden until this fade reveals it over about one
        // second.
        group.SetOpacity(1);

        float time = 0;
        while(time < 1)
        {
            time = Mathf.MoveTowards(time, 1, Mathf.Min(Time.unscaledDeltaTime, 0.1f));
            group.SetOpacity(1 - time);
            yield return null;
        }

        // Loading starts only after the fade-in has finished.
        if(!NoiseManager.instance.instantWorld && UtilsManager.instance.depthData.autoStartLoading)
            NoiseManager.instance.StartLoading();
    }

    /// <summary>
    /// Starts true; SwitchScene sets it to true on entering the loading view, and to false only
    /// once the return to the scene is complete.
    /// </summary>
    public bool loading = true;
    public OpacityGroup group;

    public GameObject[] loadingObjects;
    public GameObject[] loadingDoubleObjects;
    public GameObject[] sceneObjects;

    /// <summary>
    /// -1 turns off the easing in Update.
    /// </summary>
    public float target = -1;
    public Febucci.UI.TextAnimator textAnimator;

    public static Transition instance;
}
