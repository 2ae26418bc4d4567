/*
 * Named UI colors grouped by use, reached as Util.Color.HP.Danger or
 * Util.Color.Label.Outline.Primary, for instance. The three-argument UnityEngine.Color constructor
 * sets alpha to 1, so every entry is fully opaque.
 */
using UnityEngine;

namespace Util
{
    public class Color
    {
        public class HP
        {
            /// <summary>
            /// Channels are floats from 0 to 1, not bytes from 0 to 255.
            /// </summary>
            public static readonly UnityEngine.Color Health = new UnityEngine.Color(0.290f, 0.647f, 0.404f);
            public static readonly UnityEngine.Color Danger = new UnityEngine.Color(0.937f, 0.639f, 0.255f);
            public static readonly UnityEngine.Color Deadly = new UnityEngine.Color(0.773f, 0.275f, 0.275f);
        }

        public class Label
        {
            public class Outline
            {
                public static readonly UnityEngine.Color Primary = new UnityEngine.Color(0.082f, 0.424f, 0.439f);
                public static readonly UnityEngine.Color Warning = new UnityEngine.Color(0.769f, 0.557f, 0.098f);
                public static readonly UnityEngine.Color Danger = new UnityEngine.Color(0.608f, 0.192f, 0.192f);
                public static readonly UnityEngine.Color Disable = new UnityEngine.Color(0.271f, 0.314f, 0.318f);
            }
        }
    }
}
