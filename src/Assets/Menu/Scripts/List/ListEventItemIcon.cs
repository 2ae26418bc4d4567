/*
 * Adds unit icon, name, description, count and obtained-marker references to the item icon
 * sprites.
 */
using UnityEngine;
using Common;

namespace Menu
{
    public class ListEventItemIcon : ListComsumptionItemIcon
    {
        public GameObject UnitIcon;
        public UILabel ItemName;
        public UILabel ItemDesc;
        public UILabel ItemNum;
		public GameObject ItemGetIcon;
	}
}
