/*
 * Status popup with pages switched by left and right buttons, plus three action rows (front,
 * middle, back) that cycle through their actions on tap. Setting UnitData raises rebuildFlag, and
 * the next OnGUI looks the unit up in the table, rebuilds the action lists and skill texts, and
 * shows the current page. Table action strings are stripped of parentheses and split on commas to
 * get action ids.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Battle{
public class BattleStatusPopUpController : MonoBehaviour {
	public List<GameObject>	PopUpRoot;
	/// <summary>
	/// Index into PopUpRoot of the only page left active.
	/// </summary>
	private int popupIndex = 0;

	private bool rebuildFlag = true;		// 作り直し判別フラグ
	private Data.UnitData unitData;
	public Data.UnitData UnitData {
		set {
			unitData = value;
			rebuildFlag = true;
		}
	}

	public UILabel ActionSkillName;
	public UILabel ActionSkillDesc;
	public UILabel LeaderSkillName;
	public UILabel LeaderSkillDesc;
	public UILabel AttackStatus;
	public UILabel AttackEffect;
	public UILabel SpeedStatus;
	public UILabel SpeedEffect;
	public UILabel HealStatus;
	public UILabel HealEffect;
	public UILabel HpEffect;
	public UILabel DamageCutEffect;
	public UILabel DropEffect;
	
	/// <summary>
	/// Per row key, the actions found for that row; a row with no actions has no entry.
	/// </summary>
	private Dictionary<string, List<ActionInfo>> actionInfoDic;	//アクション情報辞書
	public class ActionInfo{		// アクション情報格納クラス
		public string name_;
		public string desc_;
	}
	/// <summary>
	/// Per row key, the index of the action that the row currently shows.
	/// </summary>
	private Dictionary<string,int> actionIndexDic;		//アクション情報のインデックス

	public List<BattleStatusActController> actList;	// アクションスキル設置枠　（左サンプル、右サンプル）

	private void Start(){
		Init();
	}

	private void OnGUI(){
		if( rebuildFlag ){
			Rebuild();
			rebuildFlag = false;
		}
	}


	private void Init(){
		// Start resets the popup to the first page and forces a rebuild with fresh dictionaries.
		popupIndex = 0;
		rebuildFlag = true;
		actionInfoDic = new Dictionary<string, List<ActionInfo>>();
		actionIndexDic = new Dictionary<string, int>();
	}

	private void Rebuild(){
		if( unitData != null){
			Table.UnitData exUnitData = Table.TableManager.GetUnitData( unitData.UnitID );
			// アクションスキル構築
			SetActionInfo(exUnitData);
			//スキル情報をポップアップに設定
			SetSkillInfo (exUnitData);
			//ステータス情報をポップアップに設定
			SetStatusInfo (exUnitData);

			PopUpSwitch();
		}
	}

	private void PopUpSwitch( ){
		// GameObject格納スキルを抜いて回す
		for( int i = 0; i < PopUpRoot.Count ; i++){
			PopUpRoot[i].SetActive(i == popupIndex );
		}

	}


	/// <summary>
	/// スキル情報・リーダースキル情報取得・反映
	/// </summary>
	private void SetSkillInfo(Table.UnitData inDetail){
		// アクションスキル

		string skillActID = ParseParentheses( inDetail.SkillAction );		// パース
		// An action string such as "(12)" yields the id "12"; a missing action or leader skill
		// blanks both of its labels.
		Table.ActionData actionData = Table.TableManager.GetActionData( skillActID );

		if(actionData != null ){
			ActionSkillName.text = inDetail.SkillName;
			ActionSkillDesc.text = actionData.GetDesc();
		}else{
			ActionSkillName.text = string.Empty;
			ActionSkillDesc.text = string.Empty;
		}

		// リーダースキル
		string leaderSkillID = ParseParentheses( inDetail.LeaderSkill );		// パース

		Table.LeaderSkill leaderSkillData = Table.TableManager.GetLeaderSkill( leaderSkillID );
		if( leaderSkillData != null ){
			LeaderSkillName.text = inDetail.LeaderSkillName;
			LeaderSkillDesc.text = leaderSkillData.GetDesc();
		}else{
			LeaderSkillName.text = string.Empty;
			LeaderSkillDesc.text = string.Empty;
		}
	}
	

	private void SetStatusInfo( Table.UnitData inDetail ){

	}

	private void SetActionInfo(Table.UnitData inDetail){
		// Both dictionaries are cleared first, so after a rebuild every row starts again at its
		// first action.
		actionInfoDic.Clear();
		actionIndexDic.Clear();

		_SetActionInfo( "front" , inDetail.FrontAction );
		_SetActionInfo( "middle" , inDetail.MiddleAction );
		_SetActionInfo( "back" , inDetail.BackAction );
	}

	/// <summary>
	/// アクション情報を各データから作成
	/// </summary>
	/// <param name="indexKey">Index key.</param>
	/// <param name="actValue">Action value.</param>
	private void _SetActionInfo( string indexKey, string actValue){
		string actions = actValue;					// インスタンス
		actions = ParseParentheses(actions);		// アクション値をパース
		string[] actionsID = ParseComma(actions);	// アクション値コンマ区切りの配列をパース

		List<ActionInfo> newlist = new List<ActionInfo>();

		// テーブルからアクションバリューパラメーターを取得し、辞書に「フォーマット名＝＞格納構造体」で保存
		foreach(string actValueID in actionsID){
			// Empty ids and "0" are skipped, so "(12,0,34)" yields entries for 12 and 34 only.
			if( actValueID != string.Empty && actValueID != "0" ){
				Table.ActionData action = Table.TableManager.GetActionData( actValueID );
				ActionInfo info = new ActionInfo();
				info.name_ = action.GetName();
				info.desc_ = action.GetDesc();
				newlist.Add(info);
			}
		}

		if(newlist.Count >= 1 ){
			actionInfoDic.Add( indexKey ,newlist );
			actionIndexDic.Add( indexKey , 0 );

			// Every row on screen is refreshed each time a row gets actions: rows with data show
			// their current action and the others are blanked. Rows are added in the order front,
			// middle, back, so the refresh after the last filled row covers them all; if no row
			// has any action, the rows keep their previous text.
			for( int i = 0 ;i < actList.Count;i++){
				BattleStatusActController act = actList[i].gameObject.GetComponent<BattleStatusActController>();
				if(actionInfoDic.ContainsKey( act.lineAct_ ) ){
					int index = actionIndexDic[act.lineAct_];
					List<ActionInfo> temp;
					temp = actionInfoDic[act.lineAct_];

					act.Init();
					act.nameTex = temp[index].name_;
					act.descTex = temp[index].desc_;
				}else{
					act.Init();
				}

			}
		}
	}


	public void OnPressAct( GameObject actObj ){
		BattleStatusActController act = actObj.GetComponent<BattleStatusActController>();
		if( act != null && actionInfoDic.ContainsKey( act.lineAct_ ) ){
			int index = actionIndexDic[act.lineAct_];
			index++;

			List<ActionInfo> temp ;
	        temp = actionInfoDic[act.lineAct_];

			// Wraps to the start: with three actions, a tap while the third is shown brings back
			// the first.
			index %= temp.Count;

			act.nameTex = temp[index].name_;
			act.descTex = temp[index].desc_;
			actionIndexDic[act.lineAct_] = index;
		}
	}



	public void OnPressRight(){			// ポップアップ右画面
		popupIndex++;
		// Moving right past the last page returns to page 0, and OnPressLeft wraps from page 0 to
		// the last page.
		popupIndex %= PopUpRoot.Count;
		
		PopUpSwitch();

	}
	public void OnPressLeft(){

		popupIndex--;

		if( popupIndex < 0){
			popupIndex = PopUpRoot.Count - 1;
		}
		PopUpSwitch();
	}


	/// <summary>
	///  カッコ置換
	/// </summary>
	/// <param name="inStr">カッコ済み文字列</param>
	private string ParseParentheses( string inStr){
		string result = inStr;
		// Removes every bracket anywhere in the string, not only an outer pair.
		result = result.Replace("(",string.Empty).Replace(")",string.Empty);
		return result;
	}

	private string[] ParseComma( string inStr){
		string _inStr = inStr;
		// Empty pieces are dropped, so "12,,34" gives two ids.
		string[] result = _inStr.Split(",".ToCharArray (), System.StringSplitOptions.RemoveEmptyEntries );
		return result;
	}


}
}
