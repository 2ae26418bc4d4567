/*
 * Shows the players who follow the current user. Reload sends a Follower request and deserializes
 * the response into the inherited friends data. Each entry is marked as a follower, the count
 * label is updated, and SearchFollow runs. Tapping an entry asks, through a Yes/No dialog, to
 * unfollow a user already followed back or to follow one who is not.
 */
using Data;
using Network;
using UnityEngine;

namespace Menu
{
	public class FollowerListController : FriendListController
	{
		protected bool isLoaded;

		public UILabel numFollowerLabel;

		protected int numFollower_;

		/// <summary>
		/// Setting the count also writes it into the localized label, when the label exists.
		/// </summary>
		public int NumFollower
		{
			get
			{
				return numFollower_;
			}
			set
			{
				numFollower_ = value;
				if (numFollowerLabel != null)
				{
					string localizeString = Common.LocalizeManager.GetLocalizeString("UILabel_follower_follownum");
					numFollowerLabel.text = string.Format(localizeString, numFollower_.ToString());
				}
			}
		}

		public override void OnLoad(SubMenuParam param)
		{
			Reload();
			isLoaded = true;
		}

		public override void OnClose()
		{
			isLoaded = false;
		}

		public override void OnTap(UserListIconController sender)
		{
			Data.Friend friend = sender.FriendData;
			// IsFollowing equal to 1 means the user already follows this follower back, so the
			// dialog offers unfollow. Any other value offers follow.
			if (friend.IsFollowing == 1)
			{
				string localizeString = Common.LocalizeManager.GetLocalizeString("UILabel_follower_unfollow");
				menuController.ShowYesNoDialog(string.Empty, string.Format(localizeString, friend.UserName), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"), delegate(YesNoDialogController dialog)
				{
					if (dialog.Result == YesNoDialogController.ResultType.Yes)
					{
						UnfollowFriend(friend);
					}
				});
			}
			else
			{
				string localizeString2 = Common.LocalizeManager.GetLocalizeString("UILabel_follower_dofollow");
				menuController.ShowYesNoDialog(string.Empty, string.Format(localizeString2, friend.UserName), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"), delegate(YesNoDialogController dialog)
				{
					if (dialog.Result == YesNoDialogController.ResultType.Yes)
					{
						FollowFriend(friend);
					}
				});
			}
		}

		public override void Reload()
		{
			Network.NetworkController<global::Network.Follower>.OnResultDelegate onRequestSuccess = null;
			// onEnd drops the UI guard that is shown after the request is sent.
			AutoloadSingleton<global::Network.Follower>.Instance.onEnd = delegate(global::Network.NetworkController<global::Network.Follower> e)
			{
				menuController.ShowUIGuard(false);
				return;
			};
			onRequestSuccess = delegate(global::Network.NetworkController<global::Network.Follower> sender)
			{
				string result = NetworkController<global::Network.Follower>.Result;
				// The handler unsubscribes itself first, so a later Reload does not run it twice
				// on the shared singleton.
				AutoloadSingleton<global::Network.Follower>.Instance.OnResultEvent -= onRequestSuccess;
				this.friends = new Data.FriendData();
				Data.AwsJsonSerializer.Serialize(result, this.friends);
				// With no followers, a notice is shown, the label gets the no-follower text
				// instead of a count, and the list is rebuilt empty.
				if (this.friends.Items.Count == 0)
				{
					menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("UILabel_follower_nofriends"), "OK", null);
					numFollowerLabel.text = Common.LocalizeManager.GetLocalizeString("UILabel_follower_nofollower");
					RebuildUI(null, true);
				}
				else
				{
					int followerCount = 0;
					foreach (Data.Friend item in base.friends.Items)
					{
						item.AsFollower();
						followerCount++;
					}
					NumFollower = followerCount;
					SearchFollow();
				}
			};
			AutoloadSingleton<global::Network.Follower>.Instance.OnResultEvent += onRequestSuccess;
			global::Network.Follower.Request(menuController.LoginData.UserData);
			menuController.ShowUIGuard(true);
		}
	}
}
