/*
 * Gathers every handler of type T on a target and its children and makes itself their parent, so
 * their events come back through OnEvent. Each trigger id is fanned out to all of them, and events
 * are passed on to an optional listener.
 */
using UnityEngine;
using Common;
using System;

namespace Menu
{
    public class AnimationController<T> : IAnimationController where T : AnimationHandler
    {
        protected T[] animHandlers;
        protected int clipCount;
        protected bool isPlaying;

        protected Action<T, string> animEvent;
        public AnimationController(GameObject target,Action<T, string> animEventListener = null)
        {
            clipCount = 0;
            // The handler set is fixed at construction, and handlers added later are not
            // triggered; without includeInactive, inactive children are skipped.
            animHandlers = target.GetComponentsInChildren<T>();
            foreach (var aH in animHandlers)
            {
                AnimationHandler a = aH;
                a.SetParent(this);
                clipCount += a.Clips.Length;
            }
            animEvent = animEventListener;
        }

        public void OnTrigger(int transitionId)
        {
            // With nothing to animate, an "End" event with a null sender is sent at once, so a
            // listener waiting for completion still proceeds.
            if (animHandlers == null || animHandlers.Length <= 0 || clipCount == 0)
            {
                OnEvent(null, "End");
                return;
            }
            foreach (var aH in animHandlers)
            {
                AnimationHandler a = aH;
                a.OnTrigger(transitionId);
            }
            isPlaying = true;
        }

        public void OnEvent(AnimationHandler sender, string param)
        {
            if (animEvent != null)
            {
                animEvent((T)sender, param);
            }
        }
    }
}
