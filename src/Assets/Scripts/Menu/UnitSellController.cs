/*
 * Reuses the unit list as a sell screen: taps toggle up to 10 units into a selection, the summed
 * sell price is shown with thousands separators, and the OK button is enabled only while something
 * is selected. OnTapMultiSelection sends the selected instance IDs and sets isLoading. Update then
 * polls the sell request each frame; on success it replaces the login data, clears the selection
 * and rebuilds the list, and on failure it shows the error. The UI guard raised before the request
 * is lowered on either outcome.
 */
using Common;
using Data;
using System.Collections.Generic;
using System;
using UnityEngine;
using Chara;

namespace Menu
{
    public class UnitSellController : UnitListController
    {
        public UILabel priceLabel;
        public UIButton okButton;
        public UIButton cancelButton;
        
        protected bool isLoading = false;

        protected void UpdateSellPrice(int n)
        {
            priceLabel.text =  GetCoinNum(n);
        }

        public override void OnInit(SubMenuParam p)
        {
            // The price and OK button are reset before the base class loads and builds the list.
            this.UpdateSellPrice(0);
            okButton.enabled = false;
            base.OnInit(p);
        }
        protected override void Update()
        {
            base.Update();

            if (isLoading)
            {
                if (Network.NetworkController<Network.UnitSell>.Status == Network.NetworkStatus.Succeeded)
                {
                    menuController.ShowUIGuard(false);
                    UserLoginData loginData = new UserLoginData(null, null);
                    // The response is deserialized into a fresh UserLoginData, which then replaces
                    // the menu's login data.
                    AwsJsonSerializer.Serialize(Network.NetworkController<Network.UnitSell>.Result, loginData);

                    Sound.SoundManager.PlaySE("GS_Gold_Get");

                    menuController.UpdateLoginData(loginData);
                    
                    // The selection is cleared before OnInit reloads the party items, so the
                    // rebuilt grid shows no badges for the sold units.
                    listParam.multiSelectedUnits.Clear();

                    OnInit (listParam);
                    RebuildUI();

                    this.isLoading = false;
                    this.UpdateSellPrice(0);
                    okButton.enabled = false;

                }
                else if (Network.NetworkController<Network.UnitSell>.Status == Network.NetworkStatus.Faild)
                {
                    menuController.ShowUIGuard(false);
                    menuController.ShowOKDialog(string.Empty, Network.NetworkController<Network.UnitSell>.ErrorMsg, "OK");
                    okButton.enabled = false;
                    this.isLoading = false;
                }
            }
        }
        
        protected override void ToggleUnitList(UnitData unit)
        {
            if (listParam.multiSelectedUnits.Contains(unit))
            {
                listParam.multiSelectedUnits.Remove(unit);
            }
            else if (listParam.multiSelectedUnits.Count < 10)
            {
                // The favourite check applies only when adding, and only to Favorite equal to 1;
                // removing a unit from the selection is always allowed.
                if (unit.Favorite == 1)
                {
                    menuController.ShowOKDialog(string.Empty,
                        LocalizeManager.GetLocalizeString("SysMsg_UnitListCon_Fav")
                    );
                    return;
                }
                listParam.multiSelectedUnits.Add(unit);
            }

            // The total is recomputed from the whole selection after each toggle. For example,
            // units worth 300 and 1200 give 1500.
            int n = 0;
            foreach (UnitData inputData in listParam.multiSelectedUnits)
            {
                n += Chara.Util.GetSellPrice(inputData);
            }
            this.UpdateSellPrice(n);
            adGrid.ReloadCell ();
        }

        public override void OnTapIcon(ListUnitIconController sender)
        {
            ToggleUnitList(sender.UnitData);
            // OK is enabled only when at least one unit is selected.
            if (listParam.multiSelectedUnits.Count > 0)
            {
                okButton.enabled = true;
            }
            else
            {
                okButton.enabled = false;
            }
        }

        // 長押し
        public override void OnLongTapIcon(ListUnitIconController sender)
        {
            // A long tap opens the unit detail without passing the list parameter.
            menuController.PushUnitDetail(sender.UnitData);
        }

        public override void OnTapMultiSelection()
        {
            UserData userData = menuController.LoginData.UserData;
            // Only instance IDs are sent, in selection order.
            string[] instIDs = new string[listParam.multiSelectedUnits.Count];
            for (int i = 0; i < instIDs.Length; i++)
            {
                instIDs[i] = listParam.multiSelectedUnits[i].InstanceID;
            }
            
            menuController.ShowUIGuard(true);
            isLoading = true;

            Network.UnitSell.Request(userData, instIDs);
        }

        public void ShowSortDialog()
        {
            base.ShowSortDialog();
        }

        /// <summary>
        /// Formats a coin amount with a comma every three digits. Zero and negative amounts return
        /// "0".
        /// </summary>
        private string GetCoinNum(int coinVal)
        {
            if (coinVal <= 0)
            {
                return string.Empty + 0;
            }
            string result = coinVal.ToString();
            char[] getArray = result.ToCharArray();
            List<char> coinList = new List<char>();
            foreach (char val in getArray)
            {
                coinList.Add(val);
            }
            coinList.Reverse();
            List<char> outList = new List<char>();
            int n = 0;
            for (int i = 0; i < coinList.Count; i++)
            {
                outList.Add(coinList[i]);
                // Digits are reversed so that commas can be counted from the ones place. For
                // 1234567 the reversed "7654321" gets a comma after indices 2 and 5, giving
                // "765,432,1", which reverses to "1,234,567"; no comma is added after the last
                // digit.
                if ((n % 3) == 2
                    && i != (coinList.Count - 1)
                    && (i % 3) != 1)
                {
                    // 三桁で一区切りのときにカンマを挿入する（最後じゃないとき）
                    outList.Add(',');
                }
                n++;
            }
            outList.Reverse();
            return new string(outList.ToArray());
        }
    }
}
