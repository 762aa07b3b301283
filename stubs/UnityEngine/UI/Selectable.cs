// Part of the stand-in for the Unity engine: UI controls (Selectable, Button, InputField, Dropdown, Scrollbar, ScrollRect).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
    }

    // Takes pointer down/up/enter/exit for its object (in the engine these drive its colour transitions).
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white };
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Only the component's own interactable flag is checked. Unity's Button also ignores the
        /// click when an enclosing CanvasGroup is not interactable.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        string m_text = "";
        // As in the engine, the field shows its text in its text component (an editor-set child Text).
        public string text { get => m_text; set { m_text = value ?? ""; if (textComponent != null) textComponent.text = m_text; } }
        public Text textComponent { get; set; }
        public bool readOnly { get; set; }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        int m_value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public int value
        {
            get => m_value;
            set { if (options.Count > 0) m_value = Mathf.Clamp(value, 0, options.Count - 1); }
        }
    }

    public class Scrollbar : Selectable
    {
        float m_value;
        public float value { get => m_value; set => m_value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// The value is only stored here, whereas in Unity setting it moves the content.
        /// </summary>
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition = new Vector2(normalizedPosition.x, value); }
    }
}
