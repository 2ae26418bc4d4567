using UnityEngine;

namespace Util
{
    /// <summary>
    /// NGUI ウィジェットの簡単なアニメーション.
    /// </summary>
    public static class AnimateNGUI
    {
        /// <summary>
        /// ウィジェットの alpha を duration 秒で alpha にする (Demo.WidgetFader で動かす). 0 まで消したら非表示にする.
        /// </summary>
        public static void FadeTo(GameObject target, float duration, float alpha)
        {
            target.SetActive(true);
            Demo.WidgetFader fader = target.GetComponent<Demo.WidgetFader>();
            if (fader == null)
            {
                fader = target.AddComponent<Demo.WidgetFader>();
            }

            if (duration <= 0f)
            {
                // すぐに変える
                fader.enabled = false;
                target.GetComponent<UIWidget>().alpha = alpha;
                if (alpha == 0f)
                {
                    target.SetActive(false);
                }
                return;
            }
            fader.enabled = true;
            fader.FadeTo(alpha, duration);
        }
    }
}
