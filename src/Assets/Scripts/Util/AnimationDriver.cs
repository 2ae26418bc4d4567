using System;
using System.Collections.Generic;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// UI 部品のアニメーションと表示内容をまとめて動かす.
    /// Play(名前) で同じオブジェクトの Animator のステートと、同じ名前の NGUI トゥイーン群を再生し、
    /// 両方が終わったら OnAnimationEvent(名前) を通知する (例: "Close" の再生が終わったら "Close").
    /// SetParameter(名前, 値) は同じ名前のパラメータに割り当てたラベル/スプライト/オブジェクト/ゲージと
    /// Animator のパラメータ (bool, float) に値を渡す.
    /// </summary>
    public class AnimationDriver : MonoBehaviour
    {
        /// <summary>
        /// パラメータの割り当て. 文字列はラベルの text とスプライトの spriteName、bool はオブジェクトの表示、
        /// float はゲージの値になる.
        /// </summary>
        [Serializable]
        public class Parameter
        {
            public string name;
            public UILabel label;
            public UISprite sprite;
            public GameObject target;
            public UIProgressBar progressBar;
        }

        /// <summary>
        /// 名前でまとめたトゥイーン.
        /// </summary>
        [Serializable]
        public class TweenGroup
        {
            public string name;
            public UITweener[] tweens;
        }

        public Parameter[] parameters = new Parameter[0];
        public TweenGroup[] tweenGroups = new TweenGroup[0];

        /// <summary>
        /// アニメーションのイベント (再生したアニメーションが終わると、その名前).
        /// </summary>
        public event Action<string> OnAnimationEvent;

        protected Animator animator;

        /// <summary>終わりを待っているアニメーション</summary>
        protected string playingName = null;
        protected int animCheckCount = 0;

        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// アニメーションを頭から再生する.
        /// </summary>
        public void Play(string name)
        {
            Common.Debug.Log("AnimationDriver.Play:" + name);
            if (animator != null)
            {
                animator.Play(name, 0, 0f);
            }
            foreach (UITweener tween in GetTweens(name))
            {
                tween.Play(true);
                tween.ResetToBeginning();
            }
            playingName = name;
            animCheckCount = 2;
        }

        /// <summary>
        /// 表示されているか.
        /// </summary>
        public bool Display()
        {
            return gameObject.activeSelf;
        }

        /// <summary>
        /// 表示/非表示を切り替える.
        /// </summary>
        public void Display(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void SetParameter(string name, string value)
        {
            foreach (Parameter p in GetParameters(name))
            {
                if (p.label != null)
                {
                    p.label.text = value;
                }
                if (p.sprite != null)
                {
                    p.sprite.spriteName = value;
                }
            }
        }

        public void SetParameter(string name, bool value)
        {
            foreach (Parameter p in GetParameters(name))
            {
                if (p.target != null)
                {
                    p.target.SetActive(value);
                }
            }
            if (animator != null)
            {
                animator.SetBool(name, value);
            }
        }

        public void SetParameter(string name, float value)
        {
            foreach (Parameter p in GetParameters(name))
            {
                if (p.progressBar != null)
                {
                    p.progressBar.value = value;
                }
            }
            if (animator != null)
            {
                animator.SetFloat(name, value);
            }
        }

        /// <summary>
        /// 名前のトゥイーン群を duration 秒で再生する (forward = false で逆再生). duration が 0 なら次の更新で終端になる.
        /// </summary>
        public void PlayTweens(string name, float duration, bool forward)
        {
            foreach (UITweener tween in GetTweens(name))
            {
                tween.duration = duration;
                tween.Play(forward);
            }
        }

        /// <summary>
        /// アニメーションクリップのイベントから呼ばれ、OnAnimationEvent に伝える.
        /// </summary>
        public void OnEvent(string eventName)
        {
            Common.Debug.Log("AnimationDriver.OnEvent:" + eventName);
            if (OnAnimationEvent != null)
            {
                OnAnimationEvent(eventName);
            }
        }

        void Update()
        {
            if (playingName == null)
            {
                return;
            }
            if (animCheckCount > 0)
            {
                animCheckCount--;
                return;
            }
            if (animator != null)
            {
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                if (animator.IsInTransition(0) || info.normalizedTime < 1f)
                {
                    return;
                }
            }
            foreach (UITweener tween in GetTweens(playingName))
            {
                if (tween.enabled)
                {
                    return;
                }
            }
            string name = playingName;
            playingName = null;
            OnEvent(name);
        }

        protected List<Parameter> GetParameters(string name)
        {
            List<Parameter> list = new List<Parameter>();
            foreach (Parameter p in parameters)
            {
                if (p.name == name)
                {
                    list.Add(p);
                }
            }
            return list;
        }

        protected List<UITweener> GetTweens(string name)
        {
            List<UITweener> list = new List<UITweener>();
            foreach (TweenGroup g in tweenGroups)
            {
                if (g.name == name && g.tweens != null)
                {
                    list.AddRange(g.tweens);
                }
            }
            return list;
        }
    }
}
