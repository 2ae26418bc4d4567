/*
 * Splits compact list strings into arrays. ParserPreprocess first removes a leading "(", a
 * trailing ")" and all whitespace. ToArray then splits on commas, and ToArrayOfArray additionally
 * splits each item on colons. Both return null when nothing remains.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Util
{
    public class DataParser
    {
        /// <summary>
        /// The whitespace class includes the full-width ideographic space. A "(" preceded by
        /// whitespace is not at the start, so it survives.
        /// </summary>
        protected static Regex regClean = new Regex(@"^\(|[ 　\n\r\t]|\)$", RegexOptions.Singleline);

        public static string[] ToArray(string data)
        {
            data = ParserPreprocess(data);
            if (data == string.Empty) return null;

            return data.Split(',');
        }

        public static string[][] ToArrayOfArray(string data)
        {
            data = ParserPreprocess(data);
            if (data == string.Empty) return null;

            string[] strings = data.Split(',');

            var list = new List<string[]>();
            foreach (string str in strings)
            {
                // For example, "(a:1, b:2)" becomes {"a","1"} and {"b","2"}. An item with no colon
                // yields a one-element array.
                list.Add(str.Split(':'));
            }

            return list.ToArray();
        }

        protected static string ParserPreprocess(string data)
        {
            return regClean.Replace(data, string.Empty);
        }
    }
}
