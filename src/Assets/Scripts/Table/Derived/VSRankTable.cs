namespace Table
{
	// VSランクテーブル (キー: RankName)
	public class VSRankTable : CsvObjWrapper
	{
		public VSRankTable(CsvObject csv) : base(csv)
		{
		}
		public string RankName
		{
			get{ return csvObject.GetValue("RankName"); }
		}
		public string NextRankName
		{
			get{ return csvObject.GetValue("NextRankName"); }
		}
		// このランクになるためのランクポイント
		public int RankExp
		{
			get{ return csvObject.GetValueInt("RankExp", 0); }
		}
	}
}
