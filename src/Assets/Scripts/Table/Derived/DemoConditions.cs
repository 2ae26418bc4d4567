/*
 * Typed view of one row exposing the DemoName, Phase, Option and Conditions columns as raw text,
 * empty when missing.
 */
namespace Table
{
	public class DemoConditions :CsvObjWrapper
	{
		public DemoConditions(CsvObject csv) : base(csv)
		{
		}
		public string DemoName
		{
			get{ return csvObject.GetValue("DemoName"); }
		}

		public string Phase
		{
			get{ return csvObject.GetValue("Phase"); }
		}

		public string Option
		{
			get{ return csvObject.GetValue("Option"); }
		}

		public string Conditions
		{
			get{ return csvObject.GetValue("Conditions"); }
		}
	}
}
