/*
 * Reads the typed text on OK, passes it to the callback, then hides the dialog and runs the base
 * close.
 */
using System;
using Common;
using UnityEngine;

namespace Menu
{
	public class TextInputDialogController : DialogController
	{
		public UILabel inputLabel;

		public Action<TextInputDialogController> OnPressEvent;

		public string Text
		{
			get;
			protected set;
		}
		
		public void OnPressOK()
		{
			// Stored before the callback so the handler sees it.
			this.Text = this.inputLabel.text;
			if(this.OnPressEvent != null) {
				this.OnPressEvent(this);
			}
			this.OnCloseDialog();
		}
		
		/// <summary>
		/// ダイアログを閉じる時の処理
		/// </summary>
		public virtual void OnCloseDialog()
		{
			gameObject.SetActive(false);
			Close();
		}
	};
}
