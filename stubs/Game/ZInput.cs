// Stand-in for the game's input layer: the host sets which keys and buttons are down and whether
// a gamepad is in use.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    public static ZInput instance;
    static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
    static readonly HashSet<string> s_buttons = new HashSet<string>();
    static readonly Dictionary<string, int> s_releasedAfterFrame = new Dictionary<string, int>();
    static bool s_gamepadActive;

    public static event Action OnInputLayoutChanged;
    public static bool VirtualKeyboardOpen { get; set; }
    public static int CompositionLength { get; set; }
    public static bool GamepadActive => s_gamepadActive;

    public static void Initialize()
    {
        if (instance == null)
        {
            instance = new ZInput();
        }
    }

    public static bool IsGamepadActive() => s_gamepadActive;
    public static bool GetKey(KeyCode key, bool logWarning = true) => s_keys.Contains(key);
    public static bool GetButton(string name) => s_buttons.Contains(name);
    /// <summary>True during the frame after the host released the button.</summary>
    public static bool GetButtonUp(string name) => s_releasedAfterFrame.TryGetValue(name, out var frame) && frame + 1 == Time.frameCount;

    public void Reset()
    {
        s_keys.Clear();
        s_buttons.Clear();
        s_releasedAfterFrame.Clear();
    }

    /// <summary>Host: switches between gamepad and keyboard, as the game does when the other is used.</summary>
    public static void SetGamepadActive(bool active)
    {
        s_gamepadActive = active;
        OnInputLayoutChanged?.Invoke();
    }

    public static void SetKey(KeyCode key, bool down)
    {
        if (down) s_keys.Add(key); else s_keys.Remove(key);
    }

    public static void SetButton(string name, bool down)
    {
        if (down) s_buttons.Add(name);
        else if (s_buttons.Remove(name)) s_releasedAfterFrame[name] = Time.frameCount;
    }
}
