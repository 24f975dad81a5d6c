using System.Collections.Generic;
using System.Linq;
using GUIFramework;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ControlTests
{
    readonly EventSystem m_events;
    readonly List<string> m_errors = new List<string>();

    public ControlTests()
    {
        // Clears the scene so objects from an earlier test, including its event system, cannot
        // answer finds or take the selection.
        foreach (var t in Object.FindObjectsOfType<Transform>()) Object.DestroyImmediate(t.gameObject);
        ZInput.instance?.Reset();
        ZInput.SetGamepadActive(false);
        SteamHost.BigPictureMode = false;
        SteamHost.RefuseGamepadTextInput = false;
        // A Steam text request left open by an earlier test is dismissed and its callback run, so
        // the next request is not refused as still pending.
        if (SteamHost.GamepadTextInput != null) { SteamHost.DismissGamepadTextInput(false); SteamAPI.RunCallbacks(); }
        m_events = new GameObject("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>();
        new GameObject("Menu", typeof(GuiElements), typeof(GuiButton), typeof(GuiToggle), typeof(GuiStepper));
        // Only errors are kept, so tests can look in m_errors for one expected message.
        Application.logMessageReceived += (message, _, type) => { if (type == LogType.Error) m_errors.Add(message); };
    }

    static T Make<T>() where T : Component => new GameObject(typeof(T).Name, typeof(T)).GetComponent<T>();
    AxisEventData Move(MoveDirection dir) => new AxisEventData(m_events) { moveDir = dir };

    GuiInputField Field()
    {
        var field = Make<GuiInputField>();
        field.textComponent = Make<TextMeshProUGUI>();
        field.textComponent.font = new TMP_FontAsset();
        // A frame runs so the field's start-up code has run before the test uses it; the font is
        // set because the stub's ActivateInputField returns without focusing when the text
        // component or its font is missing.
        EngineLoop.Frame();
        return field;
    }

    [Fact]
    public void DropdownReportsOpenCloseAndScrollsToTheGamepadSelection()
    {
        var dropdown = Make<GuiDropdown>();
        dropdown.options = Enumerable.Range(0, 5).Select(i => new TMP_Dropdown.OptionData("o" + i)).ToList();
        var states = new List<bool>();
        dropdown.OnExpandedStateChange += states.Add;
        ZInput.SetGamepadActive(true);
        // S is held on an active gamepad, and the list is then expected to scroll so the selected
        // item is in view.
        ZInput.SetKey(KeyCode.S, true);

        dropdown.value = 4;
        dropdown.Show();
        EngineLoop.Frame();
        // With the last of five items selected the scrollbar is expected at 0; with the first
        // selected, below, at 1.
        Assert.Equal(0f, dropdown.GetComponentInChildren<Scrollbar>().value);
        dropdown.Hide();
        EngineLoop.Frame();

        dropdown.value = 0;
        dropdown.Show();
        EngineLoop.Frame();
        Assert.Equal(1f, dropdown.GetComponentInChildren<Scrollbar>().value);
        // Open, close, open: the list is still open at the end, so no final false is recorded.
        Assert.Equal(new[] { true, false, true }, states);
    }

    [Fact]
    public void SliderStepsLongAfterAHoldAndClampsToItsRange()
    {
        var slider = Make<GuiSlider>();
        slider.maxValue = 100;
        var modifier = Make<GuiSliderSpeedModifier>();
        modifier.guiSlider = slider;
        modifier.normalStepSize = 1;
        modifier.longStepSize = 10;
        EngineLoop.Frame();

        slider.OnMove(Move(MoveDirection.Right));
        Assert.Equal(1f, slider.value);
        ZInput.SetButton("JoyLStickRight", true);
        // A second of held stick input is expected to switch the modifier to its long step.
        EngineLoop.Run(1f);
        // Up is expected to step upward like Right, here by the long step: 1 + 10 = 11.
        slider.OnMove(Move(MoveDirection.Up));
        Assert.Equal(11f, slider.value);

        ZInput.SetButton("JoyLStickRight", false);
        EngineLoop.Frame();
        slider.OnMove(Move(MoveDirection.Right));
        // After the stick is released, the normal step of 1 applies again: 11 + 1 = 12.
        Assert.Equal(12f, slider.value);

        // Steps are clamped to the range: 99.5 + 1 stops at 100, and 0.5 - 1 below stops at 0.
        slider.value = 99.5f;
        slider.OnMove(Move(MoveDirection.Right));
        Assert.Equal(100f, slider.value);
        slider.value = 0.5f;
        slider.OnMove(Move(MoveDirection.Down));
        Assert.Equal(0f, slider.value);

        // With the override off, the stub's own step of a tenth of the 0..100 range applies: 0 +
        // 10 = 10.
        slider.ShouldOverrideMoveSpeed = false;
        slider.OnMove(Move(MoveDirection.Right));
        Assert.Equal(10f, slider.value);
    }

    [Fact]
    public void SpeedModifierWithoutSliderLogsAnError()
    {
        Make<GuiSliderSpeedModifier>();
        EngineLoop.Frame();
        Assert.Contains("GuiSlider component not found on the specified GameObject!", m_errors);
    }

    [Fact]
    public void KeyboardUserLosesNavigationWhileTypingAndGetsItBackOnSubmit()
    {
        var field = Field();
        var submitted = new List<string>();
        field.OnInputSubmit.AddListener(submitted.Add);

        // Submitting an unfocused field focuses it; navigation events are expected to stop while a
        // keyboard user types.
        field.OnSubmit(new BaseEventData(m_events));
        Assert.True(field.isFocused);
        Assert.False(m_events.sendNavigationEvents);
        // The stub's Type stops at the newline: it raises onSubmit with "hi" and drops focus,
        // which the field is expected to pass on to OnInputSubmit and to answer by restoring
        // navigation.
        field.Type("hi\n");
        Assert.True(m_events.sendNavigationEvents);
        Assert.Equal(new[] { "hi" }, submitted);
        Assert.True(ZInput.instance != null);
    }

    [Fact]
    public void BigPictureKeyboardValidatesTheEnteredTextAndRefusesASecondRequest()
    {
        SteamHost.BigPictureMode = true;
        // Only the chat key has a translation; any other key comes back in brackets, so the
        // asserted title shows that the unknown key "$unknown" gives way to "$chat_entertext".
        GuiInputField.Localize = key => key == "$chat_entertext" ? "Saisir le texte" : "[" + key + "]";
        var field = Field();
        field.contentType = TMP_InputField.ContentType.Password;
        field.VirtualKeyboardTitle = "$unknown";
        field.VirtualKeyboardOnActivate = true;
        field.onValidateInput = (text, index, c) => c == 'b' ? '\0' : c;
        var states = new List<VirtualKeyboardState>();
        field.VirtualKeyboardStateChange += states.Add;
        var submitted = new List<string>();
        field.OnInputSubmit.AddListener(submitted.Add);

        field.OnSubmit(new BaseEventData(m_events));
        Assert.Equal(EGamepadTextInputMode.k_EGamepadTextInputModePassword, SteamHost.GamepadTextInput.Value.mode);
        Assert.Equal("Saisir le texte", SteamHost.GamepadTextInput.Value.title);
        Assert.True(ZInput.VirtualKeyboardOpen);

        // A second activation while the Steam request is still open is expected only to log an
        // error.
        field.ActivateInputField();
        Assert.Contains(m_errors, e => e.StartsWith("Another steam game pad input is still pending"));

        // The keyboard returns "ab\rc": the validator drops 'b', and the carriage return is
        // expected to become a newline, giving "a\nc".
        SteamHost.DismissGamepadTextInput(true, "ab\rc");
        SteamAPI.RunCallbacks();
        Assert.Equal("a\nc", field.text);
        Assert.Equal(new[] { "a\nc" }, submitted);
        Assert.Equal(new[] { VirtualKeyboardState.Open, VirtualKeyboardState.Submit, VirtualKeyboardState.Close }, states);
        Assert.False(GuiInputField.VirtualKeyboardOpen);
    }

    [Fact]
    public void CancelledOrRefusedSteamKeyboard()
    {
        SteamHost.BigPictureMode = true;
        var field = Field();
        field.text = "old";
        var states = new List<VirtualKeyboardState>();
        field.VirtualKeyboardStateChange += states.Add;
        // A click opens the Steam keyboard; cancelling it must leave the old text in place.
        field.OnPointerClick(new PointerEventData(m_events));
        SteamHost.DismissGamepadTextInput(false);
        SteamAPI.RunCallbacks();
        Assert.Equal("old", field.text);
        Assert.Equal(new[] { VirtualKeyboardState.Open, VirtualKeyboardState.Cancel, VirtualKeyboardState.Close }, states);

        SteamHost.RefuseGamepadTextInput = true;
        // When Steam refuses the request, the field is expected to fall back to ordinary focus
        // with no request left pending.
        field.OnSubmit(new BaseEventData(m_events));
        Assert.True(field.isFocused);
        Assert.Null(SteamHost.GamepadTextInput);
    }

    [Fact]
    public void GamepadButtonReleaseOpensTheKeyboardWithTheCaretShown()
    {
        SteamHost.BigPictureMode = true;
        var field = Field();
        field.CaretOnGamepadUsage = true;
        field.text = "abc";
        ZInput.SetGamepadActive(true);
        m_events.SetSelectedGameObject(field.gameObject);

        // The keyboard is expected to open on the release of A, not on the press.
        ZInput.SetButton("JoyButtonA", true);
        EngineLoop.Frame();
        Assert.Null(SteamHost.GamepadTextInput);
        ZInput.SetButton("JoyButtonA", false);
        EngineLoop.Frame();
        Assert.Equal("abc", SteamHost.GamepadTextInput.Value.text);
        // The caret is expected at the end of the text: 3 for "abc".
        Assert.Equal(3, field.caretPosition);
    }
}
