using UnityEngine;

namespace Util
{
    /// <summary>
    /// スプライトの一覧を持つアセット (歩行アニメのコマなど).
    /// </summary>
    public class SpriteAsset : MonoBehaviour
    {
        public Sprite[] sprites;
    }
}
