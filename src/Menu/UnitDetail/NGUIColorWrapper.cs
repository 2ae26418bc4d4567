using UnityEngine;

/// <summary>
/// NGUI ウィジェットの色を扱う部品 (BGAccApplier が必要とする). コードから使うメンバは無い.
/// </summary>
public class NGUIColorWrapper : MonoBehaviour
{
}
