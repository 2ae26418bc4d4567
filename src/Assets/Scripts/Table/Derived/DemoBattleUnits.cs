/*
 * Typed view of one row, exposing its UnitID column as text.
 */
namespace Table
{
	public class DemoBattleUnits :CsvObjWrapper
	{
		public DemoBattleUnits(CsvObject csv) : base(csv)
		{
		}
		public string UnitID
		{
			get{ return csvObject.GetValue("UnitID"); }
		}
	}
}
