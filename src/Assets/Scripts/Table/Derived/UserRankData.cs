namespace Table
{
	// ユーザーランクテーブル (キー: Level)
	public class UserRankData : CsvObjWrapper
	{
		public UserRankData(CsvObject csv) : base(csv)
		{
		}

		// このランクになるための累計経験値
		public int GetTotalExp()
		{
			return csvObject.GetValueInt("TotalExp", 0);
		}

		// このランクから次のランクまでに必要な経験値
		public int GetNextExp()
		{
			return csvObject.GetValueInt("NextExp", 0);
		}

		public int GetLevel()
		{
			return csvObject.GetValueInt("Level", 0);
		}

		// このランクのスタミナ上限
		public int GetStamina()
		{
			return csvObject.GetValueInt("Stamina", 0);
		}

		// このランクのユニットコスト上限
		public int GetUnitCost()
		{
			return csvObject.GetValueInt("UnitCost", 0);
		}
	}
}
