/*
 * Shows the list of users the player follows. Reload copies the friend limit and count into labels
 * and requests the following list. When that list is non-empty, it chains into the base class's
 * SearchFollower, which rebuilds the rows by checking each followed user against the follower
 * response. Tapping a row asks for confirmation, then calls FollowFriend or UnfollowFriend, whose
 * handlers call Reload again so the list reflects the change.
 */
using UnityEngine;

namespace Menu
{
    public class FollowingListController : FriendListController
    {
        /// <summary>
        /// True from OnLoad until OnClose.
        /// </summary>
        protected bool isLoaded;

        protected int friendMax_;
        protected int friendNum_;

        public UILabel friendMaxLabel;
        public UILabel friendNumLabel;

        /// <summary>
        /// Setting the value also writes it to its label when one is assigned, so the number shown
        /// tracks the field; FriendNum below works the same way.
        /// </summary>
        public int FriendMax
        {
            get { return friendMax_; }
            set
            {
                friendMax_ = value;
                if (friendMaxLabel != null)
                {
                    friendMaxLabel.text = friendMax_.ToString();
                }
            }
        }

        public int FriendNum
        {
            get { return friendNum_; }
            set
            {
                friendNum_ = value;
                if (friendNumLabel != null)
                {
                    friendNumLabel.text = friendNum_.ToString();
                }
            }
        }

        public override void OnLoad(SubMenuParam param)
        {
            // Reload runs before isLoaded is set, so the flag is already true when the request's
            // result arrives.
            Reload();
            isLoaded = true;
        }

        public override void OnClose()
        {
            isLoaded = false;
        }

        public override void OnTap(UserListIconController sender)
        {
            var tmpFriend = sender.FriendData;
            // An IsFollowing of 1 means the user is already followed, so the dialog offers to
            // unfollow; any other value offers to follow. tmpFriend is captured so the callback
            // acts on the tapped row when the answer comes back.
            if (tmpFriend.IsFollowing == 1)
            {
                menuController.ShowYesNoDialog(string.Empty, string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_FollowingList_Unfollow"), tmpFriend.UserName),
                    Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"),
                    (YesNoDialogController dialog) => {
                        if (dialog.Result == YesNoDialogController.ResultType.Yes)
                        {
                            UnfollowFriend(tmpFriend);
                        }
                    });
            }
            else
            {
                menuController.ShowYesNoDialog(string.Empty, string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_FollowingList_Follow"), tmpFriend.UserName),
                    Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"),
                    (YesNoDialogController dialog) => {
                        if (dialog.Result == YesNoDialogController.ResultType.Yes)
                        {
                            FollowFriend(tmpFriend);
                        }
                    });
            }
        }

        public override void Reload()
        {
            var userData = menuController.LoginData.UserData;
            FriendMax = userData.FriendMax;
            FriendNum = userData.FriendNum;

            // onEnd is assigned rather than added, so it replaces any earlier end handler on the
            // shared instance; it lowers the input guard raised at the end of this method.
            Network.Following.Instance.onEnd = delegate(Network.NetworkController<Network.Following> e) {
                menuController.ShowUIGuard(false);
            };

            Network.NetworkController<Network.Following>.OnResultDelegate onRequestSuccess = null;
            // The variable is declared as null first so the delegate can remove itself from the
            // shared instance's event. Without that removal, it would fire again on every later
            // Following request.
            onRequestSuccess = delegate (Network.NetworkController<Network.Following> sender)
            {
                string jsonString = Network.NetworkController<Network.Following>.Result;
                Network.Following.Instance.OnResultEvent -= onRequestSuccess;
                // The parsed list replaces friends, which RebuildUI uses as the source of rows.
                friends = new Data.FriendData();
                Data.AwsJsonSerializer.Serialize(jsonString, friends);

                // When nobody is followed, a notice is shown and the rows are rebuilt from the
                // empty result, leaving only the empty-list marker. Otherwise the follower list is
                // fetched to decide each row's state.
                if (friends.Items.Count == 0)
                {
                    menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_FollowingList_Nofriend"), "OK");
                    RebuildUI();
                }
                else
                {
                    SearchFollower();
                }
            };
            Network.Following.Instance.OnResultEvent += onRequestSuccess;
            Network.Following.Request(menuController.LoginData.UserData);
            menuController.ShowUIGuard(true);
        }
    }
}
