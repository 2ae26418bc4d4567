/*
 * Runs the town submenu. Entering it starts a guide story script for the current area, hides the
 * footer, and sets whether the church button is usable from a clear flag. Gacha and inn actions
 * run as dialogs followed by server requests, and they steer the story script to named points such
 * as "EndGacha" and "RestEnd". Leaving goes through the story: PopMenu jumps to "Bye", and the end
 * action registered in Init pops the panel, while OnDisable stops the script and restores the
 * footer.
 */
using UnityEngine;
using System;
using Data;
using Network;
using Demo;

namespace Menu {
public class TownMenuController : SubMenuController
{
	public UISprite churchButton;
	
	public override void Init (SubMenuParam param)
	{	
		menuController.FadeIn (0.1f, 0.3f);
		
		// The part after the first "-" of the area ID is the map index, so "1-3" gives 3. An ID
		// with no "-" keeps int.MaxValue.
		string[] splitAreaMap = menuController.UserData.MapAreaID.Split ("-".ToCharArray ());
		
		int currMapIndex = int.MaxValue;

		if (splitAreaMap.Length > 1) {
			currMapIndex = int.Parse (splitAreaMap [1]);
		}

		UserFlagData flag = menuController.LoginData.UserFlag.GetFlag ("FieldClearMap1");

		// The church is usable only when the "FieldClearMap1" flag exists and its value is at
		// least the map index. For map 3, a flag value of 2 disables it and 3 enables it.
		SetChurchButtonEnabled (! (flag == null || flag.Value < currMapIndex));
		
		Table.AreaData areaData = Table.TableManager.GetAreaData (menuController.UserData.MapAreaID);
		string scriptId = "town0101_01";
		if (areaData != null) {
			
			Debug.Log (areaData.GuideScript);
		
			// GuideScript is a format string that takes a pattern number. With ScriptPattern 3 and
			// a random value of 0.5, it gets (int)1.5 + 1 = 2. If the area isn't found, the
			// default script is kept.
			scriptId = string.Format (areaData.GuideScript, (int)(UnityEngine.Random.value * areaData.ScriptPattern) + 1);
			
			Debug.Log (scriptId);
		}
		
		
		StoryPlayer.PlayWithScript (scriptId, "Default");
		
		StoryPlayer.DemoCallAction (delegate(string send) {
			if (send == "NEXT") {
			}
		}
		);
		
		// The story's end triggers the real panel pop, which is how PopMenu's "Bye" jump finishes.
		StoryPlayer.DemoEndAction (delegate() {
			
			this.BasePopMenu ();
		}
		);

		// footer押下を消す
		menuController.HideFooter ();
	}

	/// <summary>
	/// Undoes what Init set up: it stops any running script and shows the footer that Init hid.
	/// </summary>
	public void OnDisable() {

		// 部屋を出たらスクリプトを強制終了
		StoryPlayer.DemoStop ();
		// FooterボタンのgameObjectを表示
		menuController.ShowFooter ();
	}
	
	/// <summary>
	/// Doesn't pop the panel itself. It blocks input and sends the story to its "Bye" point, and
	/// the end action from Init pops the panel afterwards.
	/// </summary>
	public override void PopMenu ()
	{
		menuController.ShowUIGuardTransp (true);

		PlayPositive ();
		
		StoryPlayer.GotoPoint ("Bye");
	}
	
	public void BasePopMenu ()
	{
		menuController.PopPanel(null);	
		menuController.FadeIn (0f, 0.3f);
	}

	public void Show(object sender = null)
	{
	}
	
	public void Waiting(object sender = null)
	{
	}

	/// <summary>
	/// Besides the UIButton state, the sprite and all child labels are tinted to 0.7 grey when
	/// disabled, so the button looks inactive.
	/// </summary>
	public void SetChurchButtonEnabled (bool enabled)
	{
		if (enabled) {
			churchButton.spriteName = "PrimaryButton";
			churchButton.color = Color.white;
			UILabel[] labels = churchButton.GetComponentsInChildren<UILabel> ();
			
			foreach (UILabel label in labels) {
				
				label.color = Color.white;
			}
		} else {
			
			churchButton.spriteName = "PrimaryButton_Disabled";
			churchButton.color = new Color (0.7f, 0.7f, 0.7f);
			UILabel[] labels = churchButton.GetComponentsInChildren<UILabel> ();
			
			foreach (UILabel label in labels) {
				
				label.color = new Color (0.7f, 0.7f, 0.7f);
			}
		}
		
		UIButton button = churchButton.GetComponent<UIButton>();
		
		if (button != null) {
			
			button.isEnabled = enabled;
		}

	}

	public void OnPressChurch ()
	{
		PlayPositive ();	
		menuController.PushPanel (MenuController.UIPanelType.Church, null, false);
	}

	public void OnPressTownStorage ()
	{
		PlayPositive ();	
		menuController.PushPanel (MenuController.UIPanelType.TownStorage, new TownStorageParam (), true);
	}
	
	public void OnPressGacha()
	{
		PlayPositive ();	
		
		// Hiring adds one unit, so a party of 20 with a box of 20 gives 21 > 20, and the script
		// jumps to "MaxUnit" instead.
		if (menuController.UserParty.Items.Count + 1 > menuController.UserData.UnitBox) {
			
			StoryPlayer.GotoPoint ("MaxUnit");
			return;
		}
		
		string mapAreaID = menuController.LoginData.UserData.MapAreaID;
		
		Table.AreaData areaData = Table.TableManager.GetAreaData (mapAreaID);
		
		if (areaData == null) {
			
			return;
		}
		
		string tableName = areaData.TownGachaTable;
		
		menuController.ShowYesNoDialog (string.Empty, string.Format (Common.LocalizeManager.GetLocalizeString ("SysMsg_TownMenu_Hire"), menuController.UserData.FriendPoint), "OK", "Cancel", 
		delegate(YesNoDialogController e) {
			
			if (e.Result == YesNoDialogController.ResultType.No) {
				
				return;
			}
			
			// The count passed to the gacha request.
			int initSell = 1;
			
			menuController.ShowUIGuard (true);
			
			Network.GachaRequest.Request (menuController.LoginData.UserData, tableName, initSell);
			
			AutoloadSingleton<GachaRequest>.Instance.AttachResultEvent (delegate(NetworkController<GachaRequest> sender) {
				
				menuController.ShowUIGuard (false);
				
				string result = GachaRequest.Result;
				
				UserLoginData userData = new UserLoginData ();
				
				AwsJsonSerializer.Serialize (result, userData);
				
				menuController.UpdateLoginData (userData);

				string str = string.Empty;

				Table.UnitData unitData;

				// Each unit received becomes a line of its rarity star and name. Units with no
				// table entry are left out.
				foreach (UnitData element in userData.CastUnitData.Items) {
					
					unitData = Table.TableManager.GetUnitData (element.UnitID);
					
					if (unitData != null) {
						
						str += string.Format ("★{0} {1}\n", unitData.Rarity, unitData.UnitName);
					}
				}

				OKDialogController dialog = menuController.ShowOKDialog ("Success!", str, "OK", null);

				dialog.AttachOKEvent (delegate (OKDialogController dialogSender) {

					// The story continues only after the player closes the results dialog.
					StoryPlayer.GotoPoint ("EndGacha");
				});		

			}
			);
			
			AutoloadSingleton<GachaRequest>.Instance.AttachErrorEvent (delegate(NetworkController<GachaRequest> sender) {
				
				menuController.ShowUIGuard (false);
				
				OKDialogController dialog = menuController.ShowOKDialog ("Server error", GachaRequest.ErrorMsg, "OK", null);
				
				dialog.AttachOKEvent (delegate (OKDialogController dialogSender) {
					
				});		
				
			}
			);	
			
		}
		);
	}

	public void OnPressRest()
	{
		PlayPositive ();	
		
		int totalDamage = menuController.userDataController.GetPartyDamage ();
		
		// ダメージ量 * 値段で、
		float pricePerDamage = 1.0f;
		
		// Cost is 1 gold per point of party damage, so 37 damage costs 37 gold.
		int cost = (int)(pricePerDamage * (float)totalDamage);
		
		long gold = menuController.LoginData.UserData.Gold;
		
		// Undamaged parties are sent to the "FineAllUnit" point before gold is checked.
		if (totalDamage <= 0) {
			
			StoryPlayer.GotoPoint ("FineAllUnit");
			return;
		}

		if (gold < cost) {
			
			menuController.ShowOKDialog(string.Empty, string.Format (Common.LocalizeManager.GetLocalizeString ("SysMsg_TownMenu_InnLess"), cost), "OK", null);
			return;
		}
		
		YesNoDialogController dialog = menuController.ShowYesNoDialog (string.Empty, string.Format (Common.LocalizeManager.GetLocalizeString ("SysMsg_TownMenu_Inn"), cost), "YES", "NO", null);
		
		// Declared as null first so each delegate can refer to itself when it unsubscribes.
		YesNoDialogController.OnPressYesDelegate onAccept = null;
		NetworkController<InnRest>.OnResultDelegate onRequestSuccess = null;
		
		// コントローライベント生成
		onAccept = delegate(YesNoDialogController sender) {
		
			// Unsubscribes on the first Yes so the request is sent once per dialog.
			dialog.OnPressYesEvent -= onAccept;
			
			onRequestSuccess = delegate(NetworkController<InnRest> requestSender) {
				
				string result = InnRest.Result;
				
				// InnRest is a shared instance, so the handler removes itself to avoid running on
				// later requests.
				InnRest.Instance.OnResultEvent -= onRequestSuccess;
				
				// Party HP and SP are restored and saved locally before the server's user data is
				// merged in.
				menuController.userDataController.RecoverPartyFullHp ();
				
				menuController.userDataController.ResetSP ();

				menuController.userDataController.Save (null);
				
				Sound.SoundManager.PlaySE ("SE_Heal");
				
				UserLoginData userData = new UserLoginData ();
				AwsJsonSerializer.Serialize (result, userData);
				
				Sound.SoundManager.PlaySE ("GS_Gold_Get");
				menuController.UpdateLoginData (userData);
				
				StoryPlayer.GotoPoint ("RestEnd");
			}
			;
			
			AutoloadSingleton<InnRest>.Instance.OnResultEvent += onRequestSuccess;	
			
			InnRest.Request (menuController.LoginData.UserData, totalDamage);
			
			// The rest scene plays while the request is in flight, and the result handler moves
			// the story to "RestEnd".
			StoryPlayer.GotoPoint ("RestStart");
		}
		;
		
		// イベントの登録
		dialog.OnPressYesEvent += onAccept;
	}
}

public class TownStorageParam : UnitListParam
{	
}

}
