/*
 * Marks the selected rating option by switching its option objects on and off.
 */
using UnityEngine;

public class RatingButton : MonoBehaviour
{
    public int selection = 1;
    public GameObject[] options;

    void Awake()
    {
        UpdateSelection();
    }

    public void SetSelection(int selection)
    {
        this.selection = selection;
        UpdateSelection();
    }

    public void UpdateSelection()
    {
        for (int i = 0; i < options.Length; i++)
        {
            // With 6 options and selection 1, objects 0 and 2 in the first half and object 4 in
            // the second are active.
            options[i].SetActive(i < options.Length / 2 ? i != selection : i == selection + options.Length/2);
        }
    }
}
