/*
 * Shows the user's current friend, the friend count and follow or unfollow buttons, and sends
 * Follow, Unfollow and ByeFriend requests. Reload reads everything from menuController.LoginData,
 * so each success handler first replaces the login data with the server response. Every request
 * pairs a success and an error handler that both unsubscribe from the shared singleton when either
 * one runs, and the UI guard stays up until then. FindAnother asks for confirmation, releases the
 * friend with ByeFriend, then opens the Adventurer panel.
 */
using UnityEngine;
using Network;
using Data;

namespace Menu
{
	using Localization = Common.LocalizeManager;
	public class CurrentFriendController : SubMenuController {
		public UserListIconController userIcon;
		public UILabel counterLabel;
		// フォローボタン系
		public GameObject followButton;
		public GameObject unfollowButton;

		protected int _counter;
		/// <summary>
		/// Setting the count writes it into the localized count text, so counterLabel must be
		/// assigned before use; Reload checks this.
		/// </summary>
		public int Counter
		{
			get
			{
				return _counter;
			}
			set
			{
				_counter = value;
				string format = Localization.GetLocalizeString("UILabel_currentfriend_count");
				counterLabel.text = string.Format(format, _counter);
			}
		}

		/// <summary>
		/// Both Start and Init reload, so the panel is refreshed when first created and each time
		/// it is opened again.
		/// </summary>
		public void Start ()
		{
			Reload();
		}

		public override void Init(SubMenuParam param)
		{
			Reload();
		}

		public void ShowFriendDetail()
		{
			if (userIcon != null)
			{
   				// Shows the detail of the friend's unit held by the icon.
   				menuController.PushUnitDetail(userIcon.UnitData, null);
			}
		}

		public void Reload()
		{
			if (userIcon != null)
			{
    			userIcon.FriendData = menuController.LoginData.UserData.FriendData;
			}
			if (counterLabel != null)
			{
				int friendCount = menuController.LoginData.UserData.FriendCount;
				Counter = friendCount;
			}
			
			// IsFollowing equal to 1 means followed; exactly one of the two buttons is active.
			bool bFollowing = (menuController.LoginData.UserData.FriendData.IsFollowing == 1);
			if (followButton != null)
			{
				followButton.SetActive(!bFollowing);
			}
			if (unfollowButton != null)
			{
				unfollowButton.SetActive(bFollowing);
			}
		}

		protected int restCount;
		/// <summary>
		/// Writes the bare number into the same counterLabel, replacing the text set by Counter.
		/// </summary>
		public int RestCount
		{
			get
			{
				return restCount;
			}

			set
			{
				counterLabel.text = value.ToString();
				restCount = value;
			}
		}

		public void FollowFriend()
		{
			int friendID = menuController.LoginData.UserData.FriendID;
			// Already-followed friends get a message and no request is sent.
			if (menuController.LoginData.UserData.FriendData.IsFollowing == 1)
			{
				// 既にフォローされてる
				menuController.ShowOKDialog(string.Empty, Localization.GetLocalizeString("SysMsg_CurrentFriend_Already"), "OK");
				return;
			}
			
			Network.NetworkController<Network.Follow>.OnResultDelegate onRequestSuccess = null;
			Network.NetworkController<Network.Follow>.OnErrorDelegate onError = null;
			
			onRequestSuccess = delegate (Network.NetworkController<Network.Follow> requestSender)
			{
				menuController.ShowUIGuard(false);
				AutoloadSingleton<Network.Follow>.Instance.OnResultEvent -= onRequestSuccess;
				AutoloadSingleton<Network.Follow>.Instance.OnErrorEvent -= onError;
				string result = Network.NetworkController<Network.Follow>.Result;
				
				// 成功ダイアログ
				OKDialogController.OnPressOKDelegate onPress = null;
				// The response is applied before the dialog opens, but Reload waits until the user
				// presses OK.
				UserLoginData _loginData = new UserLoginData();
				AwsJsonSerializer.Serialize(result, _loginData);
				menuController.UpdateLoginData(_loginData);
				OKDialogController dialog = null;
				onPress = delegate (OKDialogController _sender) {
					dialog.OnPressOKEvent -= onPress;
					
					Reload();
				};
				dialog = menuController.ShowOKDialog(string.Empty, Localization.GetLocalizeString("SysMsg_CurrentFriend_Scceeded"), "OK");
				dialog.OnPressOKEvent += onPress;
			};
			onError = delegate (Network.NetworkController<Network.Follow> requestSender)
			{
				menuController.ShowUIGuard(false);
				AutoloadSingleton<Network.Follow>.Instance.OnResultEvent -= onRequestSuccess;
				AutoloadSingleton<Network.Follow>.Instance.OnErrorEvent -= onError;
				menuController.ShowOKDialog(string.Empty, Network.NetworkController<Network.Follow>.ErrorMsg, "OK");
				// Reload after an error redraws the buttons from the unchanged login data.
				Reload();
			};

			AutoloadSingleton<Network.Follow>.Instance.OnResultEvent += onRequestSuccess;
			AutoloadSingleton<Network.Follow>.Instance.OnErrorEvent += onError;
			Network.Follow.Request(menuController.LoginData.UserData, friendID);
			menuController.ShowUIGuard(true);
		}
		
		public void UnfollowFriend()
		{
			int friendID = menuController.LoginData.UserData.FriendID;
			// A friend not yet followed gets a message and no request is sent.
			if (menuController.LoginData.UserData.FriendData.IsFollowing != 1)
			{
				menuController.ShowOKDialog(string.Empty, Localization.GetLocalizeString("SysMsg_CurrentFriend_Notyet"), "OK");
				return;
			}
			
			Network.NetworkController<Network.Unfollow>.OnResultDelegate onRequestSuccess = null;
			Network.NetworkController<Network.Unfollow>.OnErrorDelegate onError = null;
			
			onRequestSuccess = delegate (Network.NetworkController<Network.Unfollow> requestSender)
			{
				menuController.ShowUIGuard(false);
				string result = Network.NetworkController<Network.Unfollow>.Result;
				AutoloadSingleton<Network.Unfollow>.Instance.OnResultEvent -= onRequestSuccess;
				AutoloadSingleton<Network.Unfollow>.Instance.OnErrorEvent -= onError;
				UserLoginData _loginData = new UserLoginData();
				AwsJsonSerializer.Serialize(result, _loginData);
				menuController.UpdateLoginData(_loginData);
				// Unlike follow, the view is reloaded at once with no success dialog.
				Reload();
			};
			onError = delegate (Network.NetworkController<Network.Unfollow> requestSender)
			{
				menuController.ShowUIGuard(false);
				AutoloadSingleton<Network.Unfollow>.Instance.OnResultEvent -= onRequestSuccess;
				AutoloadSingleton<Network.Unfollow>.Instance.OnErrorEvent -= onError;
				menuController.ShowOKDialog(string.Empty, Network.NetworkController<Network.Unfollow>.ErrorMsg, "OK");
				Reload();
			};

			AutoloadSingleton<Network.Unfollow>.Instance.OnResultEvent += onRequestSuccess;
			AutoloadSingleton<Network.Unfollow>.Instance.OnErrorEvent += onError;
			Network.Unfollow.Request(menuController.LoginData.UserData, friendID);
			menuController.ShowUIGuard(true);
		}

		public void PokeFriend()
		{

		}

		public void FindAnother()
		{
			// 冒険者を探しに行きます
			YesNoDialogController dialog = menuController.ShowYesNoDialog(string.Empty,
																			Localization.GetLocalizeString("SysMsg_CurrentFriend_Other"), "YES", "NO");
			YesNoDialogController.OnPressYesDelegate onAccept = null;
			// Handlers are declared outside onAccept so each can remove the other when it runs.
			Network.NetworkController<Network.ByeFriend>.OnResultDelegate onRequestSuccess = null;
			Network.NetworkController<Network.ByeFriend>.OnErrorDelegate onError = null;
			onAccept = delegate (YesNoDialogController sender) {
				dialog.OnPressYesEvent -= onAccept;
				onRequestSuccess = delegate (Network.NetworkController<Network.ByeFriend> requestSender) {
					menuController.ShowUIGuard(false);
					
					string result = Network.NetworkController<Network.ByeFriend>.Result;
					AutoloadSingleton<Network.ByeFriend>.Instance.OnResultEvent -= onRequestSuccess;
					AutoloadSingleton<Network.ByeFriend>.Instance.OnErrorEvent -= onError;
					
					UserLoginData _loginData = new UserLoginData();
					AwsJsonSerializer.Serialize(result, _loginData);
					menuController.UpdateLoginData(_loginData);

					// YESの場合は冒険者一覧を表示する
					menuController.PushPanel(MenuController.UIPanelType.Adventurer);

					//ユニットのパーティー編成状況を更新する（Unitの見た目を変更するため）
					menuController.userDataController.SetupPartyUnits();
				};
				onError = delegate (Network.NetworkController<Network.ByeFriend> requestSender) {
					menuController.ShowUIGuard(false);
					AutoloadSingleton<Network.ByeFriend>.Instance.OnResultEvent -= onRequestSuccess;
					AutoloadSingleton<Network.ByeFriend>.Instance.OnErrorEvent -= onError;
					menuController.ShowOKDialog(string.Empty, Network.NetworkController<Network.ByeFriend>.ErrorMsg, "OK");
				};
				AutoloadSingleton<Network.ByeFriend>.Instance.OnResultEvent += onRequestSuccess;
				AutoloadSingleton<Network.ByeFriend>.Instance.OnErrorEvent += onError;
				// The request carries only the user data; the server decides which friend is
				// released.
				Network.ByeFriend.Request(menuController.LoginData.UserData);
				menuController.ShowUIGuard(true);
			};

			dialog.OnPressYesEvent += onAccept;
		}
	}
}
