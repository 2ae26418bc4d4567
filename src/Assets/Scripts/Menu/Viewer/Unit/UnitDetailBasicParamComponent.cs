/*
 * Shows a unit's four base stats: setting UnitData runs Reload, which looks up the unit's table
 * row. Reload computes HP, attack, heal and speed from the level and the per-stat extension
 * values, then writes them and the extensions to whichever labels are assigned.
 */
using Common;
using UnityEngine;
using Chara;
using Data;
using Network;
using Table;

namespace Menu
{
	public class UnitDetailBasicParamComponent : MonoBehaviour
	{
		public UILabel labelUnitHP;
		public UILabel labelUnitAtk;
		public UILabel labelUnitHeal;
		public UILabel labelUnitSpd;

		public UILabel labelUnitHPExt;
		public UILabel labelUnitAtkExt;
		public UILabel labelUnitHealExt;
		public UILabel labelUnitSpdExt;
		
		protected Data.UnitData unitData = null;
		
		/// <summary>
		/// ユニットデータプロパティ
		/// </summary>
		public Data.UnitData UnitData
		{
			get { return this.unitData; }
			// Every assignment reloads, even with the same object; null leaves the labels as they
			// were.
			set {
				this.unitData = value;
				Reload();
			}
		}
		
		/// <summary>
		/// 再ロード
		/// </summary>
		protected virtual void Reload()
		{
			// ユニットデータのみ
			if(this.unitData == null) {
				return;
			}
			
			Table.UnitData table = TableManager.GetUnitData(this.unitData.UnitID);
			// An unknown UnitID also leaves the labels untouched.
			if(table == null) {
				return;
			}
			
			// パラメータを算出する
			int hp = Chara.Util.CalcUnitHp(table, this.unitData.UnitLv, this.unitData.HPExt);
			int attack = Chara.Util.CalcUnitAttack(table, this.unitData.UnitLv, this.unitData.AtkExt);
			int heal = Chara.Util.CalcUnitHeal(table, this.unitData.UnitLv, this.unitData.HealExt);
			int speed = Chara.Util.CalcUnitSpeed(table, this.unitData.UnitLv, this.unitData.SpdExt);
			
			// パラメータをセットする
			if(this.labelUnitHP != null) {
				this.labelUnitHP.text = hp.ToString();
			}
			
			if(this.labelUnitAtk != null) {
				this.labelUnitAtk.text = attack.ToString();
			}
			
			if(this.labelUnitHeal != null) {
				this.labelUnitHeal.text = heal.ToString();
			}
			
			if(this.labelUnitSpd != null) {
				this.labelUnitSpd.text = speed.ToString();
			}
			
			if(this.labelUnitHPExt != null) {
				// Extensions show with a plus sign, e.g. HPExt 5 becomes +5.
				this.labelUnitHPExt.text = "+" + this.unitData.HPExt.ToString();
			}
			
			if(this.labelUnitAtkExt != null) {
				this.labelUnitAtkExt.text = "+" + this.unitData.AtkExt.ToString();
			}
			
			if(this.labelUnitHealExt != null) {
				this.labelUnitHealExt.text = "+" + this.unitData.HealExt.ToString();
			}
			
			if(this.labelUnitSpdExt != null) {
				this.labelUnitSpdExt.text = "+" + this.unitData.SpdExt.ToString();
			}
			
		}
	};
}
