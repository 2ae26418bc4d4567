/*
 * Shows a unit's name, level, level cap, the experience still needed, a progress bar, and element
 * and rarity sprites. Setting UnitData triggers Reload, which returns early on a null unit or an
 * unknown UnitID.
 */
using Common;
using UnityEngine;
using Chara;
using Data;
using Network;
using Table;

namespace Menu
{
	public class UnitDetailInfoComponent : MonoBehaviour
	{
		public UILabel labelUnitName;
		public UILabel labelUnitLevel;
		public UILabel labelUnitLevelMax;
		public UILabel labelUnitNextExp;
		
		public UISprite spriteElementType;
		public UISprite spriteUnitRarity;
		
		public UIWidget unitExpBar = null;
		
		public UILabel labelUnitLevelMaxExt;

		protected Data.UnitData unitData = null;
		
		/// <summary>
		/// ユニットデータプロパティ
		/// </summary>
		public Data.UnitData UnitData
		{
			get { return this.unitData; }
			set {
				this.unitData = value;
				Reload();
			}
		}
		
		/// <summary>
		/// 再ロード
		/// </summary>
		protected void Reload()
		{
			// ユニットデータのみ
			if(this.unitData == null) {
				return;
			}
			
			Table.UnitData table = TableManager.GetUnitData(this.unitData.UnitID);
			if(table == null) {
				return;
			}
			
			// These are the experience totals CalcExpFromLv gives for this level and the next;
			// both bound the progress shown below.
			int currentExp = Chara.Util.CalcExpFromLv(table, this.unitData.UnitLv);
			int nextExp = Chara.Util.CalcExpFromLv(table, this.unitData.UnitLv + 1);
			
			if(this.labelUnitName != null) {
				this.labelUnitName.text = table.UnitName;
			}
			
			if(this.labelUnitLevel != null) {
				this.labelUnitLevel.text = this.unitData.UnitLv.ToString();
			}
			
			if(this.labelUnitLevelMax != null) {
				this.labelUnitLevelMax.text = (table.LevelMax + this.unitData.LvExt).ToString();
			}

			if(this.labelUnitNextExp != null) {
				// The cap is LevelMax plus LvExt, e.g. 50 + 10 = 60; at or past it the label reads
				// MaxLv! and the bar is full.
				if(this.unitData.UnitLv >= table.LevelMax + this.unitData.LvExt) {
					this.labelUnitNextExp.text = "MaxLv!";
				} else {
					this.labelUnitNextExp.text = (nextExp - this.unitData.UnitExp).ToString();
				}
			}

			// 経験値バー
			if(this.unitExpBar != null) {
				float barValue = 1.0f;
				if(this.unitData.UnitLv >= table.LevelMax + this.unitData.LvExt) {
					barValue = 1.0f;
				} else {
					int total = nextExp - currentExp;
					// This is the fraction of the current level done, e.g. currentExp 1000,
					// nextExp 1500 and UnitExp 1200 give 200/500 = 0.4, applied as the bar's x
					// scale.
					barValue = (float)(unitData.UnitExp - currentExp) / (float)total;
				}
	
				this.unitExpBar.transform.localScale = new Vector3(barValue, 1f, 1f);
			}
			
			// スプライト設定
			if(this.spriteElementType != null) {
				// Sprite names are built from the table values, so the atlas needs an entry for
				// each element and each rarity.
				this.spriteElementType.spriteName = "Icon_" + table.Element + "01";
			}
			
			if(this.spriteUnitRarity != null) {
				this.spriteUnitRarity.spriteName = "rea" + table.GetRarity().ToString();
			}
			
			if(this.labelUnitLevelMaxExt != null) {
				this.labelUnitLevelMaxExt.text = "+" + this.unitData.LvExt.ToString();
			}
		}
	};
}
