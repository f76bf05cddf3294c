/*
 * On Awake, loads seven settings from PlayerPrefs into UI sliders, using the default fields when a
 * key is absent, then pushes every value out through UpdateAll. Each Update method rounds its
 * slider to an int, shows it in a label, saves it under the same key and forwards it to whichever
 * system exists. Audio goes to AudioManager, or to MenuManager if there is none; video goes to
 * NoiseManager and controls to PlayerController. Render distance is saved as an index into
 * renderDistances, while the other settings save the slider value itself. Update deselects any
 * listed slider once the event system selects it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{
    void Awake()
    {
        // Other scripts reach the settings through this static field; a later instance replaces an
        // earlier one.
        instance = this;

        // The top of the slider becomes the last index of renderDistances. This has to come before
        // the saved index is assigned, because a slider clamps its value to its range.
        renderDistanceSlider.maxValue = renderDistances.Length - 1;

        // If there was a setting stored, use it! Else the slider takes the default.
        if (PlayerPrefs.HasKey("Music")) musicSlider.value = PlayerPrefs.GetInt("Music");
        else musicSlider.value = defaultMusic;
        if (PlayerPrefs.HasKey("Sound")) soundSlider.value = PlayerPrefs.GetInt("Sound");
        else soundSlider.value = defaultSound;
        if (PlayerPrefs.HasKey("Render Distance")) renderDistanceSlider.value = PlayerPrefs.GetInt("Render Distance");
        else renderDistanceSlider.value = defaultRenderDistanceIndex;
        if (PlayerPrefs.HasKey("Render Quality")) renderQualitySlider.value = PlayerPrefs.GetInt("Render Quality");
        else renderQualitySlider.value = defaultRenderQuality;
        if (PlayerPrefs.HasKey("Sensitivity")) sensitivitySlider.value = PlayerPrefs.GetInt("Sensitivity");
        else sensitivitySlider.value = defaultSensitivity;
        if (PlayerPrefs.HasKey("Invert Y")) invertYSlider.value = PlayerPrefs.GetInt("Invert Y");
        else invertYSlider.value = defaultInvertY;
        if (PlayerPrefs.HasKey("Mouse Acceleration")) mouseAccelerationSlider.value = PlayerPrefs.GetInt("Mouse Acceleration");
        else mouseAccelerationSlider.value = defaultMouseAcceleration;

        // Runs all seven updates once, so labels, saved prefs and game systems start in agreement
        // whether each value came from a save or a default.
        UpdateAll();
    }

    // Update is called once per frame
    void Update()
    {
        // Clearing the selection stops a slider that was just clicked from staying selected and
        // taking further navigation input.
        GameObject currentlySelected = UtilsManager.instance.eventSystem.currentSelectedGameObject;
        for(int i = 0; i < sliderObjects.Length; i++)
        {
            if(sliderObjects[i] == currentlySelected)
            {
                UtilsManager.instance.eventSystem.SetSelectedGameObject(null);
                // Only one object can be selected at a time, so the first match ends the search.
                break;
            }
        }

        // Clearing every stored setting is an editor shortcut only.
        if(Application.isEditor && Input.GetKeyDown(KeyCode.P))
            PlayerPrefs.DeleteAll();
    }


    // General
    public void UpdateAll()
    {
        UpdateMusic();
        UpdateSound();

        UpdateRenderDistance();
        UpdateRenderQuality();

        UpdateSensitivity();
        UpdateInvertY();
        UpdateMouseAcceleration();
    }

    // Audio
    public void UpdateMusic()
    {
        // Example: a slider at 79.6 rounds to 80. The label shows 80%, and 80 is both saved and
        // sent as the music volume.
        int music = Mathf.RoundToInt(musicSlider.value);
        musicAmount.SetText(music + "%");
        PlayerPrefs.SetInt("Music", music);

        // With neither manager present, the value is only saved.
        if(AudioManager.instance != null)
            AudioManager.instance.SetMusicVolume(music);
        else if(MenuManager.instance != null)
            MenuManager.instance.SetMusicVolume(music);
    }
    public void UpdateSound()
    {
        int sound = Mathf.RoundToInt(soundSlider.value);
        soundAmount.SetText(sound + "%");
        PlayerPrefs.SetInt("Sound", sound);

        if(AudioManager.instance != null)
            AudioManager.instance.SetSoundVolume(sound);
        else if(MenuManager.instance != null)
            MenuManager.instance.SetSoundVolume(sound);
    }

    // Video
    public void UpdateRenderDistance()
    {
        // The label and NoiseManager get the looked-up distance, but PlayerPrefs gets the slider
        // index, matching how Awake reads it back. Example: with renderDistances {4, 8, 12, 16} at
        // index 2, the label shows 12 and 2 is saved.
        int renderDistance = GetRenderDistance();
        renderDistanceAmount.SetText(renderDistance.ToString());
        PlayerPrefs.SetInt("Render Distance", Mathf.RoundToInt(renderDistanceSlider.value));

        if(NoiseManager.instance != null)
        {
            NoiseManager.instance.renderDistance = renderDistance;
            NoiseManager.instance.GenerateVisibilityCircle();
        }
    }
    public void UpdateRenderQuality()
    {
        int quality = GetRenderQuality();
        // Values 0 to 3 map to Low through Very High. Any other value leaves the label unchanged
        // but is still saved and applied.
        switch(quality)
        {
            case 0:
                renderQualityAmount.SetText("Low");
                break;
            case 1:
                renderQualityAmount.SetText("Medium");
                break;
            case 2:
                renderQualityAmount.SetText("High");
                break;
            case 3:
                renderQualityAmount.SetText("Very High");
                break;
            default:
                break;
        }
        PlayerPrefs.SetInt("Render Quality", quality);

        if(NoiseManager.instance != null)
        {
            NoiseManager.instance.currentQuality = quality;
            // Render distance and quality both regenerate the same circle, so UpdateAll
            // regenerates it twice.
            NoiseManager.instance.GenerateVisibilityCircle();
        }
    }

    // Controls
    public void UpdateSensitivity()
    {
        int sensitivity = Mathf.RoundToInt(sensitivitySlider.value);
        sensitivityAmount.SetText(sensitivity + "%");
        PlayerPrefs.SetInt("Sensitivity", sensitivity);

        if(PlayerController.instance != null)
            PlayerController.instance.SetSensitivity(sensitivity / 100f);
    }
    public void UpdateInvertY()
    {
        int invert = Mathf.RoundToInt(invertYSlider.value);
        // This slider and the acceleration slider act as switches. 0 shows No and 1 shows Yes, and
        // any value above 0 turns the option on.
        switch(invert)
        {
            case 0:
                invertYAmount.SetText("No");
                break;
            case 1:
                invertYAmount.SetText("Yes");
                break;
            default:
                break;
        }
        PlayerPrefs.SetInt("Invert Y", invert);

        if(PlayerController.instance != null)
            PlayerController.instance.SetInvertY(invert > 0);
    }
    public void UpdateMouseAcceleration()
    {
        int acceleration = Mathf.RoundToInt(mouseAccelerationSlider.value);
        switch(acceleration)
        {
            case 0:
                mouseAccelerationAmount.SetText("No");
                break;
            case 1:
                mouseAccelerationAmount.SetText("Yes");
                break;
            default:
                break;
        }
        PlayerPrefs.SetInt("Mouse Acceleration", acceleration);

        if(PlayerController.instance != null)
            PlayerController.instance.SetUseAcceleration(acceleration > 0);
    }

    /// <summary>
    /// The rounded slider value indexes the array directly, so the slider range has to stay within
    /// the array's bounds.
    /// </summary>
    public int GetRenderDistance() {return renderDistances[Mathf.RoundToInt(renderDistanceSlider.value)];}
    public int GetRenderQuality() {return Mathf.RoundToInt(renderQualitySlider.value);}

    // Text
    public TextMeshProUGUI musicAmount;
    public TextMeshProUGUI soundAmount;

    public TextMeshProUGUI renderDistanceAmount;
    public TextMeshProUGUI renderQualityAmount;

    public TextMeshProUGUI sensitivityAmount;
    public TextMeshProUGUI invertYAmount;
    public TextMeshProUGUI mouseAccelerationAmount;

    // Defaults
    public int defaultMusic = 80;
    public int defaultSound = 80;

    /// <summary>
    /// An index into renderDistances, not a distance; the other defaults are raw slider values.
    /// </summary>
    public int defaultRenderDistanceIndex = 2;
    public int defaultRenderQuality = 2;

    public int defaultSensitivity = 50;
    public int defaultInvertY;
    public int defaultMouseAcceleration;

    // Sliders
    public Slider musicSlider;
    public Slider soundSlider;

    public Slider renderDistanceSlider;
    public Slider renderQualitySlider;

    public Slider sensitivitySlider;
    public Slider invertYSlider;
    public Slider mouseAccelerationSlider;

    /// <summary>
    /// Distances the render distance slider selects, in slider order; Awake sizes the slider to fit
    /// this array.
    /// </summary>
    public int[] renderDistances;

    /// <summary>
    /// Objects that Update deselects whenever the event system has one of them selected.
    /// </summary>
    public GameObject[] sliderObjects;

    public static SettingsManager instance;
}
