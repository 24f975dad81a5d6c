/*
 * Makes a slider step by a set amount on navigation moves, and by a larger step once a D-pad or
 * left-stick direction has been held. Each frame Update samples the hold through IsBeingHeldDown
 * before the base update, and OnMove reads that flag to choose a step size. With
 * ShouldOverrideMoveSpeed off, moves use the standard Slider behavior. GuiSliderSpeedModifier can
 * set the four step settings from outside.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GUIFramework
{
    public class GuiSlider : Slider
    {
        float normalStepSize;
        float longStepSize;
        bool shouldOverrideMoveSpeed;
        bool increaseSpeedWhenHoldingDown;

        public float NormalStepSize { get { return normalStepSize; } set { normalStepSize = value; } }
        public float LongStepSize { get { return longStepSize; } set { longStepSize = value; } }
        public bool ShouldOverrideMoveSpeed { get { return shouldOverrideMoveSpeed; } set { shouldOverrideMoveSpeed = value; } }
        public bool IncreaseSpeedWhenHoldingDown { get { return increaseSpeedWhenHoldingDown; } set { increaseSpeedWhenHoldingDown = value; } }
        
        float m_timeHeldDown = 0f;
        bool m_isBeingHeldDown = false;

        public override void OnMove(AxisEventData eventData)
        {
            if (!shouldOverrideMoveSpeed)
            {
                base.OnMove(eventData);
                return;
            }

            // The long step applies only when holding is detected and IncreaseSpeedWhenHoldingDown
            // is on.
            float stepSize = m_isBeingHeldDown && increaseSpeedWhenHoldingDown ? longStepSize : normalStepSize;

            // Left and Down decrease and Right and Up increase, clamped to the range: with value
            // 9, step 4 and max 10, Right gives 10, not 13.
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    value = Mathf.Clamp(value - stepSize, minValue, maxValue);
                    break;
                case MoveDirection.Right:
                    value = Mathf.Clamp(value + stepSize, minValue, maxValue);
                    break;
                case MoveDirection.Up:
                    value = Mathf.Clamp(value + stepSize, minValue, maxValue);
                    break;
                case MoveDirection.Down:
                    value = Mathf.Clamp(value - stepSize, minValue, maxValue);
                    break;
            }
        }

        /// <summary>
        /// Adds unscaled frame time while any direction is pressed and resets to zero on release,
        /// so a pause does not stall the timer.
        /// </summary>
        private bool IsBeingHeldDown()
        {
            if (ZInput.instance == null)
                return false;

        bool isAnyPressed =
            ZInput.GetButton("JoyDPadLeft") ||
            ZInput.GetButton("JoyDPadRight") ||
            ZInput.GetButton("JoyDPadUp") ||
            ZInput.GetButton("JoyDPadDown") || 
            ZInput.GetButton("JoyLStickLeft") || 
            ZInput.GetButton("JoyLStickRight") || 
            ZInput.GetButton("JoyLStickUp") || 
            ZInput.GetButton("JoyLStickDown");

            if (isAnyPressed)
            {
                m_timeHeldDown += Time.unscaledDeltaTime;
            }
            else
            {
                m_timeHeldDown = 0f;
            }

            // Holding counts only from 0.9 seconds of continuous press.
            if (isAnyPressed && m_timeHeldDown >= 0.9f)
            {
                return true;
            }

            return false;
        }
    
        protected override void Update()
        {
            m_isBeingHeldDown = IsBeingHeldDown();
            base.Update();
        }

    }
}
