// Stand-in for the Unity engine's UI: widgets that hold their values; the host clicks buttons.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        [System.NonSerialized] readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
        public void RemoveAllListeners() { m_listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        [System.NonSerialized] readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_listeners.Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine
{
    /// <summary>A transform of the UI, placed by its anchored position.</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta { get; set; }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        /// <summary>The layout is always up to date here.</summary>
        public static void ForceUpdateCanvases() { }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }

    public class BaseInputModule : Behaviour { }

    public class StandaloneInputModule : BaseInputModule { }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public enum InputButton { Left, Right, Middle }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public bool dragging { get; set; }
        public Vector2 delta { get; set; }
        public bool eligibleForClick { get; set; }
    }

    /// <summary>Told when the player clicks it (the host's "tap").</summary>
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    /// <summary>
    /// A scroll view over its content: a normalized position of 0 shows the content's left (bottom)
    /// edge, 1 its right (top) edge, and the content moves to match (its size, scaled, against the
    /// scroll rect's own size). It starts at the centre.
    /// </summary>
    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        float m_horizontal = 0.5f, m_vertical = 0.5f;

        public float horizontalNormalizedPosition { get { return m_horizontal; } set { m_horizontal = value; Scroll(); } }
        public float verticalNormalizedPosition { get { return m_vertical; } set { m_vertical = value; Scroll(); } }
        public Vector2 velocity { get; set; }

        void Scroll()
        {
            if (content == null) return;
            Vector2 view = transform is RectTransform rect ? rect.sizeDelta : Vector2.zero;
            Vector2 size = content.sizeDelta * content.localScale.x;
            content.anchoredPosition = new Vector2(-(size.x - view.x) * (m_horizontal - 0.5f), -(size.y - view.y) * (m_vertical - 0.5f));
        }

        public void OnEndDrag(EventSystems.PointerEventData eventData) { velocity = Vector2.zero; }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        public bool interactable { get; set; } = true;

        /// <summary>Host: the player clicks the button; nothing happens unless it is active, enabled and interactable.</summary>
        public bool HostClick()
        {
            if (!isActiveAndEnabled || !interactable) return false;
            onClick.Invoke();
            return true;
        }
    }

    public class Toggle : Behaviour
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_isOn;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        /// <summary>A change is announced to onValueChanged, as the player's click would.</summary>
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value) return;
                m_isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Host: the player clicks the toggle.</summary>
        public bool HostClick()
        {
            if (!isActiveAndEnabled) return false;
            isOn = !isOn;
            return true;
        }
    }
}
