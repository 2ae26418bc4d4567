/*
 * Component that moves a value linearly from StartVal to EndVal over TransitionTime seconds. It
 * reports each frame's value to OnChange and EndVal to OnEnd. Nothing runs until StartCount; on
 * finishing it stops and, if RemoveOnEnd is set, removes only this component.
 */
using UnityEngine;

namespace Util
{
    public class Counter : MonoBehaviour
    {
        public float StartVal;
        public float EndVal;
        public float TransitionTime = 1.0f;
        public bool RemoveOnEnd = true;

        protected float currentVal;
        protected bool isRunning = false;

        public System.Action<float> OnChange;
        public System.Action<float> OnEnd;

        protected float elapsedTime = 0.0f;

        public static Counter AppendCounter(GameObject obj)
        {
            var counter = obj.AddComponent<Counter>();

            return counter;
        }

        public void StartCount()
        {
            elapsedTime = 0.0f;
            isRunning = true;
        }

        public void PauseCount()
        {
            isRunning = false;
        }

        /// <summary>
        /// Keeps elapsedTime, unlike StartCount, so the count continues from where PauseCount left
        /// it.
        /// </summary>
        public void ResumeCount()
        {
            isRunning = true;
        }

        void Update()
        {
            if(isRunning)
            {
                // Clamping makes the last step hit EndVal exactly and lets the equality test below
                // fire. From 0 to 100 over 2 seconds, 0.5 s gives 25, and any overshoot past 2 s
                // gives 100 and ends the count.
                elapsedTime += UnityEngine.Time.deltaTime;
                if(elapsedTime > TransitionTime)
                {
                    elapsedTime = TransitionTime;
                }

                currentVal = StartVal + (EndVal - StartVal) * ( elapsedTime / TransitionTime );
                
                Change(currentVal);

                if(elapsedTime == TransitionTime)
                {
                    End();
                }
            }
        }

        protected void Change(float val)
        {
            if (OnChange != null)
            {
                OnChange(val);
            }
        }

        protected void End()
        {
            isRunning = false;

            if (OnEnd != null)
            {
                OnEnd(EndVal);
            }

            if(RemoveOnEnd)
            {
                Destroy(this);
            }
        }
    }
}
