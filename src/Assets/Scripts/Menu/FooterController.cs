/*
 * Drives the bottom menu bar. Init shows or hides notification badges from the user's event and
 * product data. Each OnPress handler asks the shared menuController to open a screen, then calls
 * NowPressed, which rewrites every button's sprite name so that only the pressed one carries the
 * active suffix. The Map and Move buttons share one slot, and ShowMapButton and ShowMoveButton
 * swap between them. The footerButtons array is indexed by ButtonType values, so its order must
 * match the enum.
 */
using UnityEngine;
using System;

namespace Menu
{
    public class FooterController : SubMenuController
    {
        /// <summary>
        /// These values double as indices into footerButtons, so changing a number or adding a
        /// member changes which array slot NowPressed and the Show methods touch.
        /// </summary>
        public enum ButtonType
        {
            Map    = 0,
            Move    = 1,
            Party  = 2,
            Shop   = 3,
            Gacha  = 4,
            VS     = 5,
            Option = 6,
        }

        /// <summary>
        /// ダンジョン通知アイコン.
        /// </summary>
        public UISprite eventNotification;

        /// <summary>
        /// ショップ通知アイコン.
        /// </summary>
        public UISprite shopNotification;
        
        /// <summary>
        /// VS通知アイコン.
        /// </summary>
        public UISprite vsEventNotification;

        /// <summary>
        /// ボタンリスト.
        /// </summary>
        public UIButton[] footerButtons;
        
        /// <summary>
        /// フッター押した前のパネル.
        /// </summary>
        private MenuController.UIPanelType PreviousType;

        public override void Init(SubMenuParam param)
        {
            // A badge shows only when the user's event data reports a pending notice under that
            // key. Unlike shopNotification, these two sprites are used without a null check, so
            // they must be assigned.
            eventNotification.gameObject.SetActive(menuController.UserData.Events.HasNotify("Dungeon"));

            vsEventNotification.gameObject.SetActive(menuController.UserData.Events.HasNotify("VS"));

            if (shopNotification != null)
            {
                // The shop badge appears when a product list exists and holds at least one item; a
                // null list or zero items hides it.
                if (menuController.UserData.Products != null && menuController.UserData.Products.Items.Count > 0)
                {
                    shopNotification.gameObject.SetActive(true);
                }
                else
                {
                    shopNotification.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// マップボタンを表示.
        /// </summary>
        public void ShowMapButton()
        {
            // Move is hidden before Map is shown, so only one of the two shared-slot buttons is
            // active at a time.
            footerButtons[(int)ButtonType.Move].gameObject.SetActive(false);

            footerButtons[(int)ButtonType.Map].gameObject.SetActive(true);
        }

        /// <summary>
        /// 移動用ボタンを表示.
        /// </summary>
        public void ShowMoveButton()
        {
            footerButtons[(int)ButtonType.Map].gameObject.SetActive(false);

            footerButtons[(int)ButtonType.Move].gameObject.SetActive(true);
        }

        /// <summary>
        /// マップメニュー開く.
        /// </summary>
        public void OnPressMap()
        {
            menuController.ShowMapMenu();

            NowPressed(ButtonType.Map);
        }

        public void OnPressMove()
        {
            menuController.ShowMoveMenu();

            NowPressed(ButtonType.Map);
        }

        /// <summary>
        /// パーティ画面開く.
        /// </summary>
        public void OnPressParty()
        {
            menuController.ShowPartyMenu();

            NowPressed(ButtonType.Party);
        }

        /// <summary>
        /// ショップ画面開く
        /// </summary>
        public void OnPressShop()
        {
            menuController.ShowShopMenu();

            NowPressed(ButtonType.Shop);
        }

        public void OnPressGacha()
        {
            menuController.ShowGachaMenu();

            NowPressed(ButtonType.Gacha);
        }

        public void OnPressVS()
        {
            menuController.ShowVSMenu();

            NowPressed(ButtonType.VS);
        }

        /// <summary>
        /// その他ボタン押す.
        /// </summary>
        public void OnPressOther()
        {
            menuController.ShowOptionMenu();

            NowPressed(ButtonType.Option);
        }

        /// <summary>
        /// 現在押したボタンをアクチブに
        /// </summary>
        /// <param name="type">Type.</param>
        public void NowPressed(ButtonType type)
        {
            // Walks all seven enum values, so footerButtons needs at least seven entries or the
            // indexing throws. The text after the last '#' is treated as the state. For a sprite
            // named "tab#normal" whose button was pressed, pos points at the '#' and the name
            // becomes "tab#active"; every other button gets "#normal". Names with no '#' are left
            // unchanged.
            foreach (ButtonType button in Enum.GetValues(typeof(ButtonType)))
            {
                var name = footerButtons[(int)button].normalSprite;

                var pos = name.LastIndexOf("#");
                if (pos != -1)
                {
                    if (button == type)
                    {
                        footerButtons[(int)button].normalSprite = name.Substring(0, pos) + "#active";
                    }
                    else
                    {
                        footerButtons[(int)button].normalSprite = name.Substring(0, pos) + "#normal";
                    }
                }
            }
        }
    }
}
