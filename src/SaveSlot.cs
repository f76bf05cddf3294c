/*
 * One save slot button on the menu, whose press and label depend on its mode. In load mode it
 * opens an existing save. In overwrite mode the first press selects it and shows a confirmation,
 * and a second press while it is still selected deletes the save and starts the world in that
 * slot. Update cancels the confirmation once selection moves elsewhere. CheckActive sets
 * interactability and fills the label with the slot number, play time and a saved colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SaveSlot : MonoBehaviour
{
    public SaveSlotMode mode;
    public int saveSlot;
    public Button button;
    public TextMeshProUGUI textMesh;
    public GameObject overwriteConfirmation;
    public Color[] colors;

    /// <summary>
    /// True between the first and second overwrite presses.
    /// </summary>
    private bool active;

    void Update()
    {
        if (active && MenuManager.instance.eventSystem.currentSelectedGameObject != gameObject)
        {
            active = false;
            overwriteConfirmation.SetActive(false);
        }
    }

    public void Pressed()
    {
        switch(mode)
        {
            case SaveSlotMode.load:
                {
                    // Pressing an empty slot in load mode does nothing.
                    if (ES3.KeyExists("Slot" + saveSlot))
                    {
                        NoiseManager.appliedSeed = "";
                        SaveManager.saveSlot = saveSlot;
                        MenuManager.instance.GotoWorld();
                    }
                    break;
                }
            case SaveSlotMode.overwrite:
                {
                    if (active)
                    {
                        active = false;
                        overwriteConfirmation.SetActive(false);
                        // Removes the stored save before entering the world in this slot.
                        ES3.DeleteKey("Slot" + saveSlot);
                        NoiseManager.appliedSeed = "";
                        SaveManager.saveSlot = saveSlot;
                        MenuManager.instance.GotoWorld();
                    }
                    else
                    {
                        active = true;
                        // Selecting itself lets Update cancel the confirmation when focus leaves.
                        MenuManager.instance.eventSystem.SetSelectedGameObject(gameObject);
                        overwriteConfirmation.SetActive(true);
                    }

                    break;
                }
        }
    }

    public void CheckActive()
    {
        switch(mode)
        {
            case SaveSlotMode.load:
                {
                    button.interactable = ES3.KeyExists("Slot" + saveSlot);
                    break;
                }
            case SaveSlotMode.save:
                {
                    button.interactable = true;
                    break;
                }
            case SaveSlotMode.overwrite:
                {
                    button.interactable = ES3.KeyExists("Slot" + saveSlot);
                    break;
                }
        }

        if (ES3.KeyExists("Slot" + saveSlot))
        {
            SaveState state = ES3.Load<SaveState>("Slot" + saveSlot);
            // Shows the 1-based slot and play time with two-digit minutes, e.g. slot 0 at 3 h 5
            // min reads "Save 1   3:05".
            textMesh.SetText("<size=22>Save " + (saveSlot + 1) + "   " + state.hoursPlayed + ":" + state.minutesPlayed.ToString("D2"));
            Debug.Log(state.favColor);
            // Colour names map to colors indices 0 to 8 in this order; any other name gives white.
            if (state.favColor.Equals("red")) textMesh.color = colors[0];
            else if (state.favColor.Equals("yellow")) textMesh.color = colors[1];
            else if (state.favColor.Equals("green")) textMesh.color = colors[2];
            else if (state.favColor.Equals("cyan")) textMesh.color = colors[3];
            else if (state.favColor.Equals("blue")) textMesh.color = colors[4];
            else if (state.favColor.Equals("purple")) textMesh.color = colors[5];
            else if (state.favColor.Equals("pink")) textMesh.color = colors[6];
            else if (state.favColor.Equals("orange")) textMesh.color = colors[7];
            else if (state.favColor.Equals("peach")) textMesh.color = colors[8];
            else textMesh.color = Color.white;
        }
        else textMesh.SetText("<size=18><i>EMPTY");
    }

    public void SetMode(SaveSlotMode mode)
    {
        this.mode = mode;
        // Leaving overwrite mode cancels any pending confirmation.
        if (mode != SaveSlotMode.overwrite)
        {
            active = false;
            overwriteConfirmation.SetActive(false);
        }
    }
}
