/*
 * Shows a simple message: SetMessage fills the title and the message. OnPressOK fires the attached
 * event and the one-shot action, clears them, blanks and hides the dialog, then starts the base
 * close.
 */
using Common;
using UnityEngine;

public class OKDialogController : Menu.DialogController
{
	public UILabel messageLabel;
	public UILabel okButtonLabel;
	
	protected string defaultTitle = "Information";
	
	public System.Action<OKDialogController> OnPressAction;
		
	/// <summary>
	/// Holds the one handler added by AttachOKEvent; attaching again first detaches it, so at most
	/// one handler registered this way is active.
	/// </summary>
	protected OnPressOKDelegate activePressOKDelegate;

	/// <summary>
	/// title と message を設定する
	/// ※titleが空文字の場合はデフォルトが使われる
	/// </summary>
	/// <param name="title"></param>
	/// <param name="message"></param>
	public void SetMessage(string title, string message)
	{
		// Only an empty string selects the default title; a null title is passed through
		// unchanged.
		if(title == string.Empty) {
			title = this.defaultTitle;
		}
		titleLabel.text = title;
		messageLabel.text = message;
	}

	/// <summary>
	/// message を設定する
	/// ※titleはデフォルトが使われる
	/// </summary>
	public void SetMessage(string message)
	{
		titleLabel.text = this.defaultTitle;
		messageLabel.text = message;
	}
	
	public void SetButtonLabel(string text)
	{
		this.okButtonLabel.text = text;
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
		
		// Cleared after firing so each registration runs for one press only.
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
		// Labels are blanked so a reused dialog starts without the previous message.
		titleLabel.text = string.Empty;
		messageLabel.text = string.Empty;
	}

	public event OnPressOKDelegate OnPressOKEvent;
	public delegate void OnPressOKDelegate(OKDialogController sender);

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
