using UnityEngine;

/// <summary>
/// ダイアログのプレハブに付く部品 (YesNoDialogController.resp). コードから使うメンバは無い.
/// </summary>
public class Responer : MonoBehaviour
{
}
