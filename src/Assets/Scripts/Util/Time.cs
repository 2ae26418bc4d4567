using System;

namespace Util
{
    /// <summary>
    /// UNIX時間 (サーバーと同じ 1970-01-01 UTC からの経過) の変換
    /// </summary>
    public static class Time
    {
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long GetUnixTimeMilliseconds(DateTime date)
        {
            return (long)(date.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }

        public static long GetUnixTimeSeconds(DateTime date)
        {
            return (long)(date.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        // 表示用なので端末の時刻で返す
        public static DateTime GetDateFromUnixTime(long ms)
        {
            return UnixEpoch.AddMilliseconds(ms).ToLocalTime();
        }

        // ミリ秒の長さの「時」の部分
        public static int GetHour(int ms)
        {
            return ms / 3600000;
        }

        // ミリ秒の長さの「分」の部分 (0-59)
        public static int GetMin(int ms)
        {
            return ms / 60000 % 60;
        }
    }
}
