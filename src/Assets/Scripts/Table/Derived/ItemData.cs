/*
 * Typed view of one item row. Name and Desc use the localized lookup, so a non-empty
 * language-suffixed column such as Name_ plus the short language code overrides the plain column.
 * Rank, Price, EnableFlag and Hidden parse as integers defaulting to 0, and the other properties
 * return the column text, empty when missing.
 */
using System;

namespace Table
{
	public class ItemData :CsvObjWrapper
	{
		public ItemData(CsvObject csv) : base(csv)
		{
		}
		public string ItemID
		{
			get{ return csvObject.GetValue("ItemID"); }
		}
		public string Name
		{
			get{ return csvObject.GetValue("Name", true); }
		}
		public string Desc
		{
			get{ return csvObject.GetValue("Desc", true); }
		}
		public int Rank
		{
			get{ return csvObject.GetValueInt("Rank", 0); }
		}
		public string Type
		{
			get{ return csvObject.GetValue("Type"); }
		}
		public int Price
		{
			get{ return csvObject.GetValueInt("Price", 0); }
		}
		public string Effect
		{
			get{ return csvObject.GetValue("Effect"); }
		}
		public string Target
		{
			get{ return csvObject.GetValue("Target"); }
		}
		public int EnableFlag
		{
			get{ return csvObject.GetValueInt("EnableFlag", 0); }
		}
		public string GraphicPath
		{
			get{ return csvObject.GetValue("GraphicPath"); }
		}
		public int Hidden
		{
			get{ return csvObject.GetValueInt("Hidden", 0); }
		}

		public string AvailableVersion
		{
			get{ return csvObject.GetValue("AvailableVersion"); }
		}
	}
}
