/*
 * Base behaviour for the friend list screens. Init clears the table and hides the other roots,
 * then hands off to OnLoad so the subclass can request data. Results are stored in friends, and
 * RebuildUI turns each entry into one icon row, optionally cross-checking a second list to pick
 * each row's follow-state sprite. FollowFriend and UnfollowFriend send a request, pass the
 * returned login data to menuController, and call the subclass's Reload. SearchFollow and
 * SearchFollower fetch the other side of the relationship and pass it to RebuildUI. Requests go
 * through shared singleton instances, so each result and error handler unsubscribes itself once it
 * runs.
 */
using UnityEngine;

namespace Menu
{
    public class FriendListParam : SubMenuParam
    {
        public bool WillLoad;

        public FriendListParam(bool willLoad)
        {
            this.WillLoad = willLoad;
        }
    }

    public class FriendListController : SubMenuController
    {
        public UIScrollView scrollView;
        public UITable listTable;
        public GameObject friendIcon;
        public GameObject emptyIcon;

        /// <summary>
        /// Makes the next OnGUI call rebuild the rows once; Init sets it so a fresh panel draws its
        /// list before any data arrives.
        /// </summary>
        protected bool rebuildList;

        /// <summary>
        /// Source of the rows; null means no rows, only the empty marker.
        /// </summary>
        protected Data.FriendData friends;

        public override void Init(SubMenuParam param)
        {
            ClearList();
            
            this.rebuildList = true;
            menuController.HideAllRoot();

            OnLoad(param);
        }

        public virtual void OnLoad(SubMenuParam param)
        {
        }

        public override void CloseMenu()
        {
            // The subclass's OnClose runs first, then the data is dropped and the rows are
            // rebuilt, so a reopened panel starts from an empty list.
            OnClose();
            Clear();
            base.CloseMenu();
        }

        public virtual void OnClose()
        {
        }

        public void Clear()
        {
            friends = null;
            RebuildUI();
        }

        protected virtual void OnGUI()
        {
            // OnGUI can run several times per frame, and clearing the flag limits the rebuild to
            // one pass.
            if (rebuildList) {
                RebuildUI();
                rebuildList = false;
            }
        }

        protected void ClearList()
        {
            // Children are unparented before Destroy because Unity only destroys objects at the
            // end of the frame; detaching them keeps them out of the table's next layout in the
            // same frame.
            foreach(var child in listTable.GetChildList()) {
                child.parent = null;
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// friendFlag selects follower mode. With inFriends null, each row's sprite depends only on
        /// its own flags. Otherwise inFriends is a second list searched by UserID for every row, so
        /// the work grows with rows times inFriends entries.
        /// </summary>
        protected virtual void RebuildUI(Data.FriendData inFriends = null, bool friendFlag = false)
        {
            bool followerFlag = friendFlag;

            ClearList();

            if (friends != null)
            {
                foreach(var friend in friends.Items)
                {
                    var childObject = NGUITools.AddChild(listTable.gameObject, friendIcon);
                    var icon = childObject.GetComponent<UserListIconController>();
                    // A prefab without UserListIconController still leaves its spawned child in
                    // the table; only the wiring is skipped.
                    if (icon == null)
                        continue;

                    icon.FriendData = friend;
                    icon.SetScrollView(scrollView);

                    // Both the icon tap and the plain tap end in OnTap by default, because
                    // OnTapIcon forwards there; a long tap opens unit details.
                    icon.OnIconTapEvent += delegate (UserListIconController sender) {
                        OnTapIcon(sender);
                    };

                    icon.OnIconLongTapEvent += delegate (UserListIconController sender)
                    {
                        OnLongTapIcon(sender);
                    };

                    icon.OnTapEvent += delegate (UserListIconController sender) {
                        OnTap(sender);
                    };

                    // Without a second list, friendFlag serves as both the match flag and the
                    // follower flag. In follower mode a row shows mutual or follower; otherwise it
                    // shows mutual, following, or "None".
                    if (inFriends == null)
                    {
                        icon.followSp.spriteName = GetFollowSprite(friend, friendFlag, friendFlag);
                    }
                    else
                    {
                        bool followFlag = false;
                        var tmpFriend = friend;
                        // On a UserID match, followFlag records that this row is followed, and in
                        // follower mode a mutual entry from inFriends replaces the row's data. For
                        // example, a row with IsFollowing 1 and IsMutual 0 that is found in the
                        // list, with followerFlag false, gets followFlag true. GetFollowSprite
                        // then returns the following sprite, because IsFollowing is checked before
                        // matchFlag.
                        foreach (var tmpFriend2 in inFriends.Items)
                        {
                            if (tmpFriend2.UserID == friend.UserID)
                            {
                                if (friend.IsFollowing == 1)
                                {
                                    followFlag = true;
                                }
                                if(followerFlag && tmpFriend2.IsMutual == 1)
                                {
                                    tmpFriend = tmpFriend2;
                                }
                            }
                        }
                        // Overrides the assignment made earlier, so the icon carries whichever
                        // entry was chosen above; without a match it is the original row.
                        icon.FriendData = tmpFriend;
                        icon.followSp.spriteName = GetFollowSprite(tmpFriend, followFlag, followerFlag);
                    }
                    // Resizes the state sprite to the pixel size of whichever sprite was just
                    // chosen.
                    icon.followSp.MakePixelPerfect();

                }
            }

            // The empty marker is appended after every rebuild, including when rows exist, so it
            // always sits at the end of the table.
            if (emptyIcon != null)
            {
                NGUITools.AddChild(listTable.gameObject, emptyIcon);
            }
            // Asks the table to lay out its new children and returns the scroll view to its start.
            listTable.repositionNow = true;
            scrollView.ResetPosition();
        }

        /// <summary>
        /// Returns a localized sprite name for the row's relationship. Outside follower mode the
        /// checks run in order: mutual, then following, then matchFlag for follower, with "None"
        /// when none apply. In follower mode every row is at least a follower.
        /// </summary>
        protected string GetFollowSprite(Data.Friend inFriend, bool matchFlag = false, bool followerFlag = false)
        {
            if(followerFlag == false)
            {
                // フレンドボタン
                if (inFriend.IsMutual == 1)
                {
                    return Common.LocalizeManager.GetLocalizeString("UISprite_menu_friend_state-mutual");
                }
                else if (inFriend.IsFollowing == 1)
                {
                    return Common.LocalizeManager.GetLocalizeString("UISprite_menu_friend_state-following");
                }
                else if(matchFlag)
                {
                    return Common.LocalizeManager.GetLocalizeString("UISprite_menu_friend_state-follower");
                }
            }
            else
            {
                // フォロワー
                if(inFriend.IsMutual == 1)
                {
                    return Common.LocalizeManager.GetLocalizeString("UISprite_menu_friend_state-mutual");
                }
                else
                {
                    return Common.LocalizeManager.GetLocalizeString("UISprite_menu_friend_state-follower");
                }
            }
            return "None";
        }


        /// <summary>
        /// ユーザーの"もっと見る"ボタンを押したときの処理（仮）.
        /// </summary>
        /// <param name="unit"></param>
        protected void ShowDetail(Data.UnitData unit)
        {
            menuController.PushUnitDetail(unit, null);
        }

        public virtual void OnTap(UserListIconController sender)
        {

        }

        /// <summary>
        /// ユーザーアイコンを押したときの処理（短押し）.
        /// </summary>
        /// <param name="sender"></param>
        public virtual void OnTapIcon(UserListIconController sender)
        {
            OnTap(sender);
        }

        /// <summary>
        /// ユーザーアイコンを長押ししたときのユニット表示処理.
        /// </summary>
        /// <param name="sender"></param>
        public virtual void OnLongTapIcon(UserListIconController sender)
        {
            // A long press opens unit details only when the row carries a valid unit.
            if (sender.UnitData.IsValidUnit())
            {
                ShowDetail(sender.UnitData);
            }
        }

        public virtual void Reload()
        {
        }

        /// <summary>
        /// フォロー.
        /// </summary>
        /// <param name="friend"></param>
        public void FollowFriend(Data.Friend friend)
        {
            // An already-followed user gets a notice, and no request is sent.
            if (friend.IsFollowing == 1)
            {
                menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_CurrentFriend_Already"), "OK");
                return;
            }

            // Both handlers are declared first so each one can detach the other as well as itself.
            Network.NetworkController<Network.Follow >.OnResultDelegate  onRequestSuccess = null;
            Network.NetworkController<Network.Follow >.OnErrorDelegate  onError = null;

            // The response is parsed into new login data and passed to
            // menuController.UpdateLoginData. The list reloads only after the player presses OK on
            // the success dialog, and that handler also detaches itself from the dialog.
            onRequestSuccess = delegate(Network.NetworkController<Network.Follow > requestSender)
            {

                Network.Follow.Instance.OnResultEvent -= onRequestSuccess;
                Network.Follow.Instance.OnErrorEvent -= onError;

                string jsonString = Network.NetworkController<Network.Follow>.Result;
                Data.UserLoginData logindata = new Data.UserLoginData(null, null);
                Data.AwsJsonSerializer.Serialize(jsonString, logindata);
                menuController.UpdateLoginData(logindata);

                OKDialogController.OnPressOKDelegate onPress = null;
                OKDialogController dialog = null;
                onPress = delegate(OKDialogController _sender)
                {
                    dialog.OnPressOKEvent -= onPress;
                    Reload();
                };

                dialog = menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_CurrentFriend_Scceeded"), "OK");

                dialog.OnPressOKEvent += onPress;
            };

            // On failure, both handlers detach, the server's error message is shown, and the list
            // reloads anyway.
            onError = delegate(Network.NetworkController<Network.Follow > requestSender)
            {
                Network.Follow.Instance.OnResultEvent -= onRequestSuccess;
                Network.Follow.Instance.OnErrorEvent -= onError;

                menuController.ShowOKDialog(string.Empty, Network.NetworkController<Network.Follow >.ErrorMsg, "OK");
                Reload();
            };

            Network.Follow.Instance.OnResultEvent += onRequestSuccess;
            Network.Follow.Instance.OnErrorEvent += onError;
            Network.Follow.Request(menuController.LoginData.UserData, friend.UserID);
        }

        /// <summary>
        /// フレンド削除.
        /// </summary>
        /// <param name="friend"></param>
        public void UnfollowFriend(Data.Friend friend)
        {
            // Only rows with IsFollowing 1 can be unfollowed; any other row gets a notice, and no
            // request is sent.
            if (friend.IsFollowing != 1)
            {
                menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_CurrentFriend_Notyet"), "OK");
                return;
            }

            Network.NetworkController<Network.Unfollow >.OnResultDelegate  onRequestSuccess = null;
            Network.NetworkController<Network.Unfollow >.OnErrorDelegate  onError = null;

            // Unlike following, a successful unfollow reloads straight away with no dialog.
            onRequestSuccess = delegate(Network.NetworkController<Network.Unfollow > requestSender)
            {
                string jsonString = Network.NetworkController<Network.Unfollow>.Result;
                Network.Unfollow.Instance.OnResultEvent -= onRequestSuccess;
                Network.Unfollow.Instance.OnErrorEvent -= onError;
                
                Data.UserLoginData logindata = new Data.UserLoginData(null, null);
                Data.AwsJsonSerializer.Serialize(jsonString, logindata);
                menuController.UpdateLoginData(logindata);
                
                Reload();
            };

            onError = delegate(Network.NetworkController<Network.Unfollow > requestSender)
            {
                Network.Unfollow.Instance.OnResultEvent -= onRequestSuccess;
                Network.Unfollow.Instance.OnErrorEvent -= onError;

                menuController.ShowOKDialog(string.Empty, Network.NetworkController<Network.Unfollow >.ErrorMsg, "OK");
                Reload();
            };

            Network.Unfollow.Instance.OnResultEvent += onRequestSuccess;
            Network.Unfollow.Instance.OnErrorEvent += onError;
            Network.Unfollow.Request(menuController.LoginData.UserData, friend.UserID);
        }
        /// <summary>
        /// フォロー中リストを検索
        /// </summary>
        protected void SearchFollow()
        {
            // Fetches the following list and passes it to RebuildUI in follower mode as the
            // cross-check list; an empty result rebuilds without a second list. The rows still
            // come from the friends field, so it must already be set.
            Network.Following.Instance.onEnd = delegate(Network.NetworkController<Network.Following> e) {
                menuController.ShowUIGuard(false);
            };

            Network.NetworkController<Network.Following>.OnResultDelegate onRequestSuccess = null;
            onRequestSuccess = delegate (Network.NetworkController<Network.Following> sender)
            {
                string jsonString = Network.NetworkController<Network.Following>.Result;
                Network.Following.Instance.OnResultEvent -= onRequestSuccess;

                Data.FriendData friendData = new Data.FriendData();
                Data.AwsJsonSerializer.Serialize(jsonString, friendData);

                if (friendData.Items.Count == 0)
                {
                    RebuildUI(null, true);
                }
                else
                {
                    foreach(var friend in friendData.Items)
                    {
                        friend.AsFollower();
                    }

                    RebuildUI(friendData, true);
                }
            };
            Network.Following.Instance.OnResultEvent += onRequestSuccess;
            Network.Following.Request(menuController.LoginData.UserData);
            menuController.ShowUIGuard(true);
        }

        /// <summary>
        /// フォロワーリストを検索
        /// </summary>
        protected void SearchFollower()
        {
            // Same flow as SearchFollow, but against the follower list and with follower mode off.
            Network.NetworkController<Network.Follower>.OnResultDelegate onRequestSuccess = null;
            Network.Follower.Instance.onEnd = delegate(Network.NetworkController<Network.Follower> e) {
                menuController.ShowUIGuard(false);
            };
            onRequestSuccess = delegate (Network.NetworkController<Network.Follower> sender)
            {
                string jsonString = Network.NetworkController<Network.Follower>.Result;
                Network.Follower.Instance.OnResultEvent -= onRequestSuccess;

                Data.FriendData friendData = new Data.FriendData();
                Data.AwsJsonSerializer.Serialize(jsonString, friendData);

                if (friendData.Items.Count == 0)
                {
                    RebuildUI(null, false);
                }
                else
                {
                    foreach(var friend in friendData.Items)
                    {
                        friend.AsFollower();
                    }

                    RebuildUI(friendData, false);
                }
            };
            Network.Follower.Instance.OnResultEvent += onRequestSuccess;
            Network.Follower.Request(menuController.LoginData.UserData);
            menuController.ShowUIGuard(true);
        }
    }
}
