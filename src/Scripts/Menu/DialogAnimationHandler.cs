/*
 * A distinct subclass, so dialog animations can be selected by type.
 */
using UnityEngine;

namespace Menu
{
    [RequireComponent(typeof(Animator))]
    public class DialogAnimationHandler : AnimationHandler
    {

    }
}
