/*
 * Declares the unit detail sub-menu controller and UnitDetailParam, which carries the unit to
 * show, its 3D model root, and the unit list selection state to restore when returning to the
 * list.
 */
using UnityEngine;
using Table;

namespace Menu
{
	public class UnitDetailController : SubMenuController
	{
		void Awake()
		{
		}

		void Start()
		{
		}

		void Update()
		{
		}

		public void RebuildUI()
		{
		}

		protected void SetActionInfo(string actionId, UILabel nameLabel, UILabel descLabel)
		{
		}


		protected void SetupUnit()
		{
		}

		public void ToggleFavorite()
		{
		}

		public void OnTapAction()
		{

		}
	}

	/// <summary>
	/// Unit detail parameter.
	/// </summary>
	public class UnitDetailParam : SubMenuParam
	{
		/// <summary>
		/// モンスターデータ
		/// </summary>
		public Data.UnitData unitData;
		/// <summary>
		/// モンスターの3Dデータ
		/// </summary>
		public GameObject charaRoot;
		/// <summary>
		/// モンスター選択を戻るときに、現在の選択状態
		/// </summary>
		public UnitListParam saveUnitList;
	}
}
