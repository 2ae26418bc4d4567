namespace Table
{
	// VSイベントテーブル (キー: EventID)
	public class VSEventTable : CsvObjWrapper
	{
		public VSEventTable(CsvObject csv) : base(csv)
		{
		}
		// 参加条件 "Cost:a-b" / "Element:Fire,Water" / "Units:a-b" / "Tag:Human" / "TeamPower:a-b"
		public string Regulation
		{
			get{ return csvObject.GetValue("Regulation"); }
		}
		public string Desc
		{
			get{ return csvObject.GetValue("Desc", true); }
		}
	}
}
