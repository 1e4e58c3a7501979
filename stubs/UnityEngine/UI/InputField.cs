// Stand-in for the Unity engine (host program): UnityEngine.UI.InputField — text, validation, limits, focus and edit events; no on-screen keyboard.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Setting text validates it (onValidateInput per character, characterLimit, no newlines on
    /// a single line), shows it on textComponent (asterisks for a password), shows the
    /// placeholder while empty, and fires onValueChanged when it changed. Selecting or clicking
    /// the field focuses it; deselecting ends the edit and fires onEndEdit. No keyboard is
    /// opened, so m_Keyboard stays null and typing happens only through text.
    /// </summary>
    public partial class InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        protected TouchScreenKeyboard m_Keyboard;

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private bool m_HideMobileInput = false;
        [SerializeField] private int m_CharacterLimit = 0;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private OnValidateInput m_OnValidateInput;
        [SerializeField] protected string m_Text = string.Empty;

        protected int m_CaretPosition = 0;
        protected int m_CaretSelectPosition = 0;

        private bool m_AllowInput = false;
        private bool m_WasCanceled = false;
        private string m_OriginalText = "";

        protected InputField() { }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (this.text == value)
                    return;
                if (value == null)
                    value = "";
                value = value.Replace("\0", string.Empty);
                if (m_LineType == LineType.SingleLine)
                    value = value.Replace("\n", "").Replace("\t", "");

                if (onValidateInput != null)
                {
                    m_Text = "";
                    int charactersToCheck = characterLimit > 0 ? Math.Min(characterLimit, value.Length) : value.Length;
                    for (int i = 0; i < charactersToCheck; ++i)
                    {
                        char c = onValidateInput(m_Text, m_Text.Length, value[i]);
                        if (c != 0)
                            m_Text += c;
                    }
                }
                else
                {
                    m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
                }

                if (m_Keyboard != null)
                    m_Keyboard.text = m_Text;

                ClampPositions();
                SendOnValueChanged();
                UpdateLabel();
            }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public bool wasCanceled
        {
            get { return m_WasCanceled; }
        }

        public Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                if (SetPropertyUtility.SetClass(ref m_TextComponent, value))
                    UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set
            {
                if (SetPropertyUtility.SetClass(ref m_Placeholder, value))
                    UpdateLabel();
            }
        }

        public bool shouldHideMobileInput
        {
            get { return m_HideMobileInput; }
            set { m_HideMobileInput = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public OnValidateInput onValidateInput
        {
            get { return m_OnValidateInput; }
            set { m_OnValidateInput = value; }
        }

        /// <summary>0 means no limit; a new limit cuts the current text.</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_CharacterLimit, Math.Max(0, value)) && m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                    text = m_Text.Substring(0, m_CharacterLimit);
            }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set { m_LineType = value; }
        }

        public InputType inputType
        {
            get { return m_InputType; }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_InputType, value))
                    UpdateLabel();
            }
        }

        public TouchScreenKeyboardType keyboardType
        {
            get { return m_KeyboardType; }
            set { m_KeyboardType = value; }
        }

        public int caretPosition
        {
            get { return m_CaretSelectPosition; }
            set
            {
                selectionAnchorPosition = value;
                selectionFocusPosition = value;
            }
        }

        public int selectionAnchorPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public int selectionFocusPosition
        {
            get { return m_CaretSelectPosition; }
            set { m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        private void ClampPositions()
        {
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            m_CaretSelectPosition = Mathf.Clamp(m_CaretSelectPosition, 0, m_Text.Length);
        }

        /// <summary>
        /// Prefabs here can't set references, so missing ones are taken from the children that
        /// Unity's stock input field has: "Text" and "Placeholder".
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (m_TextComponent == null)
            {
                var t = transform.Find("Text");
                if (t != null)
                    m_TextComponent = t.GetComponent<Text>();
            }
            if (m_Placeholder == null)
            {
                var t = transform.Find("Placeholder");
                if (t != null)
                    m_Placeholder = t.GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null)
                m_Text = string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public void MoveTextEnd(bool shift)
        {
            int position = m_Text.Length;
            if (shift)
            {
                selectionFocusPosition = position;
            }
            else
            {
                selectionAnchorPosition = position;
                selectionFocusPosition = position;
            }
        }

        protected virtual void LateUpdate()
        {
            if (!isFocused || m_Keyboard == null)
                return;

            if (m_Keyboard.text != m_Text)
                text = m_Keyboard.text;

            if (m_Keyboard.done)
            {
                if (m_Keyboard.wasCanceled)
                    m_WasCanceled = true;
                OnDeselect(null);
            }
        }

        protected void SendOnValueChanged()
        {
            if (onValueChanged != null)
                onValueChanged.Invoke(text);
        }

        protected void SendOnSubmit()
        {
            if (onEndEdit != null)
                onEndEdit.Invoke(m_Text);
        }

        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                string shown = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
                m_TextComponent.text = shown;
            }
            if (m_Placeholder != null)
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        /// <summary>Starts editing: selects the field and remembers the text a cancel goes back to.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_AllowInput)
                return;

            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting)
                es.SetSelectedGameObject(gameObject);

            // This takes effect at once in this stub. Unity only flags the field here, activates
            // it on the next LateUpdate, and first requires a text component with a font.
            m_AllowInput = true;
            m_OriginalText = text;
            m_WasCanceled = false;
            UpdateLabel();
        }

        /// <summary>Ends editing (restoring the old text if it was cancelled) and fires onEndEdit.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
                return;

            m_AllowInput = false;

            if (m_TextComponent != null && IsInteractable())
            {
                if (m_WasCanceled)
                    text = m_OriginalText;

                if (m_Keyboard != null)
                {
                    m_Keyboard.active = false;
                    m_Keyboard = null;
                }

                m_CaretPosition = m_CaretSelectPosition = 0;
            }

            SendOnSubmit();
            UpdateLabel();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            base.OnPointerDown(eventData);
            // Unity also moves the caret to the clicked character here; this stub leaves the caret
            // where it was.
            if (!isFocused)
                ActivateInputField();
            eventData.Use();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            ActivateInputField();
        }

        /// <summary>
        /// This is empty in this stub. Unity reads queued key events here to edit the text, so keys
        /// pressed while the field is focused never change it here.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            if (!isFocused)
                ActivateInputField();
        }
    }
}
