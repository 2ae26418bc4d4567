/*
 * Selects clips for packed transition ids, whose low four bits hold a transition type and bit 256
 * a phase. Clips with the same phase and the same type are preferred. Failing those, clips of the
 * same phase that share any type bit are used. Animation events relay fade and load notices.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Menu
{
    [RequireComponent(typeof(Animator))]
    public class SubMenuAnimationHandler : AnimationHandler
    {
        protected override TransitionClip[] GetActiveClips(TransitionClip[] source, int transitionId)
        {
            // タイプ一致するものを優先　次点でフルで走るアニメーションを採用
            List<TransitionClip> clips = new List<TransitionClip>();
            List<TransitionClip> altClips = new List<TransitionClip>();
            foreach (var src in source)
            {
                var id = GetTransitionPhase(transitionId);
                var clipid = GetTransitionPhase(src.index);
                // The phase must match; clips for the other phase are never used.
                if (id != clipid) continue;

                var type = GetTransitionType(transitionId);
                var cliptype = GetTransitionType(src.index);
                if (type == cliptype)
                {
                    clips.Add(src);
                }
                // Exact matches with a nonzero type also land here, but altClips is only returned
                // when no exact match exists; an id of type 3 against a clip of type 1 lands only
                // here.
                if ((type&cliptype) != 0)
                {
                    altClips.Add(src);
                }
            }

            if (clips.Count > 0)
            {
                return clips.ToArray();
            }
            return altClips.ToArray();
        }
        /// <summary>
        /// フェードインを通知
        /// </summary>
        void AE_FadeIn()
        {
            OnEvent("FadeIn");
        }
    
        /// <summary>
        /// フェードアウトを通知
        /// </summary>
        void AE_FadeOut()
        {
            OnEvent("FadeOut");
        }
    
        /// <summary>
        /// 次へ
        /// </summary>
        void AE_LoadNext()
        {
            OnEvent("LoadNext");
        }
        public static int GetTransitionId(PanelTransitionType type, PanelTransitionPhase phase)
        {
            // Type 2 with phase 256 packs to 258, which the two getters below split back into 2
            // and 256.
            return (int)type | (int)phase;
        }
        public static PanelTransitionType GetTransitionType(int transitionId)
        {
            return (PanelTransitionType)(transitionId & 15);
        }
        public static PanelTransitionPhase GetTransitionPhase(int transitionId)
        {
            return (PanelTransitionPhase)(transitionId & 256);
        }
    }
}
