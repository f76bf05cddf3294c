/*
 * Runs the main menu: it picks and fades in a random music track, switches menu tabs, starts new,
 * loaded or seeded games, and quits. NewGame, LoadSeed and SaveSlot presses set
 * SaveManager.saveSlot and NoiseManager.appliedSeed, then call GotoWorld. GotoWorld's coroutine
 * disables input, fades out music and screen, and loads the World scene. NewGame takes the first
 * empty of three slots, or else puts every SaveSlot into overwrite mode until ExitOverwrite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Audio;

public class MenuManager : MonoBehaviour
{
    public AudioSource musicSource;
    public AudioMixer mixer;
    public float volumeRate = 1;
    /// <summary>
    /// Music fades toward this value times the track's own volume; set to 0 when leaving the menu.
    /// </summary>
    private float targetVolume = 1;
    public AnimationCurve volumeToDecibel;
    public AudioClipSet[] musicClips;
    /// <summary>
    /// Static, so the chosen track outlives this menu object.
    /// </summary>
    public static AudioClipSet selectedMusic;
    public Animator tabAnimator;
    public Animator transitionAnimator;
    public EventSystem eventSystem;

    public SaveSlot[] slots;
    public SeedField seedField;

    public GameObject loadingIndicator;
    public CanvasGroup globalGroup;

    private bool overwriting;

    public ColorConstructor colorConstructor;

    public static MenuManager instance;

    void Awake()
    {
        instance = this;
        StartCoroutine(colorConstructor.GenerateProfile());
        selectedMusic = musicClips[Random.Range(0, musicClips.Length)];
        musicSource.clip = selectedMusic.clip;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void Update()
    {
        if (eventSystem.currentSelectedGameObject == seedField.field.gameObject && Input.GetKeyDown(KeyCode.Return))
        {
            LoadSeed();
            eventSystem.SetSelectedGameObject(null);
        }

        // A track that is not playing restarts at volume 0, so it fades in again.
        if (!musicSource.isPlaying)
        {
            musicSource.volume = 0;
            musicSource.Play();
        }
        // The fade rate is scaled by the track volume, so a track of volume 0.5 with rate 1 goes
        // from 0 to full in one second.
        musicSource.volume = Mathf.MoveTowards(musicSource.volume, targetVolume * selectedMusic.volume, volumeRate * Time.deltaTime * selectedMusic.volume);
    }

    public void ButtonPressed()
    {
        eventSystem.SetSelectedGameObject(null);
    }

    public void SetMenuState(int state)
    {
        tabAnimator.SetInteger("State", state);

        // State 1 lists saves, with slots back in load mode and their labels and buttons
        // refreshed; state 2 opens seed entry with a cleared field.
        if (state == 1)
        {
            foreach (SaveSlot s in slots)
            {
                s.SetMode(SaveSlotMode.load);
                s.CheckActive();
            }
        }
        if (state == 2)
        {
            seedField.field.text = "";
            StartCoroutine(Select());
        }
    }

    /// <summary>
    /// Focuses and activates the seed field on every frame for 0.2 s.
    /// </summary>
    IEnumerator Select()
    {
        float time = 0;
        while (time < 0.2f)
        {
            eventSystem.SetSelectedGameObject(seedField.field.gameObject);
            seedField.field.Select();
            seedField.field.ActivateInputField();
            time += Time.deltaTime;
            yield return null;
        }
    }

    public void NewGame()
    {
        if (!overwriting)
        {
            // Slots 0 to 2 are checked by their ES3 key; the first missing one starts a fresh,
            // unseeded game.
            for (int i = 0; i < 3; i++)
            {
                if (!ES3.KeyExists("Slot" + i))
                {
                    SaveManager.saveSlot = i;
                    NoiseManager.appliedSeed = "";
                    GotoWorld();
                    return;
                }
            }
            // With all three taken, slots switch to overwrite and the menu shows state 3;
            // overwriting blocks repeat calls until ExitOverwrite.
            foreach (SaveSlot s in slots) s.SetMode(SaveSlotMode.overwrite);
            tabAnimator.SetInteger("State", 3);
            overwriting = true;
        }
    }

    public void GotoWorld()
    {
        StartCoroutine(LateGoto());
    }

    /// <summary>
    /// Realtime waits keep the 1 s fade independent of timeScale; the extra 0.1 s lets the loading
    /// indicator draw before the synchronous scene load.
    /// </summary>
    IEnumerator LateGoto(bool quit = false)
    {
        globalGroup.interactable = false;
        transitionAnimator.SetBool("Visible", true);
        targetVolume = 0;
        yield return new WaitForSecondsRealtime(1);
        if (quit) Application.Quit();
        else
        {
            loadingIndicator.SetActive(true);
            yield return new WaitForSecondsRealtime(0.1f);
            SceneManager.LoadScene("World");
        }
    }

    public void LoadSeed()
    {
        // Slot -1 marks a seeded run with no save slot.
        SaveManager.saveSlot = -1;
        NoiseManager.appliedSeed = seedField.field.text;
        GotoWorld();
    }

    public void Quit()
    {
        StartCoroutine(LateGoto(true));
    }

    public void ExitOverwrite()
    {
        foreach (SaveSlot s in slots) s.SetMode(SaveSlotMode.load);
        overwriting = false;
        tabAnimator.SetInteger("State", 1);
    }

    /// <summary>
    /// The 0 to 100 slider value is divided by 100 and read off the curve for the mixer, e.g. 50
    /// reads the curve at 0.5.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        mixer.SetFloat("Music Volume", volumeToDecibel.Evaluate(volume/100f));
    }

    public void SetSoundVolume(float volume)
    {
        // One slider sets both the sound and ambient groups.
        mixer.SetFloat("Sound Volume", volumeToDecibel.Evaluate(volume / 100f));
        mixer.SetFloat("Ambient Volume", volumeToDecibel.Evaluate(volume / 100f));
    }
}
