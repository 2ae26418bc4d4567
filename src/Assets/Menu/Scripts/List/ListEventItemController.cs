/*
 * One row of an event list: Init shows the event's name, description and a notification mark, and
 * OnPressItem either offers to move to the event's map area or tells the player they are already
 * there.
 */
using UnityEngine;
using Data;
using Common;

namespace Menu
{
    public class ListEventItemController : MonoBehaviour
    {
        protected MenuController menuController;
        protected EventData eventData;

        public UILabel eventName;
        public UILabel eventDesc;
        public UISprite notification;

        public void Init( MenuController menu , EventData data )
        {
            menuController = menu;
            eventData = data;

            eventName.text = data.Name;
            eventDesc.text = data.EventDesc;

            // Any non-zero Notification value shows the mark.
            notification.gameObject.SetActive( data.Notification != 0);
        }
    
        public void OnPressItem()
        {
            // An event with no area, or with the player's current area, falls through to the
            // informational dialog.
            if( eventData.MapAreaID != string.Empty && eventData.MapAreaID != menuController.UserData.MapAreaID )
            {
                menuController.ShowYesNoDialog("Information", LocalizeManager.GetLocalizeString("SysMsg_EventList_Move") , "YES", "NO",   (obj) =>
                {
                    if( obj.Result == YesNoDialogController.ResultType.Yes )
                    {
                        menuController.userDataController.ResetSP();
                        // SP is reset and saved first; only when the save callback runs does the
                        // area move and the Menu scene reload with the FieldMoved transfer tag.
                        menuController.userDataController.Save( () =>
                        {
                            Network.LoginController.MoveArea( menuController.UserData, eventData.MapAreaID);
                            LoadingController.SetTransferData("FieldMoved") ;
                            LoadingController.LoadLevel("Menu") ;
                        } );
                    }
                });
            }
            else
            {
                menuController.ShowOKDialog("Information", LocalizeManager.GetLocalizeString("SysMsg_EventList_Current") , "OK",   (obj) =>
                {
                });
            }
            
        }
    }
}
