/*
 * Icon components: a texture, plus a frame sprite in the framed subclass.
 */
using UnityEngine;

namespace Menu
{
// アイコン用の基底クラス.
public class PresentIcon : MonoBehaviour
{
    public UITexture iconTex_;
}
// フレーム付きアイコン.
public class PresentIconFrame : PresentIcon
{
    public UISprite frameSp_;
}

} // namespace Menu
