/*
 * Checks seed text typed into an input field and enables its confirm button only for a valid seed.
 * Pressing Return in the focused field with a valid seed stores the seed in
 * NoiseManager.appliedSeed. It then advances the level when an InterfaceManager instance is set,
 * and otherwise loads the seed from the main menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SeedField : MonoBehaviour
{
    public TextMeshProUGUI validationText;
    public TMP_InputField field;
    public Button validationButton;
    /// <summary>
    /// Minimum length only: longer text passes the length check.
    /// </summary>
    public int requiredLength = 9;

    void OnEnable()
    {
        // Revalidates whenever the field is enabled, so the button matches the current text.
        ValidateInput();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) && UtilsManager.instance.eventSystem.currentSelectedGameObject == field.gameObject && validationButton.interactable)
        {
            SetSeed();
            if (InterfaceManager.instance != null) InterfaceManager.instance.NextLevel();
            else MenuManager.instance.LoadSeed();
        }
    }

    public void ValidateInput()
    {
        bool passed = true;

        // Empty text fails with no message; e.g. "abc" with the default 9 fails with "Seed must be
        // 9 characters long (currently 3)".
        if (field.text.Length == 0) { passed = false; validationText.SetText(""); }
        else if (field.text.Length < requiredLength) { passed = false; validationText.SetText("Seed must be " + requiredLength + " characters long (currently " + field.text.Length + ")"); }

        if (passed)
        {
            // Every character must appear in Utils.seedTable. Each distinct failing character is
            // listed once, in order of first appearance, with a space written as SPACE.
            List<char> illegal = new List<char>();
            for (int i = 0; i < field.text.Length; i++)
            {
                bool keep = false;
                for (int j = 0; j < Utils.seedTable.Length; j++)
                {
                    if (Utils.seedTable[j] == field.text[i])
                    {
                        keep = true;
                        break;
                    }
                }

                if (!keep)
                {
                    passed = false;
                    if (!illegal.Contains(field.text[i])) illegal.Add(field.text[i]);
                }
            }

            if (!passed)
            {
                string message = "The seed cannot contain";
                for (int i = 0; i < illegal.Count; i++)
                {
                    if (illegal[i] == ' ') message += " SPACE";
                    else message += " " + illegal[i];
                }
                validationText.SetText(message);
            }
        }

        if (passed) validationText.SetText("");

        validationButton.interactable = passed;
    }

    /// <summary>
    /// Replaces the field text with the clipboard contents.
    /// </summary>
    public void PasteSeed()
    {
        field.text = GUIUtility.systemCopyBuffer;
    }

    public void SetSeed()
    {
        NoiseManager.appliedSeed = field.text;
    }
}
