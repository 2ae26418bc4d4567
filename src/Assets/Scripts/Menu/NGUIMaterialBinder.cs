using UnityEngine;

/// <summary>
/// 遷移演出のマテリアルに渡す値 (TransitionController が Value1 を読む).
/// </summary>
public class NGUIMaterialBinder : MonoBehaviour
{
    public Vector4 Value1;
}
