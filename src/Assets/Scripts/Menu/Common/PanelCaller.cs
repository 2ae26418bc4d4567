/*
 * On click, turns menuName into a MenuController.UIPanelType value and opens that panel through
 * the SubMenuController's MenuController. willPushInsteadOpen chooses between pushing the panel
 * and showing it.
 */
using UnityEngine;
using System;

namespace Menu
{
    public class PanelCaller:MonoBehaviour
    {
        public SubMenuController subMenuController;
        public string menuName;
        public bool willOpenOnClick = true;
        /// <summary> 呼び出したメニューに戻るか </summary>
        public bool willPushInsteadOpen = true;

        public void OpenMenu()
        {
            MenuController.UIPanelType type;
            try
            {
                // Enum.Parse is case-sensitive. A name that matches no member throws, and the
                // catch makes the click do nothing.
                type = (MenuController.UIPanelType) Enum.Parse(typeof(MenuController.UIPanelType), menuName);
            }
            catch
            {
                return;
            }
            if(willPushInsteadOpen)
            {
                subMenuController.GetMenuController().PushPanel(type);
            }
            else
            {
                subMenuController.GetMenuController().ShowPanel(type);
            }
        }

        public void OnClick()
        {
            if(!willOpenOnClick) return;
            OpenMenu();
        }
    }
}
