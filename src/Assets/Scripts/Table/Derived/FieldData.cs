/*
 * Typed view of one field row. StartPos text is converted by Util.StringConv.GetVector2. ExpStop
 * defaults to -1 when missing or unparsable, SpawnLimit defaults to 0, and the text columns
 * default to empty.
 */
using UnityEngine;

namespace Table
{
	public class FieldData :CsvObjWrapper
	{
		public FieldData(CsvObject csv) : base(csv)
		{
		}
		public Vector2 GetStartPos()
		{
			string pos = csvObject.GetValue("StartPos");
			return Util.StringConv.GetVector2(pos);
		}
		public int ExpStop
		{
			get{ return csvObject.GetValueInt("ExpStop", -1); }
		}
		public string PatternID
		{
			get{ return csvObject.GetValue("PatternID"); }
		}
		public int SpawnLimit
		{
			get{ return csvObject.GetValueInt("SpawnLimit", 0); }
		}
		public string Name
		{
			get{ return csvObject.GetValue("Name"); }
		}
		public string Desc
		{
			get{ return csvObject.GetValue("Desc"); }
		}
	}
}
