/*
 * Drives every ButtonAnimationHandler under this object as one group, sending the same hover and
 * press trigger ids to all of them: 1, 2, and 0 on release or exit.
 */
using UnityEngine;

namespace Menu
{
    public class ButtonController : MonoBehaviour
    {
        protected AnimationController<ButtonAnimationHandler> animController;
        // Use this for initialization
        protected virtual void Awake()
        {
            // Built in Awake so it exists before any hover or press message arrives; a subclass
            // overriding Awake must call the base to keep it.
            animController = new AnimationController<ButtonAnimationHandler>(gameObject);
        }

        void OnHover(bool isOver)
        {
            if (isOver)
            {
                animController.OnTrigger(1);
            }
            else
            {
                animController.OnTrigger(0);
            }
        }

        void OnPress(bool isDown)
        {
            if (isDown)
            {
                animController.OnTrigger(2);
            }
            else
            {
                animController.OnTrigger(0);
            }
        }


    }
}
