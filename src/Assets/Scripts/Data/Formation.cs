using System;
using System.Collections.Generic;
using System.Reflection;

namespace Data
{
	/// <summary>
	/// ユーザーの編成ページ一覧
	/// </summary>
	public class UserFormation : AwsArray<UserFormation, FormationData>
	{
		public UserFormation(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		/// <summary>
		/// ページIDの編成. 無ければnull
		/// </summary>
		public FormationData GetFormation(string pageId)
		{
			foreach (FormationData form in items)
			{
				if (form.PageID == pageId)
				{
					return form;
				}
			}
			return null;
		}

		/// <summary>
		/// どれかの編成に入っているユニットのインスタンスID (空き枠 "0" は除く)
		/// </summary>
		public string[] GetInstanceIDs()
		{
			List<string> ids = new List<string>();
			foreach (FormationData form in items)
			{
				foreach (string id in form.GetInstanceIDs())
				{
					if (id != "0" && !ids.Contains(id))
					{
						ids.Add(id);
					}
				}
			}
			return ids.ToArray();
		}
	}

	/// <summary>
	/// 編成1ページ. UnitInsIDs は12マスのインスタンスID "(id,id,...)" で空きは "0"
	/// </summary>
	public class FormationData : AwsObject<FormationData>
	{
		public FormationData() : base(null, null)
		{
			Init();
		}

		public FormationData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			Init();
		}

		public string PageID { get; private set; }
		public string UnitInsIDs { get; private set; }
		public string LeaderID { get; set; }

		protected void Init()
		{
			PageID = string.Empty;
			UnitInsIDs = "()";
			LeaderID = "-1";
		}

		public void SetUnitInstanceIds(string ids)
		{
			UnitInsIDs = ids;
		}

		public string[] GetInstanceIDs()
		{
			return UnitInsIDs.Split(",()".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}
	}

	/// <summary>
	/// 編成更新のリクエスト
	/// </summary>
	public class UpdateFormationData
	{
		public int UserID;
		public string CurrentFormation;
		public FormationData[] FormationData;
		public int TeamPower;
	}
}
