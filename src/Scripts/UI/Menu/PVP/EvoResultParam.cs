/*
 * A SubMenuParam carrying an array of unit data and a character root object.
 */
using UnityEngine;

namespace Menu
{
	public class EvoResultParam : SubMenuParam
	{
		public Data.UnitData[] unitData;
		public GameObject charaRoot;
	}
}
