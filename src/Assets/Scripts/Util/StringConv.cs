using System;
using System.Globalization;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// 文字列からベクトルへの変換。"(x, y)" (Vector2.ToString()) も "(x,y)" も読む
    /// </summary>
    public static class StringConv
    {
        static readonly char[] Separators = "(), ".ToCharArray();

        public static Vector2 GetVector2(string str)
        {
            float[] v = GetValues(new string[] { str });
            if (v.Length < 2)
            {
                return Vector2.zero;
            }
            return new Vector2(v[0], v[1]);
        }

        // ["0","1","1","0"] も ["(0,1)","(1,0)"] も (0,1),(1,0) になる
        public static Vector2[] GetVector2Array(string[] strs)
        {
            float[] v = GetValues(strs);
            Vector2[] ret = new Vector2[v.Length / 2];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = new Vector2(v[i * 2], v[i * 2 + 1]);
            }
            return ret;
        }

        public static Vector3 GetVector3(string[] strs)
        {
            float[] v = GetValues(strs);
            Vector3 ret = Vector3.zero;
            for (int i = 0; i < v.Length && i < 3; i++)
            {
                ret[i] = v[i];
            }
            return ret;
        }

        static float[] GetValues(string[] strs)
        {
            string[] tokens = string.Join(",", strs).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            float[] ret = new float[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                ret[i] = float.Parse(tokens[i], CultureInfo.InvariantCulture);
            }
            return ret;
        }
    }
}
