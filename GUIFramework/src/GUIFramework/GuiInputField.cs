/*
 * Extends the TextMesh Pro input field so gamepad users in Steam Big Picture enter text through
 * Steam's gamepad text input. Outside Big Picture it keeps the base field's behavior but switches
 * EventSystem navigation events off while typing and back on after a submit, on loss of focus, on
 * disable and on destroy. ActivateInputField, OnSubmit, OnPointerClick and a press of A in Update
 * all lead to OpenKeyboard and then OpenSteamKeyboard. Steam later reports the dismissal to
 * OnSteamTextInputDismissed, which filters the typed text into the field and raises onValueChanged
 * and OnInputSubmit. _usesGamepad and _virtualKeyboardOpen are static, so every instance shares
 * them.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Steamworks;

namespace GUIFramework
{
    [Serializable]
    public class OnInputSubmitEvent : UnityEvent<string> {}

    public class GuiInputField : TMP_InputField
    {
        /// <summary>
        /// Identity by default; it can be replaced to turn VirtualKeyboardTitle's key into the text
        /// shown as the Steam keyboard's title.
        /// </summary>
        static public System.Func<string, string> Localize = delegate (string key) {
            return key;
        };

        [HideInInspector]
        [Tooltip("Loca id for the title of the virtual keyboard")]
        public string VirtualKeyboardTitle = "$chat_entertext";

        [HideInInspector]
        [Tooltip("Set to automatically open the virtual keyboard when ActivateInputField() is called")]
        public bool VirtualKeyboardOnActivate = false;

        [HideInInspector]
        [Tooltip("Shows the caret even if user is using a gamepad. ATTENTION: this will result in a focus loss of the UI navigation!")]
        public bool CaretOnGamepadUsage = false;

        [HideInInspector]
        [Tooltip("Fires when the input field reports a submit event")]
        public OnInputSubmitEvent OnInputSubmit = new OnInputSubmitEvent();

        /// <summary>
        /// Shared by all fields; it is set in Start and again on each input layout change, and
        /// Update and ToggleEventSystemNavigation read it.
        /// </summary>
        private static bool _usesGamepad = false;

        private static bool _virtualKeyboardOpen = false;
        public static bool VirtualKeyboardOpen => _virtualKeyboardOpen;

        /// <summary>
        /// For a Steam keyboard request this reports Open, then Submit or Cancel, then Close.
        /// </summary>
        public Action<VirtualKeyboardState> VirtualKeyboardStateChange;

        protected override void Awake() {
            base.Awake();

            // Keeps the base field from showing a platform soft keyboard, so the on-screen
            // keyboard comes only from the Steam path below.
            shouldHideSoftKeyboard = true;
        }

        protected override void Start() {
            base.Start();

            _usesGamepad = ZInput.GamepadActive;
            // ZInput's event is static, so the OnDestroy unsubscribe is needed to stop it calling
            // into a destroyed field.
            ZInput.OnInputLayoutChanged += OnInputLayoutChanged;
            onSubmit.AddListener(onInputSubmit);
            onDeselect.AddListener(onFocusLoss);
        }
        protected override void OnDestroy() {
            ZInput.OnInputLayoutChanged -= OnInputLayoutChanged;
            onSubmit.RemoveListener(onInputSubmit);
            onDeselect.RemoveListener(onFocusLoss);

            // Restores navigation so a field destroyed while typing does not leave the whole UI
            // without navigation events.
            ToggleEventSystemNavigation(true);
        }
        protected override void OnDisable() {
            ToggleEventSystemNavigation(true);

            base.OnDisable();
        }

        private void OnInputLayoutChanged() {
            _usesGamepad = ZInput.IsGamepadActive();
        }

        /// <summary>
        /// Navigation is restored only if the field still has focus; the text is always forwarded
        /// to OnInputSubmit.
        /// </summary>
        private void onInputSubmit(string text) {
            if (isFocused) {
                ToggleEventSystemNavigation(true);
            }
            OnInputSubmit?.Invoke(text);
        }

        private void onFocusLoss(string text) {
            ToggleEventSystemNavigation(true);
        }

        private static void UpdateVirtualKeyboardState(bool open)
        {
            _virtualKeyboardOpen = open;
            ZInput.VirtualKeyboardOpen = _virtualKeyboardOpen;
        }

        private bool VirtualKeyboardAvailable()
        {
            return SteamUtils.IsSteamInBigPictureMode();
        }

        private void Update()
        {
            // Only gamepad users outside the editor get the caret handling and A-button opening
            // below.
            if(!_usesGamepad || Application.isEditor)
                return;

            if (CaretOnGamepadUsage)
            {
                if (VirtualKeyboardAvailable())
                {
                    // always show caret in Big Picture mode
                    caretPosition = text.Length;
                    if (selectionStringAnchorPosition != selectionStringFocusPosition)
                    {
                        selectionStringAnchorPosition = caretPosition;
                        selectionStringFocusPosition = caretPosition;
                    }
                }

                if (currentSelectionState == SelectionState.Selected)
                {
                    // A on a selected field opens the keyboard; without Big Picture, OpenKeyboard
                    // falls back to ActivateInputField.
                    if (ZInput.GetButtonUp("JoyButtonA"))
                    {
                        OpenKeyboard();
                    }
                }
            }
        }

        /// <summary>
        /// Declared without override, so it hides the base method: callers that hold a
        /// TMP_InputField reference reach the base version, not this one.
        /// </summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || m_TextComponent.font == null || !IsActive() || !IsInteractable())
            {
                ToggleEventSystemNavigation(true);
                return;
            }

            // Turns navigation off only for mouse-and-keyboard users outside Big Picture; see
            // ToggleEventSystemNavigation.
            ToggleEventSystemNavigation(false);
            if (!VirtualKeyboardAvailable()) {
                base.ActivateInputField();
                return;
            }

            // In Big Picture the Steam keyboard opens only when VirtualKeyboardOnActivate is set,
            // and base activation runs first only when a gamepad user should see the caret.
            if (VirtualKeyboardOnActivate)
            {
                if(_usesGamepad && CaretOnGamepadUsage)
                    base.ActivateInputField();

                Select();
                OpenKeyboard();
            }
            else
            {
                base.ActivateInputField();
            }
        }

        /// <summary>
        /// Outside Big Picture this acts like the base submit, except that a null eventData is
        /// logged instead of passed on.
        /// </summary>
        public override void OnSubmit(BaseEventData eventData)
        {
            if (!isFocused) {
                ToggleEventSystemNavigation(false);
            }

            if (!VirtualKeyboardAvailable()) {
                if (eventData != null) {
                    base.OnSubmit(eventData);
                } else {
                    Debug.Log("TMP_Input can't handle null eventData in curren package. Can be ignored atm though.");
                }
                return;
            }

            // we want to prevent base.OnSubmit(eventData) from being called since it would just activate the soft keyboard
            if (!_virtualKeyboardOpen && !OpenKeyboard())
            {
                // Reached only when no Steam keyboard was open and opening one failed, for example
                // while another request is pending; while a keyboard is open the submit is
                // ignored.
                if (eventData != null) {
                    base.OnSubmit(eventData);
                } else {
                    Debug.Log("TMP_Input can't handle null eventData in curren package. Can be ignored atm though.");
                }
            }
        }

        /// <summary>
        /// Navigation is switched off first when selecting will activate the field. base.OnSelect
        /// then runs with the component disabled, and afterwards both the enabled flag and the
        /// EventSystem's navigation flag are put back to what they were before that call.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            if (shouldActivateOnSelect) {
                ToggleEventSystemNavigation(false);
            }

            bool originalSelectedState = EventSystem.current == null || EventSystem.current.sendNavigationEvents;
            bool originalEnabledState = enabled;

            enabled = false;
            base.OnSelect(eventData);
            enabled = originalEnabledState;

            if (EventSystem.current != null) {
                EventSystem.current.sendNavigationEvents = originalSelectedState;
            }
        }

        /// <summary>
        /// Unlike ActivateInputField, an unusable field ignores the click without touching
        /// navigation.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (m_TextComponent == null || m_TextComponent.font == null || !IsActive() || !IsInteractable())
                return;

            ToggleEventSystemNavigation(false);
            if (!VirtualKeyboardAvailable()) {
                base.OnPointerClick(eventData);
                return;
            }

            // we want to prevent base.OnPointerClick(eventData) from being called since it would just activate the soft keyboard
            if(!_virtualKeyboardOpen && !OpenKeyboard())
                base.OnPointerClick(eventData);
        }

        /// <summary>
        /// Nothing happens on console platforms or without an EventSystem. Enabling always turns
        /// navigation on, while disabling does so only for mouse-and-keyboard users outside Big
        /// Picture, so gamepad users keep navigation while typing.
        /// </summary>
        public void ToggleEventSystemNavigation(bool shouldEnable) {
            if (Application.isConsolePlatform || EventSystem.current == null) {
                return;
            }

            if (shouldEnable && !EventSystem.current.sendNavigationEvents) {
                EventSystem.current.sendNavigationEvents = true;
                return;
            }

            if (shouldEnable) {
                return;
            }

            if (!_usesGamepad && !VirtualKeyboardAvailable() && EventSystem.current.sendNavigationEvents) {
                EventSystem.current.sendNavigationEvents = false;
            }
        }

        /// <summary>
        /// True while an IME composition is in progress on an editable field.
        /// </summary>
        public bool IsCompositionActive() {
            return ZInput.CompositionLength > 0 && !readOnly;
        }

        private string GetInputTitle()
        {
            // A localized result wrapped in square brackets, for example "[x]", is treated like an
            // empty one.
            string inputTitle = Localize(VirtualKeyboardTitle);

            // set a default title, if no title defined
            if (string.IsNullOrEmpty(inputTitle) || (inputTitle.StartsWith("[") && inputTitle.EndsWith("]")))
                inputTitle = Localize("$chat_entertext");

            return inputTitle;
        }

        /// <summary>
        /// The fallback always reports success, so callers do not then run the base submit or
        /// click.
        /// </summary>
        private bool OpenKeyboard() {
            if (VirtualKeyboardAvailable()) {
                return OpenVirtualKeyboard();
            } else {
                ActivateInputField();
                return true;
            }
        }

        private bool OpenVirtualKeyboard() {
            return OpenSteamKeyboard();
        }

        private void OnVirtualKeyboardTextSubmitted(string resultText)
        {
            ValidateVirtualKeyboardText(resultText);
            VirtualKeyboardStateChange?.Invoke(VirtualKeyboardState.Submit);
        }

        private void OnVirtualKeyboardClosed(bool shownSuccessfully)
        {
            VirtualKeyboardStateChange?.Invoke(VirtualKeyboardState.Close);
            UpdateVirtualKeyboardState(false);
        }

        private bool _waitingForCallback = false;
        private Callback<GamepadTextInputDismissed_t> _gamepadTextInputDismissed;

        /// <summary>
        /// Only one Steam request may be pending per field. Password fields get Steam's password
        /// mode, and input is single-line and prefilled with the current text. A characterLimit of
        /// 0 sends int.MaxValue (2147483647), which means no limit.
        /// </summary>
        private bool OpenSteamKeyboard() {
            if (_waitingForCallback) {
                Debug.LogError("Another steam game pad input is still pending. Didn't open the keyboard for the current request...");
                return false;
            }

            if (!SteamUtils.IsSteamInBigPictureMode())
                return false;

            EGamepadTextInputMode textInputType;
            switch(contentType)
            {
                case ContentType.Password:
                    textInputType = EGamepadTextInputMode.k_EGamepadTextInputModePassword;
                    break;

                default:
                    textInputType = EGamepadTextInputMode.k_EGamepadTextInputModeNormal;
                    break;
            }

            var result = SteamUtils.ShowGamepadTextInput(textInputType,
                                        EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine,
                                        GetInputTitle(),
                                        Convert.ToUInt32(characterLimit > 0 ? characterLimit : int.MaxValue),
                                        text);

            if(!result)
                return false;


            _waitingForCallback = true;

            // The callback is created once per field and reused for later requests.
            if(_gamepadTextInputDismissed == null)
                _gamepadTextInputDismissed = Callback<GamepadTextInputDismissed_t>.Create(OnSteamTextInputDismissed);

            VirtualKeyboardStateChange?.Invoke(VirtualKeyboardState.Open);
            UpdateVirtualKeyboardState(true);

            return true;
        }

        /// <summary>
        /// The shared open flag is cleared before the pending check, because a field that did not
        /// make the request stops at that check.
        /// </summary>
        private void OnSteamTextInputDismissed(GamepadTextInputDismissed_t pCallback)
        {
            UpdateVirtualKeyboardState(false);

            if(!_waitingForCallback)
                return;

            if(pCallback.m_bSubmitted)
            {
                SteamUtils.GetEnteredGamepadTextInput(out string enteredInput, pCallback.m_unSubmittedText + 1); //plus null terminator
                ValidateVirtualKeyboardText(enteredInput);
                VirtualKeyboardStateChange?.Invoke(VirtualKeyboardState.Submit);
            } else {
                VirtualKeyboardStateChange?.Invoke(VirtualKeyboardState.Cancel);
            }

            // Close always follows Submit or Cancel, and the pending flag is cleared last so that
            // a new request can open.
            VirtualKeyboardStateChange?.Invoke(VirtualKeyboardState.Close);
            _waitingForCallback = false;
        }

        /// <summary>
        /// Rebuilds the text one character at a time. onValidateInput takes priority over
        /// characterValidation, and a character mapped to 0 is dropped. With no validation, "a\rb"
        /// becomes "a\nb". It then updates the label and raises onValueChanged and OnInputSubmit.
        /// </summary>
        private void ValidateVirtualKeyboardText(string text)
        {
            m_Text = "";

            foreach (char c in text.ToCharArray())
            {
                char updatedChar = c;

                // convert carriage return and end-of-text to new line
                if (updatedChar == '\r' || updatedChar == 3)
                    updatedChar = '\n';

                if (onValidateInput != null)
                    updatedChar = onValidateInput(m_Text, m_Text.Length, updatedChar);
                else if (characterValidation != CharacterValidation.None)
                    updatedChar = Validate(m_Text, m_Text.Length, updatedChar);

                if (updatedChar != 0)
                    m_Text += updatedChar;
            }

            UpdateLabel();
            onValueChanged?.Invoke(m_Text);
            OnInputSubmit?.Invoke(m_Text);
        }
    }

    /// <summary>
    /// For one Steam request, Open comes first, then Submit or Cancel, then Close.
    /// </summary>
    public enum VirtualKeyboardState
    {
        Open,
        Submit,
        Cancel,
        Close,
    }
}
