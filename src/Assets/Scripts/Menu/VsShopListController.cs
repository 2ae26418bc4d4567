/// <summary>
/// BPショップ一覧コントローラー
/// </summary>

using Data;
using Network;
using Table;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Item;
using Sound;

namespace Menu
{
	/// <summary>
	/// BPショップ用
	/// </summary>
	public class VsShopListParam : SubMenuParam{
		/// <summary>
		/// The items to list; each entry becomes one row.
		/// </summary>
		public Data.VsShopList shopList;
		/// <summary>
		/// The player's current BP, shown in the header and updated through BattlePoint.
		/// </summary>
		public int userBP;
	}
	
	/// <summary>
	/// BPショップリストパネル
	/// </summary>
	public class VsShopListController : SubMenuController
	{
		//List追加場所
		public UITable vsTable;
		public GameObject eventItemPrefab;
		
		/// <summary>
		/// Set one frame after Init by RebuildDelayed; OnGUI then builds the list and clears the
		/// flag.
		/// </summary>
		protected bool rebuildUI;
		private VsShopListParam list; 

		//header
		public GameObject headerObj;			//BP
		/// <summary>
		/// Looked up in Init, so RebuildBP and BattlePoint may only be used after Init has run.
		/// </summary>
		private UILabel headerLabel;			//BP枚数Label
		
		//space
		public GameObject emptyObj;

		/// <summary>
		/// リスト初期化
		/// </summary>
		/// <param name="param">Parameter.</param>
		public override void Init(SubMenuParam param)
		{
			// A direct cast, so a parameter of another type throws InvalidCastException.
			list = (VsShopListParam)param;
			rebuildUI = false;
			headerLabel = headerObj.GetComponent<UILabel> ();
			// The guard blocks input from Init until OnGUI has finished the delayed rebuild.
			menuController.ShowUIGuard( true);
			StartCoroutine(RebuildDelayed());
		}
		protected IEnumerator RebuildDelayed(){
			yield return new WaitForEndOfFrame();
			rebuildUI = true;
		}
		
		/// <summary>
		/// Setting the value stores it in the parameter object and refreshes the header at once;
		/// the list itself is not rebuilt.
		/// </summary>
		public int BattlePoint{
			get{ 
				return list.userBP;
			}
			set{
				list.userBP = value;
				RebuildBP(BattlePoint);
			}
		}
		private void OnGUI(){
			if(rebuildUI){
				RebuildUI(list);
				RebuildBP(BattlePoint);
				rebuildUI = false;
				menuController.ShowUIGuard( false);
			}
		}
		
		/// <summary>
		/// リスト作成
		/// </summary>
		/// <param name="inObj">inObj.</param>
		protected void RebuildUI(VsShopListParam inObj)
		{
			//古いオブジェクト削除
			for(int i =0;i < vsTable.transform.childCount; i++){
				Transform targetChild =vsTable.transform.GetChild(i);
				Destroy(targetChild.gameObject);
			}
			foreach(Data.VsShopData tmpData in inObj.shopList.items){
				GameObject tmpObj = NGUITools.AddChild(vsTable.gameObject, eventItemPrefab);
				ListBPShopItemController tmpController = tmpObj.GetComponent<ListBPShopItemController>();
				// Each row receives the menu controller, this list and its own shop data.
				tmpController.Init(menuController,this,tmpData);
			}
			//空オブジェクト追加
			if ( emptyObj != null ) {
				// The empty object is added after all items, so it ends up last in the table.
				NGUITools.AddChild (vsTable.gameObject, emptyObj);
			}
			// The layout is requested for the table's next update, not done immediately.
			vsTable.repositionNow = true;
		}
		public void RebuildBP(int param){
			headerLabel.text = GetBPNum (param);
		}
		/// <summary>
		/// Same thousands grouping as the EP display: 45000 becomes "45,000", and zero or negative
		/// values give "0".
		/// </summary>
		private string GetBPNum(int coinVal){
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
