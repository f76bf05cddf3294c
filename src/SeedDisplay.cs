/*
 * Shows a seed behind a label prefix and copies the bare seed to the system clipboard on request.
 */
using UnityEngine;
using TMPro;

public class SeedDisplay : MonoBehaviour
{
    public TextMeshProUGUI seedText;
    public Animator copyAnimator;
    public string seed;

    /// <summary>
    /// Clears the UI selection afterwards so the copy button does not keep focus.
    /// </summary>
    public void Copy()
    {
        copyAnimator.SetTrigger("Copy");
        GUIUtility.systemCopyBuffer = seed;
        UtilsManager.instance.eventSystem.SetSelectedGameObject(null);
    }

    public void SetText(string text)
    {
        seed = text;
        seedText.SetText("Seed: " + text);
    }
}
