using UnityEngine;

namespace Util
{
    /// <summary>
    /// GameObject の簡単なアニメーション.
    /// </summary>
    public static class AnimateGameObject
    {
        /// <summary>
        /// duration 秒の間に count 回、最大 amount だけ位置をずらして揺らし、元の位置に戻す. 揺れ幅は段々小さくなる.
        /// </summary>
        public static void Shake(GameObject target, float duration, float amount, int count)
        {
            if (duration <= 0f || count <= 0)
            {
                return;
            }
            Shaker shaker = target.GetComponent<Shaker>();
            if (shaker == null)
            {
                shaker = target.AddComponent<Shaker>();
            }
            shaker.Begin(duration, amount, count);
        }

        /// <summary>
        /// 揺れを動かす部品.
        /// </summary>
        public class Shaker : MonoBehaviour
        {
            protected Vector3 origin;
            protected bool shaking = false;
            protected float duration;
            protected float amount;
            protected int count;
            protected float elapsed;
            protected int step;

            public void Begin(float duration, float amount, int count)
            {
                if (!shaking)
                {
                    origin = transform.localPosition;
                }
                this.duration = duration;
                this.amount = amount;
                this.count = count;
                elapsed = 0f;
                step = -1;
                shaking = true;
            }

            void Update()
            {
                if (!shaking)
                {
                    return;
                }
                elapsed += UnityEngine.Time.deltaTime;
                if (elapsed >= duration)
                {
                    shaking = false;
                    transform.localPosition = origin;
                    return;
                }
                int current = (int)(elapsed / duration * count);
                if (current != step)
                {
                    step = current;
                    float power = amount * (1f - (float)step / count);
                    float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    transform.localPosition = origin + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * power;
                }
            }
        }
    }
}
