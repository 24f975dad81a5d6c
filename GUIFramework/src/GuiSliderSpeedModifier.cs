/*
 * Copies its inspector values onto the assigned GuiSlider once at Start, turning the integer step
 * sizes into the slider's float steps. If no slider is assigned, it logs an error and changes
 * nothing.
 */
using UnityEngine;
using GUIFramework;

public class GuiSliderSpeedModifier : MonoBehaviour 
{
    public GuiSlider guiSlider;
    public int normalStepSize;
    public int longStepSize = 4;
    public bool shouldOverrideMoveSpeed = true;
    public bool increaseSpeedWhenHoldingDown = true;
    private void Start()
    {
        if (guiSlider != null)
        {
            // Set the properties
            guiSlider.NormalStepSize = normalStepSize;
            guiSlider.LongStepSize = longStepSize;
            guiSlider.ShouldOverrideMoveSpeed = shouldOverrideMoveSpeed;
            guiSlider.IncreaseSpeedWhenHoldingDown = increaseSpeedWhenHoldingDown;
        }
        else
        {
            Debug.LogError("GuiSlider component not found on the specified GameObject!");
        }
    }
}
