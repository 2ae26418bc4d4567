/*
 * Shows one consumable item in a menu list and carries out its use. Init reads the item's table
 * entry, splits its Effect string into a kind and an amount, and spawns the icon; only when user
 * item data is passed does it also set up the recovery values. OnPressItem asks for confirmation
 * and sets itemFlag. The next OnGUI call clears the flag and sends the item, by Type, to the SP,
 * HP/Rest or UnitExt handler. Single-target use fills the shared unit grid of ItemsController with
 * HP/SP icons that get this controller and the recovery values. All-target use posts a request to
 * the server, then refreshes the item list, recovers the party and saves.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Network;
using Data;

namespace Menu
{
	public class ListItemIconController : MonoBehaviour
	{
		protected MenuController menuController;
		/// <summary>
		/// When null the icon is display-only: Init returns right after spawning the icon, and
		/// OnGUI and OnPressItem do nothing.
		/// </summary>
		protected UserItemData userItemData;
		

		public UILabel itemName;
		public UILabel itemDesc;
		public UILabel itemNum;

		/// <summary>
		/// Body for the all-target use request; ItemTypeAll serializes it to JSON with LitJson.
		/// </summary>
		public class RequestData
		{
			public int UserID;
			public string ItemID;
		}
		
		public class RequestDataExt
		{
			public int UserID;
			public string UnitInsID;
			public string ItemID;
			public string typeName;
			public string value;
		}

		public GameObject itemIconRoot;
		
		private string itemCount;
		/// <summary>
		/// Set by the Yes answer in OnPressItem and cleared by OnGUI before it dispatches, so each
		/// confirmation runs one use.
		/// </summary>
		private bool itemFlag = false;
		private string itemId;
		public bool ItemFlag {
			get { return itemFlag; } 
			set { itemFlag = value; }
		}
		public string ItemId {
			get { return itemId; }
			set { itemId = value; }
		}

		private ItemListParam ilp;
		public ItemListParam Ilp {
			get { return ilp; }
			set { ilp = value; }
		}
		
		private ItemsController itemUser = null;
		public ItemsController ItemUser {
			get { return itemUser; } 
			set { itemUser = value; }
		}

		protected readonly string itemDir = "UI/Item/";
		protected List<UserDataController.PartyUnit> partyUnits;
		
		/// <summary>
		/// Effect holds the colon-split pieces of the table's Effect text with parentheses removed,
		/// e.g. "(Fix:100)" becomes ["Fix","100"].
		/// </summary>
		public class ItemInfo
		{
			public string Type;
			public string[] Effect;
			public string Target;
			public int Rare;
		}
		ItemInfo itemInfo;
		public ItemInfo ItemInfoObj {
			get {return itemInfo;}
		}
		
		public GameObject listUnitHpIconObj;
		public GameObject emptyUnitHpIconObj;
		/// <summary>
		/// Init sets at most one of these two; both go to every unit icon in ItemTypeSingle and to
		/// the party recovery callback in ItemTypeAll.
		/// </summary>
		int recoverFix = 0;
		float recoverRate = 0;

		/// <summary>
		/// Filled from Effect only for UnitExt items whose first Effect piece is neither Fix nor
		/// Rate.
		/// </summary>
		string extType;
		int extValue;

		public GameObject iconPref_;

		List<ListUnitHpIcon> unitIconList;
		UserLoginData loginData;
		private Data.Local.LocalData localData;

		/// <summary>
		/// With no login data this returns a new empty object on every call, so changes made to it
		/// are not kept.
		/// </summary>
		public UserLoginData LoginData {
			get { return loginData == null ? new UserLoginData(null, null) : loginData; }
		}

		public Data.UserData UserData {
			get { return loginData == null || loginData.UserData == null ? new Data.UserData() : loginData.UserData; }
		}

		/// <summary>
		/// No null guard: loginData is only set at the end of Init when user item data is given, so
		/// earlier reads throw NullReferenceException.
		/// </summary>
		public UserParty PartyData {
			get { return loginData.UserParty; }
		}

		/// <summary>
		/// ItemId must be set before this call, because the table lookup uses it.
		/// </summary>
		public void Init(MenuController menu, ItemsController inItemCon, UserItemData inData = null )
		{
			menuController = menu;
			itemUser = inItemCon;
			userItemData = inData;
			
			Table.ItemData item = Table.TableManager.GetItemData(ItemId);
			// Example: "(Rate:0.3)" becomes "Rate:0.3", then ["Rate","0.3"]; text with no colon
			// gives a single piece.
			string effect = item.Effect.Replace("(",string.Empty).Replace(")",string.Empty);
			string[] tmp = effect.Split(':');
			itemInfo = new ItemInfo();
			itemInfo.Type = item.Type;
			itemInfo.Effect = tmp;
			itemInfo.Target = item.Target;
			itemInfo.Rare = item.Rank;
			// The icon is spawned on every Init, display-only or not.
			GameObject obj = NGUITools.AddChild(itemIconRoot,iconPref_);
			ListComsumptionItemIcon icon = obj.GetComponent<ListComsumptionItemIcon>();
			icon.itemIcon.spriteName = item.GraphicPath; 
			icon.itemRare.spriteName = "None"; 
			icon.itemFrame.spriteName = "icon-item-normal"; 

			if(userItemData == null)
				return;
			
			unitIconList = new List<ListUnitHpIcon>();
			
			ilp = new ItemListParam();
			itemFlag = false;			
			partyUnits = new List<UserDataController.PartyUnit>();
			
			
			//Effect のパース
			recoverFix = 0;
			recoverRate = 0.0f;
			// Fix and Rate need a second piece; with only one, indexing [1] throws.
			if (itemInfo.Effect[0] == "Fix") {
				recoverFix = int.Parse (itemInfo.Effect [1]);
			} else if (itemInfo.Effect[0] == "Rate") {
				recoverRate = float.Parse (itemInfo.Effect [1]);
			} else if (itemInfo.Type == "UnitExt") {
				extType = itemInfo.Effect[0];
				extValue = int.Parse(itemInfo.Effect[1]);
			}
			
			// Taken last, after the return for display-only icons, so display-only icons keep a
			// null loginData.
			loginData = menuController.LoginData;
		}
		
		public void Update() 
		{
			
		}
		
		/// <summary>
		/// OnGUI can run several times a frame; both flags are reset on the first run so each
		/// action happens once.
		/// </summary>
		public void OnGUI()
		{
			if(userItemData == null)
				return;
	
			
			bool stop = false;
			// StopUsingFlag is a one-shot request from ItemsController: it is read and reset here,
			// then the grid is torn down.
			if(ItemUser.StopUsingFlag) {
				stop = true;
				ItemUser.StopUsingFlag = false;
			}
			
			if(stop) { //中断
				StopUning();
			}			
			
			// A Type other than SPHeal, Heal, Rest or UnitExt clears the flag and does nothing.
			if(itemFlag) {
				itemFlag = false;
				if(itemInfo.Type == "SPHeal") {
					ItemSpType();
				} else if ((itemInfo.Type == "Heal") || (itemInfo.Type == "Rest")) {
					ItemHpType();					
				} else if (itemInfo.Type == "UnitExt") {
					ItemUnitExt();					
				}
			}
		}
		
		/// <summary>
		/// Undoes ItemTypeSingle: destroys every child of the shared unit grid and hides
		/// UnitItemRoot.
		/// </summary>
		protected void StopUning() {
			foreach(Transform child in itemUser.UnitIconGrid.transform) {
				GameObject.Destroy(child.gameObject);
			}
			
			itemUser.UnitItemRoot.SetActive(false);
		}
		
		
	    /// <summary>
	    /// Needs at least one item held; the dialog callback only sets the flag, so the use itself
	    /// runs on a later OnGUI.
	    /// </summary>
	    public void OnPressItem()
		{
			if (userItemData == null)
				return;
				
			if( userItemData.Num >= 1 ) {
					menuController.ShowYesNoDialog(string.Empty, string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_ItemListCont_WillUse"), itemName.text), "YES", "NO", 
				delegate(YesNoDialogController obj) {
					if(obj.Result == YesNoDialogController.ResultType.Yes) {
						itemFlag = true;
					}
				});				
			}
		}
		
		//SP回復
		protected void ItemSpType() {
			// The party list is rebuilt from userDataController before each check, so the full-SP
			// test sees current values.
			partyUnits.Clear();
			menuController.userDataController.SetupPartyUnits();
			partyUnits = menuController.userDataController.FormedUnits;
			// When every unit is full, a message is shown and the item is not used.
			if(CheckPartySpFlag(partyUnits)) {//SPが満タン判定
				menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_ItemListCont_SPMax"), "OK", null);
				return;
			} 
			// A Target other than Single or All does nothing.
			if (itemInfo.Target == "Single") {
				ItemTypeSingle();
			}
				//全体対象
			else if (itemInfo.Target == "All") {
				ItemTypeAll(delegate(int fix, float rate){
					menuController.userDataController.RecoverPartySp(fix,rate);
				});			
			}	
		}
		
		//SP判定
		protected bool CheckPartySpFlag(List<UserDataController.PartyUnit> inUnits) 
		{
			// True only if every SP slot of every unit is at its maximum, read from the comma list
			// SkillPoint2; e.g. "10,20" with CurrentSp2 {10,15} gives 15 < 20, so false. An empty
			// party gives true. The break leaves only the inner loop; result stays false.
			bool result = true;
			
			foreach(UserDataController.PartyUnit unit in inUnits) {
				Table.UnitData unitData = Table.TableManager.GetUnitData(unit.unit.UnitID);
				
				string[] tmp = unitData.SkillPoint2.Split (',');
				for (int i = 0; i < unit.localUnit.CurrentSp2.Length; ++i) {
					if (unit.localUnit.CurrentSp2[i] < int.Parse (tmp[i])) {
						result = false;
						break;
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// UnitExt items skip the full check and always go to single-target selection.
		/// </summary>
		protected void ItemUnitExt() {
			partyUnits.Clear();
			menuController.userDataController.SetupPartyUnits();
			partyUnits = menuController.userDataController.FormedUnits;
				ItemTypeSingle();
		}
		
		//HP回復アイテム使用時
		protected void ItemHpType() {
			partyUnits.Clear();
			menuController.userDataController.SetupPartyUnits();
			partyUnits = menuController.userDataController.FormedUnits;
			if(CheckPartyHpFlag(partyUnits)) {//Hpが満タン判定
				menuController.ShowOKDialog(string.Empty ,Common.LocalizeManager.GetLocalizeString("SysMsg_ItemListCont_HPMax"), "OK", null);
				return;
			} 
			if (itemInfo.Target == "Single") {
				ItemTypeSingle();
			}
				//全体対象
			else if (itemInfo.Target == "All") {
				ItemTypeAll(delegate(int fix, float rate){
					menuController.userDataController.RecoverPartyHp(fix,rate);
				});			
			}	
		}
		
		//HP判定
		bool CheckPartyHpFlag(List<UserDataController.PartyUnit> units) 
		{
			// True when no unit has CurrentHP below hpMax; an empty party gives true.
			bool result = true;
			
			foreach(UserDataController.PartyUnit unit in  units) {
				if (unit.hpMax > (int)unit.localUnit.CurrentHP) {
					result = false;
					break;
				}
			}
			
			return result;
		}
		
		//単体のとき
		protected void ItemTypeSingle() 
		{
			// Shows the selection panel and adds one grid entry per formation slot, in order: an
			// empty icon for "0" or for the friend slot with no friend data, else an HP/SP icon
			// for the matching party unit. A slot with no matching unit gets no entry.
			itemUser.UnitItemRoot.SetActive(true);
			
			string formationID = menuController.UserData.CurrentFormation;
			Data.FormationData formation = menuController.UserFormation.GetFormation(formationID);

			string[] ids = formation.GetInstanceIDs();
			for (int i=0; i < ids.Length; ++i)
			{
				if (ids[i] == "0")
				{
					NGUITools.AddChild(itemUser.UnitIconGrid.gameObject, emptyUnitHpIconObj);
					continue;
				}

				if (ids[i] == "FRIEND_DUMMY_INSTANCE_001" && menuController.UserData.FriendData == null)
				{
					NGUITools.AddChild(itemUser.UnitIconGrid.gameObject, emptyUnitHpIconObj);
					continue;
				}

				for (int j=0; j < partyUnits.Count; ++j)
				{
					if (partyUnits[j].localUnit.InstanceID == ids[i])
					{
						GameObject obj = NGUITools.AddChild(itemUser.UnitIconGrid.gameObject, listUnitHpIconObj);
						ListUnitHpIcon icon = obj.GetComponent<ListUnitHpIcon>();
						//イベントに渡すパラメーターをセットしておく
						icon.ItemID = userItemData.ItemID;
						icon.ItemNum = userItemData.Num;
						icon.Init( menuController, partyUnits[j], recoverFix, recoverRate, this);

						//アイコンのセットアップ
						Table.UnitData unitData = Table.TableManager.GetUnitData(partyUnits[j].unit.UnitID);
						string iconPath = Chara.Util.GetIconPath(unitData.GraphicPath);
						Texture iconTexture = Chara.UnitIconCache.GetIcon(iconPath, true);

						// Per-slot SP maximums use the same comma format as CheckPartySpFlag; a
						// non-numeric entry makes int.Parse throw.
						string[] tmp = unitData.SkillPoint2.Split (',');
						int[] spMax = new int[tmp.Length];
						for (int i2 = 0; i2 < tmp.Length; ++i2) {
							spMax[i2] = int.Parse (tmp[i2]);
						}
							
						icon.SetHp((int)partyUnits[j].localUnit.CurrentHP, partyUnits[j].hpMax);
						icon.SetSp(partyUnits[j].localUnit.CurrentSp2, spMax);
						icon.iconTexture.mainTexture = iconTexture;
						unitIconList.Add(icon);
						
						UISprite frameSprite = icon.frameSprite.GetComponent<UISprite>();
						if(frameSprite != null) {
							// Example: Tags containing "Legendary" with rarity 5 gives
							// "icon-character-legendary-gold".
							frameSprite.spriteName = string.Format("icon-character-{0}-{1}", GetLegendaryTag(unitData.Tags),GetFrameName(unitData.Rarity));
						}
						
						UISprite reraSprite = icon.reraSprite.GetComponent<UISprite>();
						if(reraSprite != null) {
							reraSprite.spriteName = string.Empty;							
						}
						
						UISprite elementSprite = icon.elemectSprite.GetComponent<UISprite>();
						if(elementSprite != null) {
							// Example: Element "Fire" with rarity 3 gives
							// "icon-element-red-silver".
							elementSprite.spriteName = string.Format("icon-element-{0}-{1}", GetElementName(unitData.Element), GetFrameName(unitData.Rarity));
						}
					}
				}
			}
			
			// Reposition lays out the icons added above in the grid.
			itemUser.UnitIconGrid.Reposition();
          
		}
		
		/// <summary>
		/// Matches "Legendary" anywhere in the tag text, case-sensitive; a null tag throws.
		/// </summary>
		private string GetLegendaryTag (string inTag)
        {		
			if (inTag.IndexOf("Legendary") >= 0 ) {
				return "legendary";
			}
			else {
				return "normal";
			}
		}
		
		/// <summary>
		/// Maps rarity 1 to 7 to short codes; any other value gives "None".
		/// </summary>
		private string GetRarity(int inRarityNum)
        {
            if (inRarityNum == 1) return "c";
            else if (inRarityNum == 2) return "uc";
            else if (inRarityNum == 3) return "r";
            else if (inRarityNum == 4) return "hr";
            else if (inRarityNum == 5) return "sr";
            else if (inRarityNum == 6) return "pr";
            else if (inRarityNum == 7) return "cr";
            else return "None";
        }
		
		/// <summary>
		/// Rarities share frames in pairs: 1–2 black, 3–4 silver, 5–6 gold, 7 rainbow, anything
		/// else "none".
		/// </summary>
		private string GetFrameName(int inRarityNum)
        {
            if (inRarityNum == 1) return "black";
            else if (inRarityNum == 2) return "black";
            else if (inRarityNum == 3) return "silver";
            else if (inRarityNum == 4) return "silver";
            else if (inRarityNum == 5) return "gold";
            else if (inRarityNum == 6) return "gold";
            else if (inRarityNum == 7) return "rainbow";
            else return "none";
        }
		
		/// <summary>
		/// Exact, case-sensitive match; an unknown element gives "none".
		/// </summary>
		private string GetElementName(string inElement)
        {
            if (inElement == "Fire") return "red";
            else if (inElement == "Water") return "blue";
            else if (inElement == "Wood") return "green";
            else if (inElement == "Light") return "light";
            else if (inElement == "Dark") return "dark";
            else return "none";
        }
		
		/// <summary>
		/// Success step for ItemTypeAll; it receives recoverFix and recoverRate and applies them to
		/// the whole party.
		/// </summary>
		public delegate void UseItemType(int fix, float rate);

		//ターゲット全体の時
		protected void ItemTypeAll(UseItemType inUseItemType ) 
		{
			// The UI guard stays on until the result or error callback turns it off.
			menuController.ShowUIGuard(true);
                
            ListItemIconController.RequestData data = new ListItemIconController.RequestData();
            data.UserID = menuController.UserData.UserID;
            data.ItemID = userItemData.ItemID;
            

            string json = JsonMapper.ToJson(data);
            Common.Debug.Log(" Json = " + json);
			
            // The request is sent first, then the handlers are attached to the shared
            // NetworkRequest.Instance.
            NetworkRequest.Request(menuController.UserData.UserID, Common.Define.ItemUseURL, json);
            NetworkRequest.Instance.AttachResultEvent(delegate(NetworkController<NetworkRequest> sender) {
				menuController.ShowUIGuard(false);
				
				//所持アイテム情報を更新
                UserItem item = new UserItem();
                // The server reply is read into a new UserItem, which replaces the held-item list
                // in the login data.
                AwsJsonSerializer.Serialize(sender.result,item);
				menuController.LoginData.UserItem = item;
				
				ilp.userItemList = item;
				// Passes the updated list parameter to ItemsController through its List property.
				itemUser.List = ilp;
				
				// Recovery is applied locally only after the server accepts the use, and then
				// saved.
				inUseItemType (recoverFix, recoverRate);
				//UserDataControllerを更新
				menuController.userDataController.Save();
				
				menuController.ShowOKDialog(string.Empty, Common.LocalizeManager.GetLocalizeString("SysMsg_ItemListCont_Used"), "OK", null);
			});

			// On error the guard is cleared and the error text is shown; no local state is
			// changed.
			NetworkRequest.Instance.AttachErrorEvent( delegate(NetworkController<NetworkRequest> sender) {
				menuController.ShowUIGuard(false);
				menuController.ShowOKDialog("Error", sender.error, "OK", null);
			});
		}
	}

	
}
