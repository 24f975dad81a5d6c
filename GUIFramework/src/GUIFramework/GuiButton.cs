/*
 * Declares a Button subclass that adds no members or behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GUIFramework
{
    public class GuiButton : Button
    {
    }
}
