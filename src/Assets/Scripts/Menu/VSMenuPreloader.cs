using System;
using UnityEngine;

using Network;
using Util;

namespace Menu	{
	public class VSMenuPreloader : ISubMenuPreloader	{
		private static string result_;
		private static string error_;

		private System.Action<VSMenuPreloader> resultAction_;

		public string Result	{ get { return result_; } }
		public string Error		{ get { return error_; } }

		public static ISubMenuPreloader Create()	{
			return new VSMenuPreloader();
		}

		public void Preload(MenuController menu)	{
			int unixTimeStamp = (int)Util.Time.GetUnixTimeSeconds(DateTime.Now);
			if (string.IsNullOrEmpty(result_) ||
				PlayerPrefs.GetInt("VsDataCheckedTime", 0) + 30 < unixTimeStamp)	{
				this.Request(menu);
				PlayerPrefs.SetInt("VsDataCheckedTime", unixTimeStamp);
			}
			else	{
				this.Invoke(this.resultAction_);
			}
		}

		private void Request(MenuController menu)	{
			result_ = string.Empty;
			error_ = string.Empty;
			VsDataRequest.Request(menu.UserData, string.Empty);
			AutoloadSingleton<VsDataRequest>.Instance.AttachResultEvent((sender) => {
				result_ = sender.result;
				this.Invoke(this.resultAction_);
			});

			AutoloadSingleton<VsDataRequest>.Instance.AttachErrorEvent((sender) => {
				error_ = sender.error;
				this.Invoke(this.resultAction_);
			});
		}

		public void AttachEvent(System.Action<VSMenuPreloader> action)	{
			if (!string.IsNullOrEmpty(Result) || !string.IsNullOrEmpty(Error) ){
				this.Invoke(action);
			}
			else	{
				resultAction_ = action;
			}
		}

		private void Invoke(System.Action<VSMenuPreloader> action)	{
			if (action != null)	{
				action(this);
				action = null;
			}
		}
	}
}
