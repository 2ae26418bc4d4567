using UnityEngine;

namespace Util
{
    /// <summary>
    /// タッチとマウスをまとめた入力 (座標はスクリーンのピクセル)
    /// </summary>
    public static class Input
    {
        public static bool IsPressed()
        {
            return UnityEngine.Input.touchCount > 0 || UnityEngine.Input.GetMouseButton(0);
        }

        public static Vector3 GetInputPos()
        {
            if (UnityEngine.Input.touchCount > 0)
            {
                return UnityEngine.Input.GetTouch(0).position;
            }
            return UnityEngine.Input.mousePosition;
        }
    }
}
