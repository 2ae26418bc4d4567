/*
 * Drives an Animator from a list of serialized (index, trigger name) pairs. OnTrigger fires every
 * trigger whose index matches the id. Update then waits a frame and polls layer 0 until the state
 * finishes, reporting "End" through OnEvent to the parent set with SetParent. Animation events
 * call the AE_ methods to report other strings. Subclasses change which clips an id selects by
 * overriding GetActiveClips.
 */
using UnityEngine;
using Common;
using System.Collections.Generic;
using System;

namespace Menu
{
    [RequireComponent(typeof(Animator))]
    public class AnimationHandler : MonoBehaviour
    {
        [Serializable]
        public class TransitionClip
        {
            public int index;
            public string triggerName;
        }

        [SerializeField]
        protected TransitionClip[] clips_ = new TransitionClip[0];

        protected IAnimationController parent_;
        protected Animator animator;

        /// <summary>
        /// Frames left before polling: OnTrigger sets 2, a value of 1 means check now, and 0 means
        /// idle.
        /// </summary>
        int animCheckCount = 0;


        public AnimationHandler.TransitionClip[] Clips
        {
            get { return clips_; }
        }

        public Animator Animator
        {
            get
            {
                // Fetched lazily, so OnTrigger works even if Start has not run yet.
                if (animator == null)
                {
                    animator = GetComponent<Animator>();
                }
                return animator;
            }
        }

        // Use this for initialization
        void Start()
        {
            animator = gameObject.GetComponent<Animator>();
        }

        protected virtual TransitionClip CreateClip()
        {
            TransitionClip clip = new TransitionClip();
            clip.index = 0;
            clip.triggerName = string.Empty;
            return clip;
        }


        public void AddNewClip()
        {
            // Copied to a list and back because arrays cannot grow; the serialized field receives
            // a new array.
            List<TransitionClip> clips = new List<TransitionClip>(clips_);
            clips.Add(CreateClip());
            clips_ = clips.ToArray();
        }

        public void RemoveClip(int index)
        {
            List<TransitionClip> clips = new List<TransitionClip>(clips_);
            // An index outside the array throws ArgumentOutOfRangeException and leaves clips_
            // unchanged.
            clips.RemoveAt(index);
            clips_ = clips.ToArray();
        }

        public void SetParent(IAnimationController parent)
        {
            parent_ = parent;
        }
        void Update()
        {
            // The first frame after a trigger is skipped so the Animator has consumed the trigger
            // before its state is read; reading at once could see the previous, already finished
            // state.
            if (animCheckCount > 1)
            {
                animCheckCount--;
            }
            else if (animCheckCount > 0)
            {
                // Reads the field, which is filled by Start or by the Animator property during
                // OnTrigger.
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                if (!animator.IsInTransition(0) && info.normalizedTime >= 1)
                {
                    AE_End();
                    animCheckCount = 0;
                }
            }
        }

        public void OnTrigger(int transitionId)
        {
            Common.Debug.Log("Toggle:" + transitionId);
            TransitionClip[] clips = GetActiveClips(Clips, transitionId);
            foreach (var clip in clips)
            {
                Animator.SetTrigger(clip.triggerName);
            }

            // The end check is armed even when no clip matched, so "End" still arrives once the
            // current state is complete.
            animCheckCount = 2;
        }

        protected virtual TransitionClip[] GetActiveClips(TransitionClip[] source, int transitionId)
        {
            // 全く同じものがそろったら、それを採用
            List<TransitionClip> clips = new List<TransitionClip>();
            foreach (var src in source)
            {
                // Exact index match; several clips sharing an index all fire together.
                if (src.index == transitionId)
                {
                    clips.Add(src);
                }
            }
            return clips.ToArray();
        }

        public virtual void OnEvent(string param)
        {
            Common.Debug.Log("OnEvent:" + param);
            if (parent_ != null)
            {
                parent_.OnEvent(this, param);
            }
        }

        public void AE_End()
        {
            OnEvent("End");
        }

        public void AE_Func(string param)
        {
            // An event calling AE_Func("Open") reaches the parent as "Func:Open".
            OnEvent("Func:" + param);
        }
    }
}
