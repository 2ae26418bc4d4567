/*
 * Animates an on/off toggle with trigger ids 0 to 2 for off (idle, hover, press) and 3 to 5 for
 * the same states when on. Ids 6 and 7 play when the value is switched on or off, and a click
 * flips the value.
 */
using UnityEngine;

namespace Menu
{

    [RequireComponent(typeof(Animator))]
    public class ToggleAnimationHandler : AnimationHandler
    {
        public bool ignoreHover = false;
        // value on/off
        bool value_ = false;
        public bool Value
        {
            set
            {
                value_ = value;
                OnTrigger(value ? 6 : 7);
            }
            get { return value_; }
        }

        public void SetValueSkilToggle(bool val)
        {
            value_ = val;
            // Sets the value and jumps straight to the idle state, skipping the 6/7 switch
            // animation.
            OnTrigger(Value ? 3 : 0);
        }

        // Use this for initialization
        void Start()
        {
            OnTrigger(Value ? 3 : 0);
        }

        protected void Toggle()
        {
            Value = !Value;
        }

        void OnHover(bool isOver)
        {
            // Only hover is suppressed; press and click still animate.
            if(ignoreHover) return;
            int t;
            if (isOver)
            {
                t = !Value ? 1 : 4;
            }
            else
            {
                t = !Value ? 0 : 3;
            }
            OnTrigger(t);
        }

        void OnPress(bool isDown)
        {
            int t;
            if (isDown)
            {
                t = !Value ? 2 : 5;
            }
            else
            {
                t = !Value ? 0 : 3;
            }
            OnTrigger(t);
        }
    
        void OnClick()
        {
            Toggle();
        }
    }
}
