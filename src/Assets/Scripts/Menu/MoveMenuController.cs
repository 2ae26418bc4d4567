/*
 * Sub-menu that opens the map and event panels or reloads the current town. It also shows a
 * notification badge when the user's events report a "Dungeon" notify.
 */
using UnityEngine;

namespace Menu
{
    public class MoveMenuController : SubMenuController
    {
        public UISprite eventNotification;
		
		public override void Init(SubMenuParam param)
        {
            eventNotification.gameObject.SetActive( menuController.UserData.Events.HasNotify( "Dungeon" ) );
        }
		
        public void OnPressMoveMap()
        {
            menuController.PushPanel(MenuController.UIPanelType.MoveMap);
        }

        public void OnPressMoveTown()
        {
            // Saves first. Only then does it report a move to the user's current area and reload
            // Menu, with no transfer data set.
            menuController.userDataController.Save(() =>
            {
                Network.LoginController.MoveArea(menuController.UserData, menuController.UserData.MapAreaID);
                LoadingController.LoadLevel("Menu", LoadingController.LoadingOption.Default);
            });
        }

        public void OnPressEvents()
        {
            menuController.PushPanel(MenuController.UIPanelType.EventList);
        }
    }
}
