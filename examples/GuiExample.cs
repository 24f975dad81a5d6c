/*
 * Builds a small menu of GUIFramework controls and drives it through frames with simulated
 * gamepad, keyboard and Steam input, printing what each control did. The one EventSystem is the
 * source for every event object, and its navigation flag is read at the end. Input is reset after
 * each part so that held keys do not carry into the next.
 */
using System;
using System.Linq;
using GUIFramework;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

static class GuiExample
{
    static T Make<T>(string name) where T : Component => new GameObject(name, typeof(T)).GetComponent<T>();

    public static void Run()
    {
        var events = Make<EventSystem>("EventSystem");
        new GameObject("Menu", typeof(GuiElements), typeof(GuiButton), typeof(GuiToggle), typeof(GuiStepper));
        var dropdown = Make<GuiDropdown>("Language");
        // There are five options, so the value 4 set later selects the last one.
        dropdown.options = new[] { "English", "Français", "Deutsch", "Español", "Svenska" }.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
        dropdown.OnExpandedStateChange += open => Console.WriteLine($"dropdown {(open ? "opened" : "closed")}");
        var slider = Make<GuiSlider>("Volume");
        slider.maxValue = 100;
        var modifier = Make<GuiSliderSpeedModifier>("VolumeSpeed");
        modifier.guiSlider = slider;
        modifier.normalStepSize = 1;
        modifier.longStepSize = 10;
        var field = Make<GuiInputField>("Name");
        field.textComponent = Make<TextMeshProUGUI>("NameText");
        field.textComponent.font = new TMP_FontAsset();
        field.characterValidation = TMP_InputField.CharacterValidation.None;
        field.VirtualKeyboardStateChange += state => Console.WriteLine($"keyboard state: {state}");
        // A frame runs before the step sizes are read, since the printout checks whether the
        // modifier's 1 and 10 reached the slider.
        EngineLoop.Frame();
        Console.WriteLine($"slider modifier copied: normal {slider.NormalStepSize}, long {slider.LongStepSize}, override {slider.ShouldOverrideMoveSpeed}, hold {slider.IncreaseSpeedWhenHoldingDown}");

        ZInput.SetGamepadActive(true);
        // The down arrow stays held while the dropdown opens on its last item. The scrollbar value
        // printed after the next frame shows where the list scrolled.
        ZInput.SetKey(KeyCode.DownArrow, true);
        dropdown.value = 4;
        dropdown.Show();
        EngineLoop.Frame();
        Console.WriteLine($"gamepad selected item 4 of 5: scroll {dropdown.GetComponentInChildren<UnityEngine.UI.Scrollbar>().value}");
        dropdown.Hide();
        EngineLoop.Frame();
        ZInput.instance?.Reset();

        var right = new AxisEventData(events) { moveDir = MoveDirection.Right };
        slider.OnMove(right);
        Console.WriteLine($"slider normal step: {slider.value}");
        ZInput.SetButton("JoyDPadRight", true);
        // The d-pad is held through one second of frames between the two moves, so the second
        // value can be compared with a single normal step.
        EngineLoop.Run(1f);
        slider.OnMove(right);
        Console.WriteLine($"slider after a 1 s hold: {slider.value}");
        ZInput.instance?.Reset();

        SteamHost.BigPictureMode = true;
        field.OnSubmit(new BaseEventData(events));
        Console.WriteLine($"Steam keyboard shows \"{SteamHost.GamepadTextInput?.title}\"");
        field.OnPointerClick(new PointerEventData(events));
        field.VirtualKeyboardOnActivate = true;
        field.ActivateInputField();
        // The dismissed text contains a carriage return, and the printout escapes line feeds to
        // show how that text was stored.
        SteamHost.DismissGamepadTextInput(true, "ab\rc");
        SteamAPI.RunCallbacks();
        Console.WriteLine($"field text: {field.text.Replace("\n", "\\n")}");

        SteamHost.BigPictureMode = false;
        ZInput.SetGamepadActive(false);
        // The text is cleared and gamepad and Big Picture are turned off, so this submit takes the
        // plain keyboard path. The navigation flag is read before and after typing a line that
        // ends in a newline.
        field.text = "";
        field.OnSubmit(new BaseEventData(events));
        Console.WriteLine($"keyboard user typing: menu navigation {events.sendNavigationEvents}");
        field.Type("Ragnar\n");
        Console.WriteLine($"after submit \"{field.text}\": menu navigation {events.sendNavigationEvents}");
    }
}
