/*
 * Shows or hides a single OK dialog object and sets its title, message and button text through its
 * OKDialogController.
 */
using UnityEngine;

public class LoadingUIController : MonoBehaviour
{
  public GameObject okDialog;

  #region OKDialog周り

  // ダイアログの表示。タイトルとメッセージを指定する
  public GameObject ShowOKDialog(string title, string message)
  {
    okDialog.SetActive(true);
    OKDialogController dialogController = okDialog.GetComponent<OKDialogController>();

    // ダイアログに文字列を設定
    dialogController.SetMessage(title, message);

    // Returns the same dialog object so the caller can adjust it further.
    return okDialog;
  }

  // ダイアログを非表示にする
  public void HideOKDialog()
  {
    okDialog.SetActive(false);
  }

	// ダイアログのボタンに表示する文字列を変更する
	public void SetOKDialogButtonLabel(string label)
	{
		OKDialogController dialogController = okDialog.GetComponent<OKDialogController>();

		// ダイアログのボタンに表示する文字列を変更する
		dialogController.SetButtonLabel(label);
	}

  #endregion
}
