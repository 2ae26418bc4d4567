/*
 * Submenu parameter holding a single target unit's data.
 */
using UnityEngine;

namespace Menu
{
	public class EvolutionParam : SubMenuParam
	{
		public Data.UnitData TargetUnit;
	}
}
