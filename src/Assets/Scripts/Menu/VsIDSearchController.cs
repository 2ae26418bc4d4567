/*
 * Finds an opponent by search ID and, after confirmation, starts a PvP battle with them. Init
 * shows the player's own search ID. Search normalizes the typed ID and shows the UI guard. It then
 * attaches the completion callback to UserFind, and only after that sends the request. On success
 * the callback reads the found user and asks a yes/no question. Yes calls BeginBattle, which sends
 * the battle request, hands the battle settings to the loading controller and loads the battle
 * scene.
 */
using Data;
using Network;

namespace Menu
{
	/// <summary>
	/// 対戦相手の検索コントローラー
	/// </summary>
	public class VsIDSearchController : SubMenuController
	{
		public UIInput codeInput;
		public UILabel codeLabel;
		public UIInput searchField;
		public UIButton searchButton;

		public override void Init (SubMenuParam param)
		{
			ClearField ();
			codeLabel.text = string.Format ("{0}",menuController.UserData.SearchID);
			codeInput.value = menuController.UserData.SearchID;
		}

		public void ClearField ()
		{
			searchField.value = string.Empty;
			searchField.UpdateLabel ();
		}

		/// <summary>
		/// 検索
		/// </summary>
		public void Search ()
		{
			if (searchField == null) {
				return;
			}
			// The normalized ID is written back, so the field shows exactly what was searched.
			string searchID = Util.SearchID.Normalize (searchField.value);
			searchField.value = searchID;

			menuController.ShowUIGuard (true);
			// The callback is set before Request is called, so it is already in place when the
			// response arrives.
			Network.UserFind.Instance.onEnd = n =>
			{
				// The guard is removed on both the failure path and the success path.
				menuController.ShowUIGuard (false);

				if (Network.UserFind.Status == Network.NetworkStatus.Faild)
				{
					// The dialog action is empty, so OK just closes the dialog and the typed ID
					// stays in the field.
					menuController.ShowOKDialog(string.Empty,n.error,"OK").OnPressAction = dialog =>
					{
					};
					return;
				}

				ClearField ();

				string result = Network.UserFind.Result;

				// The result string is passed with findData, whose FriendUserData gives the name
				// shown and the ID used for the battle.
				UserFindData findData = new UserFindData (null, null);
				AwsJsonSerializer.Serialize (result, findData);

				menuController.ShowYesNoDialog (string.Empty, string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_VSIDSearch_Comf"), findData.FriendUserData.UserName), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"), obj => {
					if(obj.Result == YesNoDialogController.ResultType.Yes){
						BeginBattle (findData.FriendUserData.UserID);
					}
				});

			};
			UserFind.Request (menuController.UserData, searchID);
		}

		/// <summary>
		/// Raises the text submit event.
		/// </summary>
		public void OnTextSubmit ()
		{
			Search ();
		}
		/// <summary>
		/// The transfer data must be set before LoadLevel so the battle scene can receive it; the
		/// music and ambient sounds are stopped with a 1f argument while the scene loads.
		/// </summary>
		protected void BeginBattle(int enemyId){
			VsBattleRequest.Request(menuController.UserData,enemyId);
			Data.BattleFieldData battleData = new Data.BattleFieldData();
			battleData.loginData = menuController.LoginData;
			battleData.bgType = Data.BattleBGType.Boss;
			battleData.battleMode = Data.BattleModeType.Pvp;
			battleData.VsEnemyID = enemyId;
			LoadingController.SetTransferData(battleData);
			LoadingController.LoadLevel("Battle",LoadingController.LoadingOption.Default);
			Sound.SoundManager.StopBGM(1f);
			Sound.SoundManager.StopAllEnvironment(1f);
		}
	}
}
