/*
 * Shows the user's messages as a table of icons and lets the user claim one message or all of them
 * through network requests. Init clears the table and sets rebuildList, so the next OnGUI builds
 * the list from the login data. A claim sends the request and shows a UI guard. On success it
 * replaces the login data, reports how many items arrived and rebuilds the list. OnLoad, OnClose
 * and Reload are empty virtual hooks.
 */
using System;
using System.Linq;
using UnityEngine;
using Network;
using Data;


namespace Menu
{
    public class MessageListController : SubMenuController
    {
        public UIScrollView scrollView;
        public UITable listTable;
        public GameObject listIcon;
        public GameObject bottomSpacer;

        public UILabel numLabel;
        public UIButton allReceiveButton;

        protected bool rebuildList;

        void Start()
        {
            ClearList();
        }

        public override void Init(SubMenuParam param)
        {
            // Clears first and defers the rebuild to OnGUI. Then it hides the other menu roots and
            // calls the OnLoad hook last.
            ClearList();
            rebuildList = true;
            menuController.HideAllRoot();

            OnLoad(param);
        }

        public virtual void OnLoad(SubMenuParam param)
        {
        }

        public override void CloseMenu()
        {
            OnClose();
            // Clear rebuilds the list from the current login data before the base class closes the
            // menu.
            Clear();
            base.CloseMenu();
        }

        public virtual void OnClose()
        {
        }

        public void Clear()
        {
            RebuildUI();
        }

        protected virtual void OnGUI()
        {
            // なんか分からんがStart()直後の同一フレーム内にListTableをリビルドすると
            // 表示がおかしくなるようだ
            // 回避策としてRbuildListフラグによりOnGUI内でリビルドをするようにした
            if (rebuildList)
            {
                RebuildUI();
                rebuildList = false;
            }
        }

        /// <summary>
        /// Each child is detached before Destroy, because Destroy is deferred to the end of the
        /// frame and the table's reposition would otherwise still count the old icons.
        /// </summary>
        protected void ClearList()
        {
            foreach (Transform child in listTable.GetChildList())
            {
                child.parent = null;
                Destroy(child.gameObject);
            }
        }

        protected virtual void RebuildUI()
        {
            ClearList();
            // With no login data the list stays empty and the count label and button keep their
            // previous state.
            if(menuController.LoginData == null || menuController.LoginData.UserMessage == null)
            {
                return;
            }
            UserMessage messageList = menuController.LoginData.UserMessage;

            // リスト項目作成
            int receiveCount = 0;
            // One icon per message. An icon without ListMessageIconController stays in the table
            // but gets no message or press handler.
            foreach (UserMessageData d in messageList.Items)
            {
                GameObject listIconObj = NGUITools.AddChild(listTable.gameObject, listIcon);
                ListMessageIconController li = listIconObj.GetComponent<ListMessageIconController>();

                if (li == null)
                {
                    continue;
                }
				
				// 受け取る
                li.Message = d;
                li.SetScrollView(scrollView);
                li.OnPressEvent += (ListMessageIconController sender) => { OnPress(sender); };

                // カウント更新
                if((d.Received == 0))
                {
                    receiveCount++;
                }
            }
            // Added after all message icons, so the spacer is always the last table entry.
            NGUITools.AddChild(listTable.gameObject, bottomSpacer);

            // カウント表示
            if (numLabel != null)
            {
                if (receiveCount > 0)
                {
                    numLabel.text = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_MsgCount"), receiveCount);
                    allReceiveButton.isEnabled = true;
                    var cc = allReceiveButton.GetComponentInChildren<UILabel>();
					cc.effectColor = Util.Color.Label.Outline.Warning;
                }
                else
                {
                    numLabel.text = Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_NoMsg");
                    allReceiveButton.isEnabled = false;
                    var cc = allReceiveButton.GetComponentInChildren<UILabel>();
					cc.effectColor = Util.Color.Label.Outline.Disable;
                }
            }

            // Sets repositionNow so the table lays out the new children, then ResetPosition
            // returns the scroll view to the start.
            listTable.repositionNow = true;
            scrollView.ResetPosition();
        }

        protected void ShowDetail(Data.UnitData unit)
        {
            menuController.PushUnitDetail(unit);
        }

        /// <summary>
        /// 受け取りボタンタップ
        /// </summary>
        /// <param name="sender"></param>
        public virtual void OnPress(ListMessageIconController sender)
        {
            // 確認ダイアログ生成
            var dialog = menuController.ShowYesNoDialog("Message", sender.Message.Content);

            // YES のとき
            dialog.AttachYesEvent((YesNoDialogController a) =>
            {
                // 1件受け取り
                ReceivePresent(sender.Message);
            });

            // NO のとき
            dialog.AttachNoEvent((YesNoDialogController a) =>
            {
                // NOP
            });
        }

        public virtual void Reload()
        {
        }

        /// <summary>
        /// Ignores a null message. The result and error handlers are attached before the request is
        /// sent, and both handlers hide the UI guard shown after Request.
        /// </summary>
        public void ReceivePresent(UserMessageData message)
        {
            if (message == null)
            {
                return;
            }

            MessageReceive.Instance.AttachResultEvent((NetworkController<MessageReceive> sender) =>
            {
                string result = sender.result;
                UserLoginData data = new UserLoginData(null,null);
                // The response is read into a new UserLoginData that replaces the menu's login
                // data. The dialog reports the number of entries in its PresentItem list.
                AwsJsonSerializer.Serialize(result, data);
                menuController.UpdateLoginData(data);

                // 受取成功ダイアログ生成
                menuController.ShowUIGuard(false);
                menuController.ShowOKDialog(
                    string.Empty,
                    string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_Receive"), data.PresentItem.Items.Count));

                RebuildUI();
            });
            MessageReceive.Instance.AttachErrorEvent((NetworkController<MessageReceive> sender) =>
            {
                // 受取失敗ダイアログ生成
                menuController.ShowOKDialog("Error",sender.error);
                menuController.ShowUIGuard(false);

            });
            MessageReceive.Request(menuController.UserData,message.MessageID);
            menuController.ShowUIGuard(true);
        }

        /// <summary>
        /// Same flow as ReceivePresent, but the request carries no message ID. The success handler
        /// hides the UI guard twice.
        /// </summary>
        public void ReceiveAll()
        {
            MessageReceiveAll.Instance.AttachResultEvent((NetworkController<MessageReceiveAll> sender) =>
            {
                menuController.ShowUIGuard(false);
                string result = sender.result;
                UserLoginData data = new UserLoginData(null,null);
                AwsJsonSerializer.Serialize(result, data);
                menuController.UpdateLoginData(data);
                menuController.ShowUIGuard(false);

                // 受取成功ダイアログ生成
                menuController.ShowOKDialog(
                    string.Empty,
                    string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_Receive"), data.PresentItem.Items.Count));

                RebuildUI();
            });
            MessageReceiveAll.Instance.AttachErrorEvent((NetworkController<MessageReceiveAll> sender) =>
            {
                // 受取失敗ダイアログ生成
                menuController.ShowOKDialog("Error", sender.error);
                menuController.ShowUIGuard(false);

            });
            MessageReceiveAll.Request(menuController.UserData);
            menuController.ShowUIGuard(true);
        }
        
    }
}
