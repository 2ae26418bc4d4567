namespace Table
{
	// ユニットタグの表示名テーブル (キー: Category 例 "Race"、レンジキー: Tag)
	public class UnitTagReference : CsvObjWrapper
	{
		public UnitTagReference(CsvObject csv) : base(csv)
		{
		}
		public string Tag
		{
			get{ return csvObject.GetValue("Tag"); }
		}
		public string Value
		{
			get{ return csvObject.GetValue("Value", true); }
		}
	}
}
