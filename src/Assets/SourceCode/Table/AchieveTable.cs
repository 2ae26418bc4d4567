/*
 * Exposes one achievement row of a CSV through typed properties and orders rows by their Index
 * column.
 */
using System.Collections;

namespace Table
{
	// 実績テーブル
	public class AchieveTable : CsvObjWrapper
	{
		public AchieveTable(CsvObject csv) : base(csv) { }
		public string Type { get { return csvObject.GetValue("Type"); } }
		public int Value { get { return csvObject.GetValueInt("Value"); } }
		public string Presents { get { return csvObject.GetValue("Presents"); } }
		public string Desc { get { return csvObject.GetValue("Desc", true); } }
		public string Title { get { return csvObject.GetValue("Title", true); } }
		public int Index { get { return csvObject.GetValueInt("Index"); } }
		public string Medal { get { return csvObject.GetValue("Medal"); } }
		public int IsActive { get { return csvObject.GetValueInt("IsActive"); } }

		public string GetFlagName()
		{
			// Builds a flag key from Type and Value: Type "Clear" with Value 3 gives
			// "GET-Clear-3".
			return "GET-" + Type + "-" + Value;
		}
	}
	public class AchieveTableComparer : IComparer
	{
		public int Compare(object a, object b)
		{
			AchieveTable A = (AchieveTable)a;
			AchieveTable B = (AchieveTable)b;
			// Subtraction gives ascending Index order, and equal indices compare as 0.
			return A.Index - B.Index;
		}
	}
}
