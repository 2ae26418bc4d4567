/*
 * Drives the shop submenu, which shows limited-time crystal offers, sells stamina recovery and
 * unit-box expansion, and grants a once-per-day full stamina refill after the player shares a
 * post. Init decides which offer banners appear and schedules a few delayed table relayouts, and
 * Update then refreshes the offer countdown and the share cooldown every frame. The share reward
 * runs across app suspension: a "SnsStaminaRecoverState" string in PlayerPrefs moves from Begin to
 * Open to Request as the player shares, leaves the app and comes back. Update notices Request and
 * sends the server request. Purchases follow one pattern: send the request, attach result and
 * error handlers, then raise the UI guard until a handler releases it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using Network;
using Data;
using Table;
using Common;
using Util;

namespace Menu {
public class ShopMenuController : SubMenuController
{
	public GameObject noahOfferButton;
	public UITable table;
	public UIScrollView scroll;
	public GameObject offer1st;
	public GameObject offer48;
	public UILabel offer48Time;
	public GameObject sellBadge;
	/// <summary>
	/// Set in Init only when the "cry102" product still has time left; Update reads its
	/// AvailabilityHours for as long as offer48 stays active.
	/// </summary>
	protected Product offer48Data;
	public UILabel snsRecoverTime;
	public UISprite snsRecoverTimeBg;
	public GameObject snsButtonCover;
	public GameObject snsButton;

	/// <summary>
	/// Counts the delayed ResetTable calls so the relayout chain started by Init stops after a
	/// fixed number of passes.
	/// </summary>
	protected int resetCount = 0;
	/// <summary>
	/// Failed share-reward requests since the last share; reset to 0 each time a new share starts.
	/// </summary>
	protected int snsRecoverRetry;

	/// <summary>
	/// Request body for the stamina-set call. It is serialized with LitJson, so the field names
	/// become the JSON keys.
	/// </summary>
	private class StaminaSetRequest
	{
		public int UserID;
		public double Stamina;
		public long StaminaUpdateTime;
	}
	
	public override void Init (SubMenuParam param)
	{
		if (noahOfferButton != null) {
		
			noahOfferButton.SetActive(NoahController.IsOfferActivated());
		}

		if (snsButton != null) {
			snsButton.gameObject.SetActive(true);
		}


		if (offer1st != null) {
		
			offer1st.SetActive(false);
		}
		
		if (offer48 != null) {
		
			offer48.SetActive(false);
		}
		
		// Offers are matched by product ID: "cry101" shows the first-purchase banner, and "cry102"
		// shows the timed banner only while its time limit is still positive.
		if (menuController.UserData.Products != null && menuController.UserData.Products.Items.Count > 0) {
		
			foreach (Product element in menuController.UserData.Products.Items) {
			
				if (element.ProductID == "cry101") {
				
					if (offer1st != null) {
					
						offer1st.SetActive(true);
					}
				} else if (element.ProductID == "cry102") {
				
					if (offer48 != null) {
					
						if (StoreUtil.CalcTimeLimit(menuController.UserData, element.AvailabilityHours) > 0) {
						
							offer48.SetActive(true);
							offer48Data = element;
						}
					}
				}
			}
		
			if (sellBadge != null) {
			
				sellBadge.SetActive(false);
			}
		} else {
			if (sellBadge != null) {
			
				sellBadge.SetActive(false);
			}
		}
		
		// Relayouts run on a delay, and the counter is reset here so each opening of the menu gets
		// the full series of passes.
		resetCount = 0;
		Invoke ("ResetTable", 0.1f);
	}
	
	protected void ResetTable ()
	{
		if (table != null) {
		
			table.repositionNow = true;
		}
		
		if (scroll != null) {
		
			scroll.ResetPosition();
		}
		
		// Post-increment check: the count goes 0 to 4 and reschedules each time, then stops at 5,
		// so one Init runs ResetTable six times, about 0.1 s apart.
		if (resetCount++ < 5) {
		
			Invoke ("ResetTable", 0.1f);
		}
	}
	
	public void Update ()
	{
		if (offer48 != null && offer48.activeSelf) {
		
			int time = StoreUtil.CalcTimeLimit (menuController.UserData, offer48Data.AvailabilityHours);
			int hour = Util.Time.GetHour (time);
			int min = Util.Time.GetMin (time);
			
			// The countdown is drawn before the expiry check, so the banner hides on the frame the
			// limit goes negative.
			offer48Time.text = string.Format ("{0}:{1:D2}", hour, min);
			
			if (time < 0) {
			
				offer48.SetActive (false);
			}
		}
		
		if (snsRecoverTime != null) {
			long nowUnixTimestamp = Util.Time.GetUnixTimeMilliseconds (DateTime.Now);
			// The last reward time is stored in whole seconds and converted to milliseconds here.
			// A stored 0 gives a huge difference, so the cooldown UI stays hidden.
			long prevTimestamp = PlayerPrefs.GetInt ("SnsStaminaRecovereTime", 0) * 1000L;
			long dif = nowUnixTimestamp - prevTimestamp;
			// More than 24 hours since the last reward hides the countdown and the cover over the
			// share button. Otherwise the remaining time is shown, for example 1 hour elapsed
			// leaves 23 hours.
			if (dif > 24 * 60 * 60 * 1000) {
				snsRecoverTime.gameObject.SetActive (false);
				snsRecoverTimeBg.gameObject.SetActive (false);
				snsButtonCover.SetActive (false);
			} else {
				int time = 24 * 60 * 60 * 1000 - (int)dif;
				int hour = Util.Time.GetHour (time);
				int min = Util.Time.GetMin (time);
				
				snsRecoverTime.gameObject.SetActive (true);
				snsRecoverTimeBg.gameObject.SetActive (true);
				snsButtonCover.SetActive (true);
				snsRecoverTime.text = string.Format ("あと {0}:{1:D2}", hour, min);
			}
		}
		// Polls the persisted state every frame. RecoverStaminaSnsReq changes it to "Connecting"
		// straight away, so a single Request sends just one call.
		string recoverRequest = PlayerPrefs.GetString ("SnsStaminaRecoverState", string.Empty);
		if (recoverRequest.Equals ("Request")) {
			RecoverStaminaSnsReq ();
		}
	}
	
	public void OnPressCrystalBuy ()
	{
		menuController.PushPanel (MenuController.UIPanelType.CrystalShop, null, false);
	}

	public void OnPressRecoverStamina ()
	{
		// Stamina is rounded up before the comparison, so 49.2 against a max of 50 counts as full
		// and no purchase is offered.
		if (Mathf.CeilToInt ((float)menuController.UserData.Stamina) >= menuController.UserData.StaminaMax) {
			menuController.ShowOKDialog ("Information", LocalizeManager.GetLocalizeString("SysMsg_ShopMenu_StMax"), "OK", null);
		} else {
		
			menuController.ShowYesNoDialog ("Information", LocalizeManager.GetLocalizeString("SysMsg_ShopMenu_RecoverSt"), 
				LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), LocalizeManager.GetLocalizeString("SysMsg_Common_No"), 
				delegate(YesNoDialogController sender) {
				
				if (sender.Result == YesNoDialogController.ResultType.Yes) {
					BuySpecialItem ("STA001");
				}
			}
			);
		}
	}
	
	public void OnPressSnsRecoverStamina ()
	{
		if (Mathf.CeilToInt ((float)menuController.UserData.Stamina) >= menuController.UserData.StaminaMax) {
			menuController.ShowOKDialog ("Information", LocalizeManager.GetLocalizeString("SysMsg_ShopMenu_StMax"), "OK", null);
		} else {
			menuController.ShowYesNoDialog ("Information", LocalizeManager.GetLocalizeString ("SysMsg_ShopMenu_SnsSt"), LocalizeManager.GetLocalizeString ("SysMsg_ShopMenu_SnsPost"), LocalizeManager.GetLocalizeString ("SysMsg_ShopMenu_SnsCancel"), delegate(YesNoDialogController sender) {

				if (sender.Result == YesNoDialogController.ResultType.Yes) {
					// The post text is chosen at random from two platform-specific messages plus
					// one message for each named event in the "Dungeon" category.
					List<string> tweetStrList = new List<string> ();
					tweetStrList.Add (string.Format (LocalizeManager.GetLocalizeString ("SysMsg_ShopMenu_SnsTweetAnd"), menuController.UserData.SearchID));
					tweetStrList.Add (string.Format (LocalizeManager.GetLocalizeString ("SysMsg_ShopMenu_SnsTweetiOS"), menuController.UserData.SearchID));
					foreach (EventData eventData in menuController.UserData.Events.Items) {
						if (eventData.Name != null && eventData.Name != string.Empty && eventData.Category == "Dungeon") {
							tweetStrList.Add (string.Format (LocalizeManager.GetLocalizeString ("SysMsg_ShopMenu_SnsTweetEve"), eventData.Name));
						}
					}
					// Saved before sharing so the state survives while the app is in the
					// background; OnApplicationPause then carries it forward.
					PlayerPrefs.SetString("SnsStaminaRecoverState", "Begin");
					PlayerPrefs.Save ();
					snsRecoverRetry = 0;
					// Random.Range with int arguments excludes the upper bound, so the index
					// always falls inside the list.
					SocialConnector.Share (tweetStrList [UnityEngine.Random.Range (0, tweetStrList.Count)] + " #ソウルナイツ #SoulKnights\r\n", "https://goo.gl/hD2jKr");
				}
			}
			);
		}
	}
	
	protected void RecoverStaminaSnsReq ()
	{
		// Marking the request as in flight stops Update from sending it again on the next frame.
		PlayerPrefs.SetString ("SnsStaminaRecoverState", "Connecting");
		PlayerPrefs.Save ();
		StaminaSetRequest body = new StaminaSetRequest ();
		body.UserID = menuController.UserData.UserID;
		// The server is told stamina equals the max, a full refill stamped with the current time.
		body.Stamina = menuController.UserData.StaminaMax;
		body.StaminaUpdateTime = Util.Time.GetUnixTimeMilliseconds (DateTime.Now);
		string bodyJson = LitJson.JsonMapper.ToJson (body);
		menuController.ShowUIGuard (true);
		NetworkRequest.Request (menuController.UserData.UserID, Define.UserStaminaSetURL, bodyJson);
		NetworkRequest.Instance.AttachResultEvent (delegate(NetworkController<NetworkRequest> obj)
		{
			menuController.ShowUIGuard (false);
			long nowUnixTimestamp = Util.Time.GetUnixTimeMilliseconds (DateTime.Now);
			// Success starts the 24-hour cooldown Update shows, clears the state and refills
			// stamina locally to match the server.
			PlayerPrefs.SetInt ("SnsStaminaRecovereTime", (int)(nowUnixTimestamp / 1000L));
			PlayerPrefs.SetString ("SnsStaminaRecoverState", string.Empty);
			PlayerPrefs.Save ();
			menuController.userDataController.RecoverStamina ();
		}
		);
		NetworkRequest.Instance.AttachErrorEvent (delegate(NetworkController<NetworkRequest> obj)
		{
			menuController.ShowUIGuard (false);
			// Setting Request again makes Update retry on a later frame. The fifth failure gives
			// up and clears the cooldown, so the share button is usable again.
			if (++snsRecoverRetry < 5) {
				PlayerPrefs.SetString ("SnsStaminaRecoverState", "Request");
			} else {
				PlayerPrefs.SetString ("SnsStaminaRecoverState", string.Empty);
				PlayerPrefs.SetInt ("SnsStaminaRecovereTime", 0);
			}
			PlayerPrefs.Save ();
		}
		);
	}
	
	/// <summary>
	/// Moves the share state forward with the app lifecycle. Leaving for the share screen turns
	/// Begin into Open, and returning turns Open into Request, which Update then acts on.
	/// </summary>
	private void OnApplicationPause (bool pauseStatus)
	{       
		string recoverState = PlayerPrefs.GetString ("SnsStaminaRecoverState", string.Empty);
		if (pauseStatus) {
			if (recoverState.Equals ("Begin")) {
				PlayerPrefs.SetString ("SnsStaminaRecoverState", "Open");
			}
		} else {
			if (recoverState.Equals ("Open")) {
				PlayerPrefs.SetString ("SnsStaminaRecoverState", "Request");
			}
		}
	}
	
	public void OnPressExpandUnitBox ()
	{
		menuController.ShowYesNoDialog ("Information", LocalizeManager.GetLocalizeString("SysMsg_ShopMenu_UnitBox"), 
		LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), LocalizeManager.GetLocalizeString("SysMsg_Common_No"), 
		delegate(YesNoDialogController sender) {
					
			if (sender.Result == YesNoDialogController.ResultType.Yes) {
				BuySpecialItem ("EPU001");
			}
		}
		);
	}
	
	public void OnPressCrystalAgreement ()
	{	
		menuController.ShowYesNoDialog ("Information", LocalizeManager.GetLocalizeString("SysMsg_ShopMenu_CrystalPol"), 
		LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), LocalizeManager.GetLocalizeString("SysMsg_Common_No"), 
		delegate(YesNoDialogController sender) {
					
			if (sender.Result == YesNoDialogController.ResultType.Yes) {
						
				Application.OpenURL ("http://www.game-terms.example/terms/crystalterms/");
			}
		}
		);
	}
	
	/// <summary>
	/// Buys a special item by product ID. STA001 is the stamina refill and EPU001 is the unit-box
	/// expansion; any other ID reports the present items it granted.
	/// </summary>
	public void BuySpecialItem (string productId)
	{
		ShopSpecialBuy.Request (menuController.UserData, productId, string.Empty);

		// Handlers are attached after Request and read the static Result and ErrorMsg that the
		// request holds.
		ShopSpecialBuy.Instance.AttachResultEvent (delegate(NetworkController<ShopSpecialBuy> sender) {
			string result = ShopSpecialBuy.Result;
			
			UserLoginData mergeData = new UserLoginData ();
			AwsJsonSerializer.Serialize (result, mergeData);
			
			// Flags the stamina purchase so UpdateLoginData treats the merged data as a stamina
			// change.
			if (productId == "STA001") {
				mergeData.IsStaminaUpdate = true;
			}
			
			menuController.UpdateLoginData (mergeData);
			
			string str = string.Empty;
			if (productId == "STA001") {
				str += LocalizeManager.GetLocalizeString ("SysMsg_ShopMenu_BuySt");
			} else if(productId == "EPU001") {
				str += LocalizeManager.GetLocalizeString ("SysMsg_ShopMenu_BuyUB");
			} else if (mergeData.PresentItem != null) {
				
				foreach (PresentItemData element in mergeData.PresentItem.Items) {
					str += string.Format ("You got {0}{1}s\n", element.Value, element.Type);
				}
			}

			menuController.ShowUIGuard (false);
		
			menuController.ShowOKDialog ("Information", str, "OK", null);
		}
		);
	
		ShopSpecialBuy.Instance.AttachErrorEvent (delegate(NetworkController<ShopSpecialBuy> sender) {
			string errorMsg = ShopSpecialBuy.ErrorMsg;
		
			menuController.ShowUIGuard (false);

			menuController.ShowOKDialog ("Error", errorMsg, "OK", null);
		}
		);

		// The guard goes up last and each handler takes it down before showing its dialog.
		menuController.ShowUIGuard (true);
	}
	
	/// <summary>
	/// Buys a store product. Unlike BuySpecialItem, the UI guard stays up until the player closes
	/// the result or error dialog.
	/// </summary>
	public void BuyProduct (string productId)
	{
		ShopProductBuy.Request (menuController.UserData, productId, string.Empty);

		ShopProductBuy.Instance.AttachResultEvent (delegate(NetworkController<ShopProductBuy> sender) {
			string result = ShopProductBuy.Result;

			UserLoginData mergeData = new UserLoginData ();
			AwsJsonSerializer.Serialize (result, mergeData);
			
			menuController.UpdateLoginData (mergeData);
			
			string str = string.Empty;
			// Each present granted by the purchase becomes one "You got" line in the dialog.
			foreach (PresentItemData element in mergeData.PresentItem.Items) {
				str += string.Format ("You got {0}{1}s\n", element.Value, element.Type);
			}

			OKDialogController dialog = menuController.ShowOKDialog(string.Empty, str, "OK", null);

			// The guard comes down only on OK, so the menu stays blocked while the dialog is open.
			dialog.AttachOKEvent (delegate (OKDialogController sender2) {
				menuController.ShowUIGuard (false);	
			});
		}
		);

		ShopProductBuy.Instance.AttachErrorEvent (delegate(NetworkController<ShopProductBuy> sender) {
			string errorMsg = ShopProductBuy.ErrorMsg;
			
			OKDialogController dialog = menuController.ShowOKDialog(string.Empty, errorMsg, "OK", null);
			
			dialog.AttachOKEvent (delegate (OKDialogController sender2) {
				menuController.ShowUIGuard (false);	
			});
		}
		);
		
		menuController.ShowUIGuard (true);
	}

	public void OnPressNoahOffer ()
	{
		NoahController.OpenOffer (menuController.UserData.UserID);
	}
}

}
