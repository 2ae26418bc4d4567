/*
 * Two handlers open the following and follower list panels by pushing them through menuController;
 * Init does nothing.
 */
using UnityEngine;

namespace Menu
{
    public class FriendMenuController : SubMenuController
    {
        public override void Init(SubMenuParam param)
        {
        }

        public void ShowFollowingList()
        {
            menuController.PushPanel(MenuController.UIPanelType.Followings);
        }
        public void ShowFollowerList()
        {
            menuController.PushPanel(MenuController.UIPanelType.Followers);
        }

    }

}
