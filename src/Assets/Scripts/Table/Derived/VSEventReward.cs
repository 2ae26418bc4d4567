namespace Table
{
	// VSイベント報酬テーブル (キー: RewardID、レンジキー: RewardIndex)
	public class VSEventReward : CsvObjWrapper
	{
		public VSEventReward(CsvObject csv) : base(csv)
		{
		}
		// "(Item:id:n)(Unit:id:lv)(Crystal:n)(BP:n)(RP:n)"
		public string Reward
		{
			get{ return csvObject.GetValue("Reward"); }
		}
		// "Ranking:a-b" / "Ranking:a" / "Point:a-b" / "Point:a-inf"
		public string Condition
		{
			get{ return csvObject.GetValue("Condition"); }
		}
	}
}
