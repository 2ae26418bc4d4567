using System;
using UnityEngine;

namespace Menu
{
    public class StoreUtil : MonoBehaviour
    {
        public static int CalcTimeLimit(Data.UserData data, int limitHour)
        {
            if ( limitHour > 0 )
            {
                // Milliseconds left in a limitHour-long window that began at the user's CreatedAt.
                var period = (long)limitHour * 1000 * 60 * 60 - (Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now) - data.CreatedAt);
                // Anything from 10 minutes overdue up to 5 minutes left is reported as 5 minutes
                // (300000 ms). Without a limit the result is -1.
                if (period < 300000 && period > -600000 )
                {
                    return 300000;
                }
                else
                {
                    return (int)period;
                }
            }
            else
            {
                return -1;
            }
        }
    }
}
