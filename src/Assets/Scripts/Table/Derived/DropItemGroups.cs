/*
 * Typed view of one drop row. DropRate and ItemNum parse as integers defaulting to 0, and DropType
 * and ItemID are returned as text.
 */
namespace Table
{
	public class DropItemGroups : CsvObjWrapper
	{
		public DropItemGroups(CsvObject csv) : base(csv)
		{
		}

		public int GetDropRate()
		{
			return csvObject.GetValueInt("DropRate", 0);
		}
		
		public string GetDropType()
		{
			return csvObject.GetValue("DropType");
		}
		
		public string GetItemID()
		{
			return csvObject.GetValue("ItemID");
		}
		
		public int GetItemNum()
		{
			return csvObject.GetValueInt("ItemNum", 0);
		}
	}
}
