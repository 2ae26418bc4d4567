/*
 * One item in a battle-point shop list. Init fills the labels, places the item's icon and looks up
 * a display name from the item string, and OnPressItem compares the price with the list's current
 * BattlePoint, asks for confirmation, then sends a purchase request as JSON. On a successful
 * response the returned login data updates the list's BattlePoint and is merged into the menu's
 * local data; errors are shown in an OK dialog. The UI guard is raised before the request and
 * lowered in both handlers.
 */
using UnityEngine;
using System;
using Data;
using LitJson;
using Common;

namespace Menu
{
    public class ListBPShopItemController : MonoBehaviour
    {
        protected MenuController menuController;
        protected VsShopData shopData;

        public UILabel shopName;
        public UILabel shopDesc;
        public UILabel shopRate;

        public GameObject shopIconRoot;

        string shopItemName;

        VsShopListController shopUser;

        public void Init( MenuController menu, VsShopListController parent, VsShopData inData )
        {
            menuController = menu;
            shopData = inData;
            shopUser = parent;

            shopName.text = inData.Name;
            shopDesc.text = inData.Desc;
            // Price label, e.g. a BattlePoint of 300 shows "300 BP".
            shopRate.text = string.Format( "{0} BP", inData.BattlePoint.ToString() );

            GameObject iconPref = PresentIconLoader.LoadIconPref( inData.Item.ToString() );
            // SetParent with false keeps the icon's local values, and the position is then zeroed
            // so it sits at the root's origin.
            iconPref.transform.SetParent(shopIconRoot.transform, false);
            iconPref.transform.localPosition = Vector3.zero;


            // Splitting on '(', ')' and ':' with empty entries removed turns "Unit(42)" into
            // ["Unit", "42"]: the kind, then the table key.
            string[] item = inData.Item.Split("():".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries );

            // Only Unit, Material and Item kinds get a name; any other kind leaves shopItemName
            // unset.
            if( item[0] == "Unit" )
            {
                Table.UnitData unitTableData = Table.TableManager.GetUnitData(item[1]);
                shopItemName = unitTableData.UnitName;
            }
            else if( item[0] == "Material" )
            {
                Table.MaterialData matTableData = Table.TableManager.GetMaterialData(item[1]);
                shopItemName = matTableData.Name;
            }
            else if( item[0] == "Item" )
            {
                Table.ItemData itemTableData = Table.TableManager.GetItemData(item[1]);
                shopItemName = itemTableData.Name;
            }
        }
    
        public void OnPressItem()
        {
            // Buying is allowed when the cost equals the balance; a cost above it shows the
            // shortage message instead.
            if( shopData.BattlePoint <= shopUser.BattlePoint )
            {
                // The confirmation text receives the item name, amount, price and current balance
                // as format arguments 0 to 3.
                menuController.ShowYesNoDialog(shopData.Name, string.Format(LocalizeManager.GetLocalizeString("SysMsg_BPShopItem_Confirm"), shopItemName, shopData.Amount.ToString(), shopData.BattlePoint.ToString(), shopUser.BattlePoint.ToString()) , "YES", "NO",   (obj) =>
                {
                    if( obj.Result == YesNoDialogController.ResultType.Yes )
                    {
                        menuController.ShowUIGuard( true );
                        RequestData data = new RequestData();

                        data.UserID = menuController.UserData.UserID;
                        data.Group = shopData.Group;
                        data.ItemID = shopData.ItemID;

                        string jsonString = JsonMapper.ToJson(data);
                        Common.Debug.Log( " Json = " + jsonString );
                        Network.NetworkRequest.Request( menuController.UserData.UserID, Common.Define.VsShopBuyRequestURL, jsonString);

                        // Both handlers lower the UI guard raised above, so the menu stays blocked
                        // until the server answers.
                        AutoloadSingleton<Network.NetworkRequest>.Instance.AttachResultEvent( (sender) =>
                        {
                            menuController.ShowUIGuard( false );
                            UserLoginData loginData = new UserLoginData(null, null);
                            // The response is deserialized into an empty UserLoginData whose
                            // VsData supplies the new balance.
                            AwsJsonSerializer.Serialize( sender.result, loginData );

                            Common.Debug.Log( "sender.result = " + sender.result );


                            //サーバー反映
                            shopUser.BattlePoint = loginData.VsData.BattlePoint;
                            //ローカル反映
                            menuController.LoginData.Merge( loginData );

                            menuController.ShowOKDialog(string.Empty, LocalizeManager.GetLocalizeString("SysMsg_BPShopItem_Exchanged") , "OK");
                            
                            PlayerPrefs.SetInt( "VsDataCheckedTime", 0 );
                            PlayerPrefs.Save();


                        } );
                        AutoloadSingleton<Network.NetworkRequest>.Instance.AttachErrorEvent( ( sender ) =>
                        {
                            menuController.ShowUIGuard( false );
                            menuController.ShowOKDialog( "Error", sender.error, "OK");
                        }  );
                    }
                });

            }
            else
            {
                menuController.ShowOKDialog(string.Empty, LocalizeManager.GetLocalizeString("SysMsg_BPShopItem_BPShort") , "OK");
            }

        }

        /// <summary>
        /// Request body; LitJson serializes its public fields by name.
        /// </summary>
        class RequestData
        {
            public int UserID;
            public string Group;
            public string ItemID;
        }

    }
}
