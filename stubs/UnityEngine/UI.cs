// Stand-in for the Unity engine's UI (UnityEngine.UI, EventSystems, Events) and TextMesh Pro:
// selection, focus, typing and submit are kept as state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum KeyCode { None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, E = 101, S = 115, W = 119, UpArrow = 273, DownArrow, RightArrow, LeftArrow, LeftShift = 304, LeftControl = 306 }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class Tooltip : Attribute { public Tooltip(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

}

namespace UnityEngine.Events
{
    /// <summary>Listeners added from code are not copied: an instantiated copy's event starts with none.</summary>
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<Action> m_listeners = new List<Action>();
        public void AddListener(Action call) => m_listeners.Add(call);
        public void RemoveListener(Action call) => m_listeners.Remove(call);
        public void RemoveAllListeners() => m_listeners.Clear();
        public void Invoke() { foreach (var l in m_listeners.ToList()) l(); }
    }

    public class UnityEvent<T> : UnityEventBase
    {
        readonly List<Action<T>> m_listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => m_listeners.Add(call);
        public void RemoveListener(Action<T> call) => m_listeners.Remove(call);
        public void RemoveAllListeners() => m_listeners.Clear();
        public void Invoke(T arg) { foreach (var l in m_listeners.ToList()) l(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir { get; set; }
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable() { current = this; }

        /// <summary>Moves the selection, telling the old selectable it lost it and the new one it has it.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            // Only Selectable components are told here; Unity's EventSystem sends the deselect and
            // select events to every handler on the objects, and refuses with an error a call made
            // while a selection change is under way, which this stub does not.
            if (old) foreach (var s in old.GetComponents<UI.Selectable>()) s.OnDeselect(new BaseEventData(this));
            if (selected) foreach (var s in selected.GetComponents<UI.Selectable>()) s.OnSelect(new BaseEventData(this));
        }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        public bool interactable { get; set; } = true;
        /// <summary>
        /// Only the flag counts here; Unity also refuses interaction when an enclosing CanvasGroup
        /// does.
        /// </summary>
        public virtual bool IsInteractable() => interactable;

        /// <summary>
        /// Highlighted and Pressed never occur in this stub, since no pointer state is kept.
        /// </summary>
        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled :
            EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject ? SelectionState.Selected : SelectionState.Normal;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Does nothing here; Unity's Selectable moves the selection to the neighbouring selectable
        /// in that direction.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable { }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float m_value;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public virtual float value
        {
            get => m_value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_value) return;
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }
        protected virtual void Update() { }

        /// <summary>A left-to-right slider: Left and Right step a tenth of its range; Up and Down move the selection.</summary>
        public override void OnMove(AxisEventData eventData)
        {
            // Steps even when the slider is inactive or not interactable, and treats every slider
            // as horizontal; Unity passes the move on to navigation when the slider is inactive or
            // not interactable.
            if (eventData.moveDir == MoveDirection.Left) value -= (maxValue - minValue) * 0.1f;
            else if (eventData.moveDir == MoveDirection.Right) value += (maxValue - minValue) * 0.1f;
            else base.OnMove(eventData);
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// Stored unclamped, unlike Unity's Scrollbar, which keeps its value between 0 and 1.
        /// </summary>
        public float value { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_FontAsset : Object { }

    public class TMP_Text : UIBehaviour
    {
        public virtual string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public Color color { get; set; } = Color.white;
        public float fontSize { get; set; } = 36f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        protected internal class DropdownItem : MonoBehaviour
        {
            public TMP_Text text { get; set; }
        }

        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        GameObject m_Dropdown;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        /// <summary>
        /// Setting it raises no onValueChanged and refreshes nothing, unlike Unity's TMP_Dropdown.
        /// </summary>
        public int value { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded => m_Dropdown != null;

        /// <summary>Opens the list: a child with a scrollbar and one item per option, the current one selected.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || IsExpanded) return;
            m_Dropdown = new GameObject("Dropdown List", typeof(Scrollbar));
            m_Dropdown.transform.SetParent(transform, false);
            for (int i = 0; i < options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + options[i].text, typeof(DropdownItem), typeof(Toggle));
                item.transform.SetParent(m_Dropdown.transform, false);
                if (i == value && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(item);
            }
        }

        public void Hide()
        {
            if (!IsExpanded) return;
            // The list is destroyed at once; Unity fades it out and destroys it after a short
            // delay.
            Object.DestroyImmediate(m_Dropdown);
            m_Dropdown = null;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        protected string m_Text = "";
        protected TMP_Text m_TextComponent;
        bool m_isFocused;

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused => m_isFocused;
        public int caretPosition { get; set; }
        public int selectionStringAnchorPosition { get; set; }
        public int selectionStringFocusPosition { get; set; }
        public bool shouldHideSoftKeyboard { get; set; }
        public bool shouldActivateOnSelect { get; set; } = true;

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                m_Text = value ?? "";
                UpdateLabel();
                onValueChanged.Invoke(m_Text);
            }
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = contentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
        }

        /// <summary>Checks one typed character against characterValidation; 0 refuses it.</summary>
        protected virtual char Validate(string text, int pos, char ch)
        {
            switch (characterValidation)
            {
                case CharacterValidation.Digit: case CharacterValidation.Integer: return char.IsDigit(ch) || ch == '-' && pos == 0 ? ch : '\0';
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : '\0';
                case CharacterValidation.Name: return char.IsLetter(ch) || ch == ' ' ? ch : '\0';
                // Decimal, EmailAddress, Regex and CustomValidator fall through here and accept
                // any character, whereas Unity filters them.
                default: return ch;
            }
        }

        public void ActivateInputField()
        {
            if (m_TextComponent == null || m_TextComponent.font == null || !IsActive() || !IsInteractable()) return;
            m_isFocused = true;
            caretPosition = m_Text.Length;
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable() && !isFocused) ActivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (shouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            m_isFocused = false;
            onDeselect.Invoke(m_Text);
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();

        /// <summary>The user types into the focused field; Return submits it.</summary>
        public void Type(string input)
        {
            foreach (var c in input)
            {
                if (!m_isFocused) return;
                if (c == '\n' || c == '\r')
                {
                    onSubmit.Invoke(m_Text);
                    m_isFocused = false;
                    continue;
                }
                if (readOnly || characterLimit > 0 && m_Text.Length >= characterLimit) continue;
                var ch = onValidateInput != null ? onValidateInput(m_Text, m_Text.Length, c) : Validate(m_Text, m_Text.Length, c);
                if (ch != 0) text = m_Text + ch;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }
}
