// Stand-in for Unity UI (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI): events, selection, buttons, sliders, graphics.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        // Invokes a copy, so a listener may add or remove listeners.
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    /// <summary>
    /// Empty and argument-free here; Unity's PointerEventData is built with an EventSystem and
    /// carries the pointer's position and button.
    /// </summary>
    public class PointerEventData { }

    // Keeps which GameObject has the UI focus. The last enabled EventSystem is the current one.
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void OnEnable() => current = this;
        /// <summary>
        /// Here disabling the current one leaves none, while Unity keeps every enabled EventSystem,
        /// makes the first one current and falls back to the next when it is disabled.
        /// </summary>
        void OnDisable() { if (ReferenceEquals(current, this)) current = null; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // False when this or an enabled CanvasGroup above it (up to one that ignores its parents) is not interactable.
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        /// <summary>
        /// Get-only here; Unity's Button.onClick is a settable ButtonClickedEvent.
        /// </summary>
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : Selectable
    {
        float min, max = 1, current;
        bool whole;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        // Changing the range or wholeNumbers re-applies the value, as in Unity.
        public float minValue { get => min; set { min = value; Set(current); } }
        public float maxValue { get => max; set { max = value; Set(current); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current); } }
        public float value { get => current; set => Set(value); }

        void Set(float v)
        {
            v = Math.Clamp(v, Math.Min(min, max), Math.Max(min, max));
            if (whole) v = MathF.Round(v);
            if (v == current) return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public float fillAmount { get; set; } = 1;
    }
}
