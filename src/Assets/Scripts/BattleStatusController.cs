/*
 * Shows one unit's battle status: its icon, the HP bar and first SP bar with their labels, and its
 * status icons, and passes the same unit data to the popup. Setting UnitCon builds a fresh
 * UnitData from the unit table, which raises rebuildFlag. The next OnGUI call then rebuilds once
 * and clears the flag.
 */
using UnityEngine;

using Common;
using Chara;
using Data;
using Battle;

namespace Battle{
public class BattleStatusController : MonoBehaviour {
	private const string StatusIconPath = "effects-icon/";

	public GameObject StatusIcon;
	public GameObject StatusIconRoot;
	public ListUnitIconController UnitIcon;
	public GameObject HpRoot;
	public GameObject SpRoot;
	public UILabel UnitNameLabel;
	public UILabel UnitHpMaxLabel;
	public UILabel UnitHpCurrentLabel;
	public UILabel UnitSpMaxLabel;
	public UILabel UnitSpCurrentLabel;

	public BattleStatusPopUpController popUp;

	private UnitController unitCon;
	public UnitController UnitCon {
		set {
			unitCon = value;
			SetUnitData ();
		}
		get {
			return unitCon;
		}
	}

	private bool rebuildFlag = false;
	
	private Data.UnitData unitData = null;
	public Data.UnitData UnitData {
		set{
			unitData = value;
			rebuildFlag = true;
		}
		get{
			return unitData;
		}
	}

	/// <summary>
	/// Forces a first rebuild, and that rebuild reads UnitCon, so a unit must be assigned before
	/// the first OnGUI after Start.
	/// </summary>
	private void Start(){
		rebuildFlag = true;
	}

	private void OnGUI(){
		// OnGUI can run several times per frame, so the flag limits the work to one rebuild per
		// change.
		if( rebuildFlag ){
			Rebuild ();
			rebuildFlag = false;
		}
	}

	private void SetUnitData(){
		Table.UnitData experimentUnitData = Table.TableManager.GetUnitData( unitCon.Data.UnitID);
		Data.UnitData data = new UnitData ( experimentUnitData );
		UnitData = data;
	}

	private void Rebuild(){
		//ユニットアイコンを作成
		UnitIcon.UnitData = UnitData;
		//HP設定
		Vector3 hpTrans = HpRoot.transform.localScale;
		// A unit at 750 of 1000 HP gives a bar scale of 0.75; values above the maximum are capped
		// at 1.
		hpTrans.x = (float)UnitCon.CurrentHP/(float)UnitCon.MaxHP;
		if( hpTrans.x >= 1.0f ){
			hpTrans.x = 1.0f;
		}
		HpRoot.transform.localScale = hpTrans;

		UnitHpMaxLabel.text = UnitCon.MaxHP.ToString();
		UnitHpCurrentLabel.text = UnitCon.CurrentHP.ToString();

		//SP設定
		Vector3 spTrans = SpRoot.transform.localScale;
		// Only the first entry of each SP array is shown.
		spTrans.x = (float)UnitCon.LocalData.CurrentSp2[0]/(float)UnitCon.Data.SkillPoint2[0];
		if( spTrans.x >= 1.0f ){
			spTrans.x = 1.0f;
		}
		SpRoot.transform.localScale = spTrans;

		UnitSpMaxLabel.text = UnitCon.Data.SkillPoint2[0].ToString();
		UnitSpCurrentLabel.text = UnitCon.LocalData.CurrentSp2[0].ToString();

		//ステータスPOPアップに付与
		popUp.UnitData = UnitData;

		SetStatusIcon (UnitCon);
	}


	private void SetStatusIcon(UnitController inUnitCon ){
		/// とりあえずお掃除
		foreach( Transform g in StatusIconRoot.transform ){
			Destroy( g.gameObject );
		}
		// Destroy takes effect at the end of the frame, so detaching empties the root now and the
		// new icons are not mixed with dying ones.
		StatusIconRoot.transform.DetachChildren();

		string[] icons = inUnitCon.GetStatusIcons();
		int count = 0;
		foreach (string icon in icons) {
			GameObject addChild = NGUITools.AddChild( StatusIconRoot, StatusIcon );
			// Icons are laid out left to right, 35 units apart, so the third sits at x = 70.
			addChild.transform.localPosition = new Vector3( count*35, 0.0f, 0.0f );

			UISprite sprite = addChild.GetComponent<UISprite>();
			// Resource下のパスは指定しなくていいらしい
			sprite.spriteName = StatusIconPath + icon;
			count ++;
		}
	}

	private float GetCalcGuage( int currentPoint, int maxPoint ){
		float result = (float)currentPoint/(float)maxPoint;
		return result;
	}

	public void SetActiveFalse(){
		gameObject.SetActive(false);
	}

}

}
