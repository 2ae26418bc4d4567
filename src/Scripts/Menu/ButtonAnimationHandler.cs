/*
 * Maps NGUI hover and press messages on the button to trigger ids: 1 for hover, 2 for press, and 0
 * on release or exit.
 */
using UnityEngine;

namespace Menu
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(UIButton))]
    public class ButtonAnimationHandler : AnimationHandler
    {
        void OnHover(bool isOver)
        {
            OnTrigger(isOver ? 1 : 0);
        }

        void OnPress(bool isDown)
        {
            OnTrigger(isDown ? 2 : 0);
        }
    }
}
