/*
 * Typed view of one login bonus row, where LoginCount parses as an integer defaulting to 0. Name
 * and Name_ja both read the Name_ja column, and the other properties return raw text.
 */
namespace Table
{
	public class LoginBonusTable :CsvObjWrapper
	{
		public LoginBonusTable(CsvObject csv) : base(csv)
		{
		}
		public string TypeID
		{
			get{ return csvObject.GetValue("TypeID"); }
		}
		public int LoginCount
		{
			get{ return csvObject.GetValueInt("LoginCount", 0); }
		}
		public string Presents
		{
			get{ return csvObject.GetValue("Presents"); }
		}
		public string Icon
		{
			get{ return csvObject.GetValue("Icon"); }
		}
		public string Name_ja
		{
			get{ return csvObject.GetValue("Name_ja"); }
		}
		public string Name{
			get{ return csvObject.GetValue("Name_ja"); }
		}
	}
}
