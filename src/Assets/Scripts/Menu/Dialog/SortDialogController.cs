/*
 * Lets the player pick a unit sort order: each press handler passes its SortType to SetSortType,
 * which stores it in Type, calls the one-shot action and hides the dialog. GetSortTypeName maps a
 * type to its localized label.
 */
using System;
using Common;
using UnityEngine;

namespace Menu
{
	public class SortDialogController : DialogController
	{
		public Action<SortDialogController> onPressAction;
		
		public SortType Type
		{
			get;
			protected set;
		}
		
		public SortDialogController()
            : base()
		{
		}
		
		/// <summary>
		/// Built once, when the class is first used, so the labels use the language active at that
		/// moment. It is indexed by (int)SortType, so the enum's integer values must run from 0 in
		/// this same order.
		/// </summary>
		protected static string[] SortTypeNames = {
			LocalizeManager.GetLocalizeString("UILabel_common_sort_id"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_rare"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_favorite"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_hp"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_attack"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_speed"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_heal"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_level"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_older"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_element"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_type"),
			LocalizeManager.GetLocalizeString("UILabel_common_sort_cost")
		};

		public void PressSortID()
		{
			this.SetSortType(SortType.ID);
		}
		
		public void PressSortRarity()
		{
			this.SetSortType(SortType.Rarity);
		}
		
		public void PressSortFavorite()
		{
			this.SetSortType(SortType.Favorite);
		}
		
		public void PressSortHP()
		{
			this.SetSortType(SortType.HP);
		}

		public void PressSortAttack()
		{
			this.SetSortType(SortType.Attack);
		}
		
		public void PressSortSpeed()
		{
			this.SetSortType(SortType.Speed);
		}
		
		public void PressSortHeal()
		{
			this.SetSortType(SortType.Heal);
		}
		
		public void PressSortLevel()
		{
			this.SetSortType(SortType.Level);
		}
		
		public void PressSortReceive()
		{
			this.SetSortType(SortType.Receive);
		}
		
		public void PressSortElement()
		{
			this.SetSortType(SortType.Element);
		}
		
		public void PressSortType()
		{
			this.SetSortType(SortType.Type);
		}
		
		public void PressSortCost()
		{
			this.SetSortType(SortType.Cost);
		}

		/// <summary>
		/// 文字ソートのタイプを変更する
		/// </summary>
		/// <param name="type"></param>
		public void SetSortType(SortType type)
		{
			this.Type = type;
			// Type is set before the callback so the handler can read it; the callback is cleared
			// afterwards, so a second press without a new registration only changes Type.
			if(this.onPressAction != null) {
				this.onPressAction(this);
			}
			this.OnCloseDialog();
			this.onPressAction = null;
		}

		public static string GetSortTypeName(SortType type)
		{
			return SortTypeNames[(int)type];
		}

		/// <summary>
		/// ダイアログを閉じる時の処理
		/// </summary>
		public virtual void OnCloseDialog()
		{
			// Only deactivates the dialog; it does not call Close, so no close animation or
			// OnClose callback runs here.
			gameObject.SetActive(false);
		}
	};
}
