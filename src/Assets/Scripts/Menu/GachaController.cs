/*
 * Runs the gacha draw screen. Each button handler pauses the carousel and, for premium draws,
 * first asks the user to confirm the crystal price. All paths end in ExecuteGacha, which checks
 * unit-box capacity, raises the UI guard and sends a GachaRequest. OnResult parses the returned
 * login data, refreshes the menu's copy and pushes the GachaCast panel with the drawn units.
 * OnError lowers the guard and, when the shared shouldRetry flag is set, offers a Retry button
 * that resends after one second.
 */
using UnityEngine;
using Common;
using System.Collections.Generic;
using Data;

namespace Menu
{
	public class GachaController : SubMenuController
	{
		protected bool waitForServer = false;
		/// <summary>
		/// Overwritten by every ExecuteGacha call and read by OnError to choose between a plain OK
		/// dialog and a Retry dialog; in this class only PremiumFree01 passes true.
		/// </summary>
		protected bool shouldRetry = false;

		public GameObject noahOfferButton;

		public ScrollViewSnap scrollSnap;

		public GameObject nextArrow;
		public GameObject secondGacha;

		public override void Init(SubMenuParam param)
		{
			nextArrow.SetActive(true);
			secondGacha.SetActive(true);

			if(noahOfferButton != null) {
				noahOfferButton.SetActive(NoahController.IsOfferActivated());
			}

			// The carousel is unpaused first and paused again only while the flag lookup returns
			// null, so the final pause state depends on that flag alone.
			scrollSnap.PauseSwitch(false);
			if (menuController.LoginData.UserFlag.GetFlag("DemoFlag_demo0001_2") == null) {
				scrollSnap.PauseSwitch(true);
			}
		}

		public void Update()
		{
		}

		public void PremiumFree01()
		{
			AnalyticsTracker.TrackEvent("Gacha", "PremiumFree01", "Crystal", 1);
			ExecuteGacha("PremiumFree01", 1, true);
		}

		public void Premium01()
		{
			Premium("Premium01", 1);
		}

		public void Premium11()
		{
			Premium("Premium11", 11);
		}

		public void Premium02()
		{
			Premium("Premium02", 1);
		}

		public void Premium12()
		{
			Premium("Premium12", 11);
		}

		protected void Premium(string id, int count)
		{
			scrollSnap.PauseSwitch(true);
			// A count of 11 selects the 11-draw wording; every other count uses the single-draw
			// wording.
			bool is_10cnt = (count == 11);
			int crystal = Table.TableManager.GetGachaTableInfo(id).Price;
			string message = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_GachaCont_Confirm"), crystal, is_10cnt ? Common.LocalizeManager.GetLocalizeString("SysMsg_GachaCont_11ren") : Common.LocalizeManager.GetLocalizeString("SysMsg_GachaCont_One"));
			menuController.ShowYesNoDialog("Info", message, Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"), (YesNoDialogController obj) =>
			{
				if (obj.Result == YesNoDialogController.ResultType.Yes)
				{
					AnalyticsTracker.TrackEvent("Gacha", id, "Crystal", count);
					ExecuteGacha(id, count);
					return;
				}
				else
				{
					// Declining resumes the carousel that was paused at the top of this method.
					scrollSnap.PauseSwitch(false);
				}
			});
		}

		public void Normal01()
		{
			scrollSnap.PauseSwitch(true);
			AnalyticsTracker.TrackEvent("Gacha", "Normal01", "FriendPoint", 1);
			ExecuteGacha("Normal01", 1);
		}

		public void Exp01()
		{
			scrollSnap.PauseSwitch(true);
			AnalyticsTracker.TrackEvent("Gacha", "Exp01", "FriendPoint", 10);
			ExecuteGacha("Exp01", 10);
		}

		protected void ExecuteGacha(string tableName, int count, bool shouldRetry_ = false)
		{
			shouldRetry = shouldRetry_;
			// Example: with 98 units, a box size of 100 and a count of 11, 109 > 100, so the
			// full-box dialog shows and no request is sent.
			if (menuController.UserParty.Items.Count + count > menuController.UserData.UnitBox)
			{
				menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_GachaCont_Full"), "OK", null);
				return;
			}
			menuController.ShowUIGuard(true);
			Network.GachaRequest.Request(menuController.LoginData.UserData, tableName, count);
			// Handlers are attached after the request call; RetryGacha repeats the same pairing
			// for the resent request.
			Network.GachaRequest.Instance.AttachResultEvent(OnResult);
			Network.GachaRequest.Instance.AttachErrorEvent(OnError);
		}

		protected void OnResult(Network.NetworkController<Network.GachaRequest> sender)
		{
			string result = Network.GachaRequest.Result;
			UserLoginData loginData = new UserLoginData();
			AwsJsonSerializer.Serialize(result, loginData);
			menuController.UpdateLoginData(loginData);
			GachaCastParam param = new GachaCastParam();
			// The drawn units are copied out of the parsed login data into an array for the
			// GachaCast panel parameter.
			List<UnitData> itemList = new List<UnitData>();
			foreach (UnitData item in loginData.CastUnitData.Items)
			{
				itemList.Add(item);
			}
			param.unitData = itemList.ToArray();
			menuController.PushPanel(MenuController.UIPanelType.GachaCast, param);
		}

		protected void OnError(Network.NetworkController<Network.GachaRequest> sender)
		{
			menuController.ShowUIGuard(false);
			if (!shouldRetry)
			{
				menuController.ShowOKDialog("Server error", Network.GachaRequest.ErrorMsg, "OK", null);
			}
			else
			{
				menuController.ShowOKDialog("Server error", Network.GachaRequest.ErrorMsg, "Retry", (OKDialogController dialog) =>
				{
					// After Retry is pressed, AsyncHelper delays the resend by 1.0 second.
					Util.AsyncHelper.SetTimeout(RetryGacha, 1.0f);
				});
			}
		}

		protected void RetryGacha()
		{
			Network.GachaRequest.Retry();
			Network.GachaRequest.Instance.AttachResultEvent(OnResult);
			Network.GachaRequest.Instance.AttachErrorEvent(OnError);
		}

		public void OnPressNoahOffer()
		{
			NoahController.OpenOffer(menuController.UserData.UserID);
		}
	}
}
