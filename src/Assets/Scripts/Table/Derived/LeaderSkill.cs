/*
 * Typed view of one leader skill row. The Element, Action, Row and Tag cells are lists split on
 * parentheses and commas with empty pieces dropped, so (a)(b) and a,b both give a and b. A missing
 * column gives an empty array, and Desc uses the localized lookup.
 */
using System;

namespace Table
{
	public class LeaderSkill : CsvObjWrapper
	{
		public LeaderSkill(CsvObject csv) : base(csv)
		{
		}

		public string GetEffectType()
		{
			return csvObject.GetValue("EffectType");
		}
		
		public string GetEffectParam()
		{
			return csvObject.GetValue("EffectParam");
		}
		
		public string[] GetElements()
		{
			return csvObject.GetValue("Element").Split("(),".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}
		
		public string[] GetActions()
		{
			return csvObject.GetValue("Action").Split("(),".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}
		
		public string[] GetRows()
		{
			return csvObject.GetValue("Row").Split("(),".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}
		public string[] GetTags()
		{
			return csvObject.GetValue("Tag").Split("(),".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}

		public string GetDesc()
		{
			return csvObject.GetValue("Desc", true);
		}
	}
}
