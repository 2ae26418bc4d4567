/*
 * Lists items for the item menu. Init stores the parameter and sets rebuildUI; the next OnGUI
 * destroys old icons and builds one row per enabled table item with the owned count. It then sets
 * rebuildEndFlag so that the following Update lowers the UI guard. Assigning List refreshes the
 * counts on existing rows without rebuilding them.
 */
using UnityEngine;
using Common;

namespace Menu
{
	public class ItemListParam : SubMenuParam
	{
		/// <summary>
		/// Holds the user item list that ReBuildItem reads when List is assigned.
		/// </summary>
		public Data.UserItem userItemList;
	}

	public class ItemsController : SubMenuController
	{
		public UITable itemTable;
		public GameObject ItemPrefab;
		protected bool rebuildUI;
		public UILabel nameLabel;
		private ItemListParam list;
		public GameObject UnitItemRoot;
		public UIGrid UnitIconGrid;
		public GameObject Container;

		private System.Collections.Generic.List<ListItemIconController> itemIconConList;
		public GameObject ItemUsingIcon;
		/// <summary>
		/// Component of ItemUsingIcon, fetched in Init; it mirrors the selected row, and
		/// ReBuildItem keeps its count current.
		/// </summary>
		private ListItemIconController ItemUsingController;
		private bool stopUsingFlag;

		public GameObject ListIconObj;

		//rebuilUI(OnGUI)後にフラグを建てて、Update関数でハウンドガード削除
		private bool rebuildEndFlag ;
		public ItemListParam List
		{
			get
			{
				return list;
			}
			set
			{
				list = value;
				// Setting List refreshes the rows immediately, whereas Init defers building to
				// OnGUI.
				ReBuildItem(list);
			}
		}

		public bool StopUsingFlag
		{
			get
			{
				return stopUsingFlag;
			}
			set
			{
				stopUsingFlag = value;
			}
		}

		public override void Init(SubMenuParam param)
		{
			list = (ItemListParam)param;
			rebuildUI = true;
			UnitItemRoot.SetActive(false);
			// The row list is recreated here, so List must not be assigned before Init has run.
			itemIconConList = new System.Collections.Generic.List<ListItemIconController>();
			ItemUsingController = ItemUsingIcon.GetComponent<ListItemIconController>();
			ItemUsingIcon.SetActive(false);
			rebuildEndFlag =false;
		}

		public GameObject emptyObj;

		private void OnGUI()
		{
			// OnGUI can run several times per frame; clearing rebuildUI ensures the rebuild
			// happens once.
			if (rebuildUI)
			{
				UIIconDestroy();
				RebuildUI (list);
				rebuildUI = false;
				rebuildEndFlag = true;
			}
		}

		public void Update()
		{
			if (rebuildEndFlag) {
				menuController.ShowUIGuard (false);
				rebuildEndFlag = false;
			}

			if (itemIconConList != null)
			{
				foreach (ListItemIconController con in itemIconConList)
				{
					// Every row with ItemFlag set is copied in turn each frame, so the last such
					// row in the list is the one shown.
					if (con.ItemFlag)
					{
						ItemUsingIcon.SetActive(true);
						ItemUsingController.itemName.text = con.itemName.text;
						ItemUsingController.itemDesc.text = con.itemDesc.text;
						ItemUsingController.itemNum.text = con.itemNum.text;
						ItemUsingController.ItemId = con.ItemId;
						ItemUsingController.Init(menuController, this);
					}
				}
			}
		}

		/// <summary>
		/// 使用の確認として使っていたが、フラグ管理な感じに切り替え。
		/// </summary>
		public void StopUsing()
		{
			ItemUsingIcon.SetActive(false);
			stopUsingFlag = true;
		}

		protected void UIIconDestroy()
		{
			// GameObject.Destroy takes effect at the end of the frame, so child counts do not
			// shift while these loops run.
			foreach(Transform child in UnitIconGrid.transform){
				GameObject.Destroy(child.gameObject);
			}
			for(int i = 0; i < itemTable.transform.childCount; i++){
				Transform child = itemTable.transform.GetChild(i);
				GameObject.Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// Packs a dotted version into one number as major*10000 + minor*100 + patch, so 1.2.3
		/// becomes 10203. It returns true when the build version is at least verStr. Parts must
		/// stay below 100 to keep the order, and fewer than three numeric parts makes the indexing
		/// or int.Parse throw.
		/// </summary>
		protected bool CheckVersion(string verStr)
		{
			if (string.IsNullOrEmpty(verStr))
			{
				return false;
			}
			string[] version1 = verStr.Split('.');
			string[] version2 = GlobalConfig.BuildVersionStr.Split('.');

			int v1 =  int.Parse(version1[0]) * 10000 +
				int.Parse(version1[1]) * 100 +
				int.Parse(version1[2]);
			int v2 =  int.Parse(version2[0]) * 10000 +
				int.Parse(version2[1]) * 100 +
				int.Parse(version2[2]);
			return v2 >= v1;
		}

		/// <summary>
		/// A hidden item (Hidden == 1) passes only when the user holds at least one. Any item that
		/// passes that check is enabled when EnableFlag is nonzero or the build meets
		/// AvailableVersion.
		/// </summary>
		protected bool IsEnabled(Table.ItemData item)
		{
			bool hasItem = false;
			foreach(Data.UserItemData userItem in menuController.LoginData.UserItem.Items) {
				if(userItem.ItemID == item.ItemID) {
					hasItem = true;
					if(item.Hidden == 1 && userItem.Num <= 0) {
						return false;
					}
				}
			}

			if(!hasItem && item.Hidden == 1) {
				return false;
			}

			if (item.EnableFlag != 0 || CheckVersion(item.AvailableVersion))
			{
				return true;
			}
			return false;
		}

		protected void RebuildUI(ItemListParam list)
		{
			Table.ItemData[] tableItem = Table.TableManager.GetItemData();
			System.Collections.Generic.IList<Data.UserItemData> userItems = menuController.LoginData.UserItem.Items;

			foreach (Table.ItemData item in tableItem)
			{
				if(item == null) {
					Common.Debug.Log("itemsController.csリスト生成失敗");
					continue;
				}

				if (!IsEnabled(item))
				{
					continue;
				}

				// Each row is a ListIconObj instance under the table. Owned items pass their user
				// record to Init, and unowned items get a count of 0 and the table's ItemID.
				GameObject tableChild = NGUITools.AddChild(itemTable.gameObject, ListIconObj);
				ListItemIconController controller = tableChild.GetComponent<ListItemIconController>();
				controller.itemName.text = item.Name;
				controller.itemDesc.text = item.Desc;

				bool own = false;
				foreach(Data.UserItemData userItem in userItems) {
					if(userItem.ItemID == item.ItemID) {
						controller.itemNum.text = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_ItemsCont_ItemNum"), userItem.Num.ToString());
						controller.ItemId = userItem.ItemID;
						controller.Init(menuController, this, userItem);
						own = true;
						break;
					}
				}

				if(!own) {
					controller.itemNum.text = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_ItemsCont_ItemNum"), 0);
					controller.ItemId = item.ItemID;
					controller.Init(menuController, this);
				}
				itemIconConList.Add(controller);
			}

			if(emptyObj != null)
				NGUITools.AddChild(itemTable.gameObject, emptyObj);
			// repositionNow has the UITable lay out the newly added children.
			itemTable.repositionNow = true;

		}

		protected void ReBuildItem(ItemListParam list)
		{
			// The guard is raised and lowered within this synchronous call, so it only spans the
			// refresh.
			menuController.ShowUIGuard(true);
			Data.UserItem userItemList = list.userItemList;
			foreach (ListItemIconController con in itemIconConList)
			{
				bool own = false;
				foreach(Data.UserItemData userItem in userItemList.Items) {
					if(userItem.ItemID == con.ItemId) {
						con.itemNum.text = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_ItemsCont_ItemNum"), userItem.Num.ToString());
						con.Init(menuController, this, userItem);
						own = true;
						// If this item is the one shown in the using panel, that panel's count is
						// updated as well.
						if(userItem.ItemID == ItemUsingController.ItemId)
						{
							ItemUsingController.itemNum.text = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_ItemsCont_ItemNum"), userItem.Num.ToString());
						}
						break;
					}
				}

				if(!own) {
					con.itemNum.text = string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_ItemsCont_ItemNum"), 0);
					con.Init(menuController, this);
				}
			}
			itemTable.repositionNow = true;
			menuController.ShowUIGuard(false);

		}
	}
}
