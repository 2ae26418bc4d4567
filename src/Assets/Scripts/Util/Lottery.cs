using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// 重み付きの抽選。[0, max(total, 重みの合計)) から引くので、
    /// total が重みの合計より大きいと何も当たらない (default(T)) ことがあり、total 0 なら必ずどれかが当たる
    /// </summary>
    public class Lottery<T>
    {
        protected int total;
        protected List<T> items = new List<T>();
        protected List<int> weights = new List<int>();

        public Lottery(int total)
        {
            this.total = total;
        }

        public void AddItem(T item, int weight)
        {
            items.Add(item);
            weights.Add(weight);
        }

        public T Draw()
        {
            int sum = 0;
            foreach (int w in weights)
            {
                sum += w;
            }
            int r = UnityEngine.Random.Range(0, System.Math.Max(total, sum));
            for (int i = 0; i < items.Count; i++)
            {
                if (r < weights[i])
                {
                    return items[i];
                }
                r -= weights[i];
            }
            return default(T);
        }
    }
}
