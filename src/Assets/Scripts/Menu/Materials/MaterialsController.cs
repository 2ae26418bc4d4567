/*
 * Lists every material from the material table in an adaptive grid and shows the user's amount for
 * the materials they own. RebuildUI indexes the owned materials by ID and starts loading their
 * icons. The grid's initAction then fills each cell from that index, and tapping an owned icon
 * shows its name in nameLabel.
 */
using UnityEngine;
using System.Collections.Generic;
using Data;
using Table;
using Network;


namespace Menu
{
    public class MaterialsController : UnitListController
    {
        protected bool isLoading;

        public UILabel nameLabel;

        protected void UpdateLabel(string val)
        {
            nameLabel.text = val;
        }

        protected void UpdateSellPrice(int n)
        {
        }

        protected override void RebuildUI()
        {
            UserMaterial items = menuController.LoginData.UserMaterial;

            Dictionary<string, UserMaterialData> userMaterialTable = new Dictionary<string, UserMaterialData>();
            foreach (UserMaterialData d in items.Items)
            {
                // Dictionary.Add throws if two owned entries share an ItemID.
                userMaterialTable.Add(d.ItemID, d);

                string path = Item.Util.GetIconPath(d);
                Item.ItemIconCache.GetIconAsync(path);
            }

            MaterialData[] materials = TableManager.GetMaterialData();

            adGrid.initAction = (go, obj) =>
            {
                MaterialData m = obj as MaterialData;
                if (m == null) return;

                // アイコンコントローラ
                ListMaterialIconController mic = go.GetComponent<ListMaterialIconController>();
                if (mic == null) return;

                // Each cell is reset first, so an unowned material shows no amount and has no tap
                // or long-tap handler left from an earlier setup.
                mic.Display = ListMaterialIconController.DisplayStyle.Normal;
                mic.MaterialData = null;
                mic.OnTapAction = null;
                mic.OnLongTapAction = null;

                if (!userMaterialTable.ContainsKey(m.MaterialID))
                {
                    mic.Reload();
                    return;
                }

                mic.MaterialData = userMaterialTable[m.MaterialID];
                mic.LabelType = ListMaterialIconController.LabelTypeList.Amount;
                mic.OnTapAction = (ListMaterialIconController sender) => { OnTapIcon(sender); };
                mic.Reload();
            };

            adGrid.CellObjects = materials;

            scrollView.ResetPosition();

            // ResetPosition moves the list to the start; the saved scroll value is restored only
            // when it is positive.
            if (listParam.scrollValue > 0.0f)
            {
                adGrid.SetScrollValue(listParam.scrollValue);
            }
            isDisplayed = true;
            multiMenu.SetActive(false);
        }

        public void OnTapIcon(ListMaterialIconController sender)
        {
            UpdateLabel(sender.detailData.Name);
        }
    }
}
