using System.Reflection;

namespace Data
{
	/// <summary>
	/// 所持アイテム (UserItem の要素)
	/// </summary>
	public class UserItemData : AwsObject<UserItemData>
	{
		public UserItemData() : base(null, null)
		{
			ItemID = string.Empty;
		}

		public string ItemID { get; private set; }
		public int Num { get; private set; }
	}

	/// <summary>
	/// 所持素材 (UserMaterial の要素、進化に要る素材)
	/// </summary>
	public class UserMaterialData : AwsObject<UserMaterialData>
	{
		public UserMaterialData() : base(null, null)
		{
			ItemID = string.Empty;
		}

		public string ItemID { get; private set; }
		public int Num { get; private set; }
	}

	/// <summary>
	/// 受け取ったプレゼント
	/// </summary>
	public class PresentItem : AwsArray<PresentItem, PresentItemData>
	{
		public PresentItem(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		/// <summary>
		/// 受け取ったものを1行ずつ
		/// </summary>
		public override string ToString()
		{
			string str = string.Empty;
			foreach (PresentItemData item in items)
			{
				str += item.ToString() + "\n";
			}
			return str;
		}
	}

	public class PresentItemData : AwsObject<PresentItemData>
	{
		public PresentItemData() : base(null, null)
		{
			Type = string.Empty;
			Value = string.Empty;
		}

		public PresentItemData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			Type = string.Empty;
			Value = string.Empty;
		}

		/// <summary>
		/// 種類 (Crystal, Gold, Item, Unit, Material ...)
		/// </summary>
		public string Type { get; private set; }
		/// <summary>
		/// 数、またはIDと数 "id:n"
		/// </summary>
		public string Value { get; private set; }

		/// <summary>
		/// プレゼント文字列 "(Type:Value)" と同じ表示
		/// </summary>
		public override string ToString()
		{
			return Util.Presents.ToString("(" + Type + ":" + Value + ")");
		}
	}
}
