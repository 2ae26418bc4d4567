/*
 * One purchasable product row in the crystal shop. Init fills the name, formatted price, bonus and
 * extra text, and shows a countdown when a time limit is given; Update refreshes that countdown
 * every frame. Pressing buy opens a yes/no dialog and, on Yes, hands the stored product id to
 * CrystalShopController.BuyProduct.
 */
using UnityEngine;
using Data;
using Common;

namespace Menu
{
    public class ListIAPItemController : MonoBehaviour
    {
        public UISprite iconSprite;
        public UILabel itemNameLabel;
        public UILabel priceLabel;
        public UILabel bonusLabel;
        public UILabel descExLabel;
        public GameObject limitTimeRoot;
        public UILabel limitTimeLabel;

        protected MenuController menuController;
        protected CrystalShopController crystalShop;

        protected string itemPrefix_;
        protected string itemName_;
        protected string price_;
        protected string productId_;
        protected int timeLimit_;

        public void Init( MenuController menu, CrystalShopController shop, string name, string price, string productId, string bonus = "", string ex = "", int limit = 0)
        {
            menuController = menu;
            crystalShop = shop;

            itemName_ = name;
            price_ = price;
            productId_ = productId;

            itemNameLabel.text = name;
            priceLabel.text = string.Format(LocalizeManager.GetLocalizeString("SysMsg_ListIAPItemController_PriceFormat"), price);
            bonusLabel.text = bonus;

            // The extra text is also used as the prefix in the purchase confirmation message.
            itemPrefix_ = ex;
            timeLimit_ = limit;
            if( descExLabel != null )
            {
                descExLabel.text = ex;
            }

            if( limitTimeRoot != null )
            {
                // A limit of 0 or less hides the countdown root; rows whose prefab has no root
                // skip this entirely.
                if( limit > 0)
                {
                    limitTimeRoot.SetActive(true);
                    UpdateTimelimit();
                }
                else
                {
                    limitTimeRoot.SetActive(false);
                }
            }

        }

        void Update()
        {
            // Runs whether or not a limit was set, so Init must have supplied menuController
            // before the first frame.
            UpdateTimelimit();
        }

        protected void UpdateTimelimit()
        {
            int a_time_min = StoreUtil.CalcTimeLimit(menuController.UserData, timeLimit_);

            // The label changes only while time remains, so once the remaining minutes reach 0 it
            // keeps its last text.
            if( a_time_min > 0)
            {
                int a_min = Util.Time.GetMin(a_time_min);
                int a_hour = Util.Time.GetHour(a_time_min);

                // Minutes are zero-padded, e.g. hour 1 and minute 5 show "1:05".
                limitTimeLabel.text = string.Format("{0}:{1:D2}", a_hour, a_min);
            }
        }
    
        public void OnPressBuy()
        {
            // Message arguments are the extra prefix, the item name and the price, in that order.
            menuController.ShowYesNoDialog("Confirm", string.Format(LocalizeManager.GetLocalizeString("SysMsg_ListIAPItemController_Comfirm"), itemPrefix_, itemName_, price_) ,LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), LocalizeManager.GetLocalizeString("SysMsg_Common_No"),    (sender) =>
            {
                if( sender.Result == YesNoDialogController.ResultType.Yes)
                {
                    BuyProduct(productId_);
                }
            }  );
        }

        public void BuyProduct(string productId)
        {
            crystalShop.BuyProduct(productId);
        }
    }
}
