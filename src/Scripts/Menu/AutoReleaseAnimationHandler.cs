/*
 * Plays transition 0 whenever enabled. After Disable, it plays transition 1 and destroys its
 * GameObject once that animation reports "End".
 */
using UnityEngine;

namespace Menu
{
    [RequireComponent(typeof(Animator))]
    public class AutoReleaseAnimationHandler : AnimationHandler
    {
        protected bool willDestory_ = false;

        // Use this for initialization
        new public void Start()
        {
        }

        public void OnEnable()
        {
            OnTrigger(0);
        }

        public void Disable()
        {
            willDestory_ = true;
            OnTrigger(1);
        }

        public override void OnEvent(string param)
        {
            base.OnEvent(param);
            // Only an End that follows Disable destroys the object; End events from the enable
            // animation are ignored.
            if (param == "End" && willDestory_)
            {
                Destroy(gameObject, 0.01f);
            }
        }
    }
}
