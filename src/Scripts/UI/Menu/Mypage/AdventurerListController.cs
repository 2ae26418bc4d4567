/*
 * Lists adventurers fetched from the server and lets the user summon one as their friend, reusing
 * the list building of FriendListController. OnLoad fetches only once until OnClose clears
 * isLoaded. Reload sends SearchAdventurer, deserializes the response into friends, and either
 * shows a "no one" message with an empty list or goes on to SearchFollower. OnTap asks for
 * confirmation, sends CastFriend, applies the returned login data, refreshes the party units and
 * shows a result dialog whose OK leaves for the map menu.
 */
using UnityEngine;

namespace Menu
{
	using Localization = Common.LocalizeManager;
	public class AdventurerListController : FriendListController
	{
		/// <summary>
		/// Prevents repeated fetches while the menu stays open; reset by OnClose so the next open
		/// fetches again.
		/// </summary>
		protected bool isLoaded = false;

		#region SubMenuControllerなメソッドたち
		// ロード
		public override void OnLoad(SubMenuParam param)
		{
			Common.Debug.Log(isLoaded);
			if (!isLoaded)
			{
				Reload();
				isLoaded = true;
			}
		}

		public override void OnClose()
		{
			isLoaded = false;
		}

		// 更新
		public override void Reload()
		{
			// Declared as null first so the handler can refer to itself and unsubscribe, making it
			// run for this one response only.
			Network.NetworkController<Network.SearchAdventurer>.OnResultDelegate onRequestSuccess = null;
			onRequestSuccess = delegate (Network.NetworkController<Network.SearchAdventurer> requestSender)
			{
				menuController.ShowUIGuard(false);
	
				string result = Network.NetworkController<Network.SearchAdventurer>.Result;
	
				AutoloadSingleton<Network.SearchAdventurer>.Instance.OnResultEvent -= onRequestSuccess;
	
				// リストの更新
				friends = new Data.FriendData();
				Data.AwsJsonSerializer.Serialize(result, friends);

				// With no results the list is rebuilt empty after the message instead of looking
				// up follower data.
				if(friends.Items.Count == 0)
				{
					menuController.ShowOKDialog(string.Empty,
												Localization.GetLocalizeString("SysMsg_AdventurerList_Noone"),
												"OK");
					RebuildUI(null, false);
				}else{
					// UserData -> FollowerData リストの更新
					SearchFollower();
				}
			};
			AutoloadSingleton<Network.SearchAdventurer>.Instance.OnResultEvent += onRequestSuccess;
			Network.SearchAdventurer.Request(menuController.LoginData.UserData);
			// Error handler is attached through AttachErrorEvent and is not removed in this
			// method.
			AutoloadSingleton<Network.SearchAdventurer>.Instance.AttachErrorEvent(delegate (Network.NetworkController<Network.SearchAdventurer> sender) {
				menuController.ShowUIGuard(false);
				menuController.ShowOKDialog("Server error", sender.error, "OK");
			});
	
	
			// The guard blocks input until one of the handlers hides it again.
			menuController.ShowUIGuard(true);
		}

		public override void OnTap(UserListIconController userListIcon)
		{
			YesNoDialogController dialog = menuController.ShowYesNoDialog(string.Empty,
																		  string.Format(Localization.GetLocalizeString("SysMsg_AdventurerList_Summon"), userListIcon.UserName),
																		  "YES", "NO");
			// Declared before assignment so the handler can remove itself from the dialog once
			// pressed.
			YesNoDialogController.OnPressYesDelegate onAccept = null;
			onAccept = delegate (YesNoDialogController sender) {
				dialog.OnPressYesEvent -= onAccept;
	
				Network.NetworkController<Network.CastFriend>.OnResultDelegate onRequestSuccess = null;
				Network.NetworkController<Network.CastFriend>.OnErrorDelegate onRequestFailed = null;

				onRequestSuccess = delegate (Network.NetworkController<Network.CastFriend> requestSender)
				{
					menuController.ShowUIGuard(false);
					// Both handlers are removed on either outcome so the shared CastFriend
					// instance does not run these closures for later requests.
					AutoloadSingleton<Network.CastFriend>.Instance.OnResultEvent -= onRequestSuccess;
					AutoloadSingleton<Network.CastFriend>.Instance.OnErrorEvent -= onRequestFailed;

					string result = Network.NetworkController<Network.CastFriend>.Result;
					Data.UserLoginData loginData = new Data.UserLoginData(null,null);
					Data.AwsJsonSerializer.Serialize(result, loginData);
					menuController.UpdateLoginData(loginData);

					// 召喚成功
					OKDialogController.OnPressOKDelegate onPress = null;
					OKDialogController _dialog = null;
					onPress = delegate (OKDialogController _sender) {
						_dialog.OnPressOKEvent -= onPress;
						CloseMenu();
					};
					_dialog = menuController.ShowOKDialog(string.Empty,
														  string.Format(Localization.GetLocalizeString("SysMsg_AdventurerList_Summoned"),
									 				  					userListIcon.UserName, 6)
													      , "OK");
					_dialog.OnPressOKEvent += onPress;

					//ユニットのパーティー編成状況を更新する（Unitの見た目を変更するため）
					menuController.userDataController.SetupPartyUnits();
					menuController.userDataController.InitFriendUnitSP();
				};
				// On failure the server's error message is shown and the friend list stays as it
				// was.
				onRequestFailed = delegate (Network.NetworkController<Network.CastFriend> failedRequestSender)
				{
					menuController.ShowUIGuard(false);
					AutoloadSingleton<Network.CastFriend>.Instance.OnResultEvent -= onRequestSuccess;
					AutoloadSingleton<Network.CastFriend>.Instance.OnErrorEvent -= onRequestFailed;
					string errorMsg = Network.NetworkController<Network.CastFriend>.ErrorMsg;

					menuController.ShowOKDialog(string.Empty, string.Format("{0}", errorMsg), "OK");
				};

				AutoloadSingleton<Network.CastFriend>.Instance.OnResultEvent += onRequestSuccess;
				AutoloadSingleton<Network.CastFriend>.Instance.OnErrorEvent += onRequestFailed;
				Network.CastFriend.Request(menuController.LoginData.UserData, userListIcon.FriendData.UserID);
				menuController.ShowUIGuard(true);
				Common.Debug.Log(userListIcon.FriendData.UserID);
			};

			dialog.OnPressYesEvent += onAccept;
		}
		#endregion
		
		/// <summary>
		/// Leaving this menu goes straight to the map menu.
		/// </summary>
		public override void CloseMenu()
		{
			menuController.ShowMapMenu();
		}
	}
}
