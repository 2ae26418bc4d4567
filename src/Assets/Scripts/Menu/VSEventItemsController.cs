/// <summary>
/// VSイベント報酬一覧コントローラー
/// </summary>

using Data;
using Network;
using Table;
using System.Collections.Generic;
using UnityEngine;
using Item;
using Sound;

namespace Menu
{
 
	/// <summary>
	/// VSイベント報酬一覧コントローラー
	/// </summary>
	public class VsParticipatedEventParam : SubMenuParam{
		/// <summary>
		/// Event points, shown with thousands separators and an " EP" suffix.
		/// </summary>
		public int Point;
		public string Ranking;
		/// <summary>
		/// Comma-separated reward group IDs; each ID is looked up with
		/// TableManager.GetVSEventsReward.
		/// </summary>
		public string RewardID;			//GroupID,GroupID,GroupID
	}
	
	/// <summary>
	/// Lists the VS event rewards as icons in a UITable. Each icon has a condition label, and a
	/// "get" icon that is switched on when the player's points fall in that reward's range.
	/// </summary>
	public class VsEventItemsController : SubMenuController
	{
		protected VsParticipatedEventParam vsEventParam;
		public UITable uiTable;
		//sample
		public GameObject UnitPrefab;
		public GameObject ItemPrefab;
		public GameObject CryStalPrefab;
		public GameObject PointPrefab;

		//space
		public GameObject emptyObj;

		public UILabel rankingLabel;
		public UILabel epLabel;

		/// <summary>
		/// Set by Init and cleared by OnGUI, so the list is built once, on the next GUI pass after
		/// Init.
		/// </summary>
		protected bool rebuildFlag;

		/// <summary>
		/// リスト初期化
		/// </summary>
		/// <param name="param">Parameter.</param>
		public override void Init(SubMenuParam param)
		{
			// With the "as" cast, a parameter of another type becomes null: both labels stay empty
			// and no rebuild is scheduled.
			vsEventParam = param as VsParticipatedEventParam;
			rebuildFlag = false;
			epLabel.text = string.Empty;
			rankingLabel.text = string.Empty;
			if(vsEventParam == null) return;
			epLabel.text = GetEPNum(vsEventParam.Point) + " EP";
			rankingLabel.text = vsEventParam.Ranking;
			// An empty RewardID leaves the labels filled but builds no list.
			if(vsEventParam.RewardID == string.Empty) return;
			rebuildFlag = true;
		}
		protected string[] GetEventSettings(string inStr){
			// Empty entries are removed, so "10,,20" yields the two IDs "10" and "20".
			string[] tmpStrArray = inStr.Split (",".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries);
			return tmpStrArray;
		}
		protected string[] ParseReward(string inStr){
			// Splits on '(', ')' and ':' into a flat token list; a keyword is followed by its
			// values, so tokens such as ["Item","101","3"] are read as item 101, count 3.
			string[] tmpStrArray = inStr.Split ("():".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries);
			return tmpStrArray;
		}
		/// <summary>
		/// OnGUI can run several times per frame; clearing the flag keeps it to a single rebuild.
		/// </summary>
		public void OnGUI(){
			if(rebuildFlag){
				RebuildUI();
				rebuildFlag = false;
			}
		}
		
		/// <summary>
		/// リスト作成
		/// </summary>
		public void RebuildUI()
		{
			if(vsEventParam == null) return;
			if(vsEventParam.RewardID == string.Empty) return;
			// Destroy only takes effect at the end of the frame. DetachChildren removes the old
			// icons from the table at once, so the new icons and Reposition do not see them.
			foreach (Transform child in uiTable.transform) {
				Destroy(child.gameObject);
			}
			uiTable.transform.DetachChildren ();
			string[] rewardGroups = GetEventSettings (vsEventParam.RewardID);
			foreach (string rewardID in rewardGroups) {
				VSEventReward[] rewards = TableManager.GetVSEventsReward (rewardID);
				foreach (VSEventReward reward in rewards) {
					// <Item ID:1 Num:1> <Unit ID:1 Lv:1> <BP Num:1> <RP Num:1> <Crystal Num:1>
					string[] getRewards = ParseReward (reward.Reward);
					// Every token is checked, and value tokens never equal a keyword, so one
					// reward string can hold several rewards of mixed kinds.
					for(int i = 0; i < getRewards.Length; i++){
						//item
						if( getRewards[i] == "Item" ){
							GameObject tmpItem = NGUITools.AddChild(uiTable.gameObject, ItemPrefab);
							ListEventItemIcon tmpItemIcon = tmpItem.GetComponent<ListEventItemIcon>();
							// The ID token serves both as the table key and as the icon sprite
							// name.
							Table.ItemData tmpItemData = TableManager.GetItemData(getRewards[i + 1]);
							tmpItemIcon.itemIcon.spriteName = getRewards[i + 1];
							tmpItemIcon.itemFrame.spriteName = "icon-item-normal";
							tmpItemIcon.itemRare.spriteName = "None";
							tmpItemIcon.ItemDesc.text = tmpItemData.Name;
							// ParseCondition returns the label text and also sets whether this
							// icon's get marker is shown.
							tmpItemIcon.ItemName.text = ParseCondition(reward.Condition, tmpItemIcon.ItemGetIcon);
							tmpItemIcon.ItemNum.text = string.Format("{0} 個", getRewards[i + 2]);
						}
						//Unit
						else if( getRewards[i] == "Unit" ){
							GameObject tmpUnit = NGUITools.AddChild(uiTable.gameObject, UnitPrefab);
							ListEventItemIcon tmpUnitIcon = tmpUnit.GetComponent<ListEventItemIcon>();
							Table.UnitData tmpUnitData = TableManager.GetUnitData(getRewards[i + 1]);
							tmpUnitIcon.ItemDesc.text = tmpUnitData.UnitName;
							tmpUnitIcon.ItemName.text = ParseCondition(reward.Condition, tmpUnitIcon.ItemGetIcon);
							tmpUnitIcon.ItemNum.text = "Lv" + getRewards[i + 2];
							ListUnitIconController tmpUnitController = tmpUnitIcon.UnitIcon.GetComponent<ListUnitIconController>();
							// The unit icon is built from the table entry; the level token is only
							// used in the label text.
							Data.UnitData tmpData = new Data.UnitData(tmpUnitData);
							tmpUnitController.UnitData = tmpData;
							tmpUnitController.LabelText = string.Empty;
						}
						//crystal
						else if( getRewards[i] == "Crystal" ){
							GameObject tmpItem = NGUITools.AddChild(uiTable.gameObject, CryStalPrefab);
							ListEventItemIcon tmpItemIcon = tmpItem.GetComponent<ListEventItemIcon>();
							tmpItemIcon.ItemDesc.text = "クリスタル";
							tmpItemIcon.ItemName.text = ParseCondition(reward.Condition, tmpItemIcon.ItemGetIcon);
							tmpItemIcon.ItemNum.text = string.Format("{0} 個",getRewards[i + 1]);
						}
						//BP,RP
						else if( getRewards[i] == "BP" || getRewards[i] == "RP" ){
							GameObject tmpItem = NGUITools.AddChild(uiTable.gameObject, PointPrefab);
							ListEventItemIcon tmpItemIcon = tmpItem.GetComponent<ListEventItemIcon>();
							string keystr = "バトル";
							if(getRewards[i] == "RP")keystr = "ランク";
							tmpItemIcon.ItemDesc.text = keystr + "ポイント";
							tmpItemIcon.ItemName.text = ParseCondition(reward.Condition, tmpItemIcon.ItemGetIcon);
							// For example, the tokens "BP","500" display as "500 BP".
							tmpItemIcon.ItemNum.text = getRewards[i + 1] + " " + getRewards[i];
							tmpItemIcon.itemIcon.gameObject.SetActive(false);
						}
					}
				
				}
			}
			// The empty object is added after all rewards, so it always ends up last in the table.
			if (emptyObj != null) {
				NGUITools.AddChild (uiTable.gameObject, emptyObj);
			}
			uiTable.Reposition();
		}

		/// <summary>
		/// Maps rarity numbers 1 to 7 onto sprite suffixes; any other number gives "None".
		/// </summary>
		private string GetRarity(int inRarityNum){
			if(inRarityNum == 1) return "c";
			else if(inRarityNum == 2) return "uc";
			else if(inRarityNum == 3) return "r";
			else if(inRarityNum == 4) return "hr";
			else if(inRarityNum == 5) return "sr";
			else if(inRarityNum == 6) return "pr";
			else if(inRarityNum == 7) return "cr";
			else return "None";
		}
		/// <summary>
		/// Splits on ':' and '-'. "Ranking:1-10" gives "1位 ～ 10位" and always hides the icon.
		/// "Point:1000-inf" gives "EP 1000P以上" and shows the icon when Point is at least 1000.
		/// "Point:100-500" shows it only when Point is between 100 and 500 inclusive. Several
		/// conditions are joined with no separator, and the last matching one sets the icon.
		/// </summary>
		protected string ParseCondition(string inStr , GameObject inObj = null){
			string[] tmpStrArray = inStr.Split (":-".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries);
			string tmpStr = string.Empty;
			for(int i = 0; i < tmpStrArray.Length; i++){
				if(tmpStrArray[i] == "Ranking" ){
					if( i + 2 < tmpStrArray.Length){
						tmpStr = tmpStr + string.Format("{0}位 ～ {1}位",tmpStrArray[i+1],tmpStrArray[i+2]);
					}else if( i + 1 < tmpStrArray.Length){
						tmpStr = tmpStr + string.Format("{0}位",tmpStrArray[i+1]);
					}
					inObj.SetActive(false);
				}else if(tmpStrArray[i] == "Point" && i + 2 < tmpStrArray.Length ){
					if( tmpStrArray[i+2] == "inf"){
						tmpStr = tmpStr + string.Format("EP {0}P以上",tmpStrArray[i+1]);
						if(inObj != null){
							if(int.Parse(tmpStrArray[i+1]) <= vsEventParam.Point){
								inObj.SetActive(true);
							}else{
								inObj.SetActive(false);
							}
						}
					}else{
						tmpStr = tmpStr + string.Format("EP {0}P ～ {1}P",tmpStrArray[i+1],tmpStrArray[i+2]);
						if(inObj != null){
							if(int.Parse(tmpStrArray[i+1]) <= vsEventParam.Point && vsEventParam.Point <= int.Parse(tmpStrArray[i+2]) ){
								inObj.SetActive(true);
							}else{
								inObj.SetActive(false);
							}
						}
					}
				}
			}
			return  tmpStr;
		}
		/// <summary>
		/// Inserts a comma after every third digit counted from the right, except before the first
		/// digit. For 1234567, the reversed "7654321" gets commas after indexes 2 and 5, giving
		/// "1,234,567". 123 stays "123", and zero or negative values give "0".
		/// </summary>
		private string GetEPNum(int coinVal){
			if(coinVal <= 0) return "0";
			string targetstr = coinVal.ToString();
			char[] tmpArray = targetstr.ToCharArray();
			List<char> tmpCharL = new List<char>();
			foreach(char tmpchar in tmpArray){
				tmpCharL.Add(tmpchar);
			}
			tmpCharL.Reverse();
			List<char> tmpCharL2 = new List<char>();
			int tmpidx = 0;
			for(int idx = 0;idx < tmpCharL.Count; idx++){
				tmpCharL2.Add(tmpCharL[idx]);
				if(tmpidx % 3 == 2 && idx != tmpCharL.Count -1 && idx%3 != 1){
					tmpCharL2.Add(',');
				}
				tmpidx++;
			}
			tmpCharL2.Reverse();
			return new string(tmpCharL2.ToArray());
		}
	}
}
