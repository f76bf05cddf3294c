/*
 * Keeps mouseOver true while the pointer is over this UI element, using the event system's enter
 * and exit callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseOverTester : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public bool mouseOver;

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;
    }
}
