/*
 * Carries the options a unit-list sub-menu is opened with; protected units are selectable by
 * default, and the multi-select list starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Menu
{
	public class UnitListParam : SubMenuParam {
		public UnitListFunctionType Func;
		public MenuController.UIPanelType Target;
		public float scrollValue;
		public Data.UnitData primaryUnit;
		public int SelectNum;
		public Data.UnitData SacrificeUnit;
		public Data.UnitData RequiredUnit;
		public Data.UnitData[] RequiredUnits;
		public bool SacrificeFlag;
		public bool CanSelectProtectedUnit = true;
		public List<Data.UnitData> multiSelectedUnits = new List<Data.UnitData>();
	}
}
