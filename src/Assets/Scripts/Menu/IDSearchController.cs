/*
 * Lets the user look up another player by search ID and follow them. Search normalizes the input,
 * rejects the user's own ID and sends UserFind under the UI guard. Its onEnd callback parses the
 * result and asks for confirmation before calling FollowFriend. FollowFriend subscribes a paired
 * success handler and error handler to Follow, each of which unsubscribes both, and then sends the
 * request.
 */
using UnityEngine;
using Common;
using Network;
using Data;

namespace Menu
{
	public class IDSearchController : SubMenuController
	{
		public UIInput codeInput;
		public UILabel codeLabel;
		public UIInput searchField;
		public UIButton searchButton;
		public override void Init(SubMenuParam param)
		{
			ClearField();
			codeLabel.text = string.Format("{0}", menuController.UserData.SearchID);
			codeInput.value = menuController.UserData.SearchID;
		}

		public void ClearField()
		{
			searchField.value = string.Empty;
			searchField.UpdateLabel();
		}

		public void Search()
		{
			if (searchField == null) return;
			string inputValue = Util.SearchID.Normalize(searchField.value);
			// The normalized text is written back to the field, and that same value is compared
			// with the user's own ID and sent.
			searchField.value = inputValue;
			if (menuController.LoginData.UserData.SearchID == inputValue)
			{
				menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_IDSearch_followself"), "OK");
				return;
			}
			menuController.ShowUIGuard(true);
			// onEnd is assigned rather than added, so it replaces any earlier callback on the
			// UserFind instance.
			UserFind.Instance.onEnd = (n) =>
			{
				menuController.ShowUIGuard(false);
				if (UserFind.Status == NetworkStatus.Faild)
				{
					menuController.ShowOKDialog(string.Empty, n.error, "OK").OnPressAction = dialog => {
						return;
					};
					return;
				}
				ClearField();
				string result = UserFind.Result;
				UserFindData findData = new UserFindData();
				AwsJsonSerializer.Serialize(result, findData);
				// An IsFollowing of 1 marks a player already followed; the dialog names them and
				// the flow stops without asking to follow.
				if (findData.FriendData.IsFollowing == 1)
				{
					menuController.ShowOKDialog(string.Empty, string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_IDSearch_already"), findData.FriendUserData.UserName), "OK");
					return;
				}
				menuController.ShowYesNoDialog(string.Empty, string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_IDSearch_follow"), findData.FriendUserData.UserName), "YES", "NO").OnPressEvent = delegate(YesNoDialogController obj)
				{
					if (obj.Result == YesNoDialogController.ResultType.Yes)
					{
						FollowFriend(findData.FriendData);
					}
				};
			};
			UserFind.Request(menuController.UserData, inputValue);
		}

		public void OnTextChange()
		{
		}

		public void OnTextSubmit()
		{
			Search();
		}

		public void FollowFriend(global::Data.Friend friend)
		{
			if (friend.IsFollowing == 1)
			{
				menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_CurrentFriend_Already"), "OK", null);
				return;
			}
			// Both delegates are declared as null first so each can reference the other when
			// removing itself; otherwise handlers from earlier follows would stay subscribed to
			// the Follow events and fire again.
			NetworkController<Follow>.OnResultDelegate onRequestSuccess = null;
			NetworkController<Follow>.OnErrorDelegate onError = null;
			onRequestSuccess = delegate(NetworkController<Follow> requestSender)
			{
				Follow.Instance.OnResultEvent -= onRequestSuccess;
				Follow.Instance.OnErrorEvent -= onError;
				string result = Follow.Result;
				UserLoginData userLoginData = new UserLoginData();
				Data.AwsJsonSerializer.Serialize(result, userLoginData);
				menuController.UpdateLoginData(userLoginData);
				OKDialogController.OnPressOKDelegate onPress = null;
				OKDialogController dialog = null;
				// onPress does nothing but remove itself from the dialog on the first press.
				onPress = delegate(OKDialogController _sender)
				{
					dialog.OnPressOKEvent -= onPress;
				};
				dialog = menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_CurrentFriend_Scceeded"), "OK", null);
				// The dialog is assigned before this subscription, so the captured dialog variable
				// is set by the time onPress runs.
				dialog.OnPressOKEvent += onPress;
				ClearField();
			};
			onError = delegate(NetworkController<Follow> requestSender)
			{
				Follow.Instance.OnResultEvent -= onRequestSuccess;
				Follow.Instance.OnErrorEvent -= onError;
				menuController.ShowOKDialog(string.Empty, Follow.ErrorMsg, "OK", null);
			};
			Follow.Instance.OnResultEvent += onRequestSuccess;
			Follow.Instance.OnErrorEvent += onError;
			Follow.Request(menuController.LoginData.UserData, friend.FriendID);
		}
	}
}
