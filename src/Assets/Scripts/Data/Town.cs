using System.Collections.Generic;
using System.Reflection;

namespace Data
{
	/// <summary>
	/// 町の倉庫に預けられたユニット (ユニット枠から溢れた分)
	/// </summary>
	public class TownStorage : AwsArray<TownStorage, TownStorageData>
	{
		public TownStorage() : base(null, null)
		{
		}

		public TownStorage(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	public class TownStorageData : AwsObject<TownStorageData>
	{
		public TownStorageData() : base(null, null)
		{
		}

		public TownStorageData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public UnitData Unit { get; private set; }
	}

	/// <summary>
	/// 倉庫のユニットを売った結果
	/// </summary>
	public class TownSellData : AwsObject<TownSellData>
	{
		public TownSellData() : base(null, null)
		{
		}

		public TownSellData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public UserData UserData { get; private set; }
		public TownStorage TownUnitStorage { get; private set; }
		public int SoldPrice { get; private set; }
	}

	/// <summary>
	/// モンスター図鑑
	/// </summary>
	public class UserUnitBook : AwsArray<UserUnitBook, UserUnitBookData>
	{
		public UserUnitBook(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		/// <summary>
		/// UnitID から図鑑の項目を引く
		/// </summary>
		public Dictionary<string, UserUnitBookData> GetDictionary()
		{
			Dictionary<string, UserUnitBookData> dict = new Dictionary<string, UserUnitBookData>();
			foreach (UserUnitBookData data in items)
			{
				dict[data.UnitID] = data;
			}
			return dict;
		}
	}

	public class UserUnitBookData : AwsObject<UserUnitBookData>
	{
		public UserUnitBookData() : base(null, null)
		{
			UnitID = string.Empty;
		}

		public UserUnitBookData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			UnitID = string.Empty;
		}

		public string UnitID { get; private set; }
		/// <summary>
		/// 入手したことがある (1以上)
		/// </summary>
		public int Owned { get; private set; }
	}
}
