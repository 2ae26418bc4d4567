using UnityEngine;

namespace Battle
{
    public class SpeedController
    {
        static int speedMode = 1;
        public static int SpeedMode { get { return speedMode; } set { speedMode = value; } }

        // スピードモード
        static float[] battleSpeed = new float[] {
            0.5f,	// 1/2
            1.0f,	// 1 倍
            2.0f,	// 2 倍
            3.0f,	// 3 倍
        };

        public static float BattleSpeed { get { return battleSpeed[speedMode]; } }

        readonly static string spriteName = "option/option-speed-button-";
        static string[] battleSpeedName = new string[] { "step", "1x", "2x", "3x" };


        static string GetActiveName(bool isActive)
        {
            if (isActive == false)
            {
                return "#normal";
            }
            return "#active";
        }


        // スピードの文字を返す
        public static string GetSpeedSpriteName(int inNum, bool isActive)
        {
            int num = inNum;

            num = num % battleSpeedName.Length;

            string resultName = spriteName + battleSpeedName[num] + GetActiveName(isActive);

            return resultName;

        }

        public static string GetSpriteSwitch()
        {
            speedMode++;
            speedMode %= battleSpeedName.Length;
            return GetSpeedSpriteName(speedMode, true);

        }

        public static float Switch()
        {
            speedMode %= battleSpeed.Length;
            return battleSpeed[speedMode];
        }

        public static float GetSpeed(int mode)
        {
            mode %= battleSpeed.Length;
            return battleSpeed[mode];
        }
    }
}
