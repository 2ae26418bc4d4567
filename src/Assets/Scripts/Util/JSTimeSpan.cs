using System;

namespace Util
{
    /// <summary>
    /// JavaScript時間 (UNIX時間のミリ秒) から今までの経過
    /// </summary>
    public class JSTimeSpan
    {
        protected TimeSpan span;

        public JSTimeSpan(long ms)
        {
            span = TimeSpan.FromMilliseconds(Time.GetUnixTimeMilliseconds(DateTime.Now) - ms);
        }

        // 一番大きい単位で「n日前」「n時間前」「n分前」、1分未満は「たった今」
        public string GetSuiteStirng()
        {
            if (span.TotalDays >= 1)
            {
                return string.Format("{0}日前", (int)span.TotalDays);
            }
            if (span.TotalHours >= 1)
            {
                return string.Format("{0}時間前", (int)span.TotalHours);
            }
            if (span.TotalMinutes >= 1)
            {
                return string.Format("{0}分前", (int)span.TotalMinutes);
            }
            return "たった今";
        }
    }
}
