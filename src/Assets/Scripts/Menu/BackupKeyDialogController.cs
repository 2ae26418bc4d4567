/*
 * Shows a transfer code with its expiry. When OK is pressed it notifies the attached event handler
 * and the one-shot action, then hides itself and runs the base close.
 */
using Common;
using UnityEngine;

public class BackupKeyDialogController : Menu.DialogController
{
	public UILabel userKeyLabel;
	public UILabel expireLabel;
	public UIInput userKeyInput;
	
	protected string defaultTitle = "Information";
	
	public System.Action<BackupKeyDialogController> OnPressAction;
		
	/// <summary>
	/// Holds the single delegate added through AttachOKEvent so it can be removed again; handlers
	/// added directly to the event are not tracked here.
	/// </summary>
	protected OnPressOKDelegate activePressOKDelegate;

	/// <summary>
	/// 引き継ぎコードのセット
	/// </summary>
	/// <param name="code"></param>
	public void SetCode(string code, string expire)
	{
		userKeyLabel.text = code;
		userKeyInput.value = code;
		expireLabel.text = expire;
	}
	
	/// <summary>
	/// クローズ処理
	/// </summary>
	public void OnPressOK()
	{
		if(OnPressOKEvent != null) {
			Common.Debug.Log("Emit Event");
			OnPressOKEvent(this);
		}
		if(this.OnPressAction != null) {
			this.OnPressAction(this);
		}
		Common.Debug.Log("PressOK");
		Sound.SoundManager.PlaySE("GS_Select_Positive");
		
		// Both listeners are cleared after firing, so a later press needs a fresh registration.
		this.OnPressAction = null;
		DetachPressOKEvent();
		OnCloseDialog();
		this.Close();
	}

	/// <summary>
	/// ダイアログを閉じる時の処理
	/// </summary>
	public virtual void OnCloseDialog()
	{
		gameObject.SetActive(false);
	}

	public event OnPressOKDelegate OnPressOKEvent;
	public delegate void OnPressOKDelegate(BackupKeyDialogController sender);

	public void AttachOKEvent(OnPressOKDelegate e)
	{
		DetachPressOKEvent();
		OnPressOKEvent += e;
		activePressOKDelegate = e;
	}

	public void DetachPressOKEvent()
	{
		if(activePressOKDelegate == null ) return;
		OnPressOKEvent -= activePressOKDelegate;
		activePressOKDelegate = null;
	}
}
