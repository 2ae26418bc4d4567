/*
 * Typed view of one link row. LinkID and FlagValue parse as integers defaulting to 0, and Rotation
 * parses as an invariant-culture float defaulting to 0. Position and MoveToPosition convert their
 * text through Util.StringConv.GetVector2, and the remaining properties return the column text,
 * empty when missing.
 */
using UnityEngine;

namespace Table
{
	public class FieldLink :CsvObjWrapper
	{
		public FieldLink(CsvObject csv) : base(csv)
		{
		}
		public string MapAreaID
		{
			get{ return csvObject.GetValue("MapAreaID"); }
		}
		public int LinkID
		{
			get{ return csvObject.GetValueInt("LinkID", 0); }
		}
		public string Flag
		{
			get{ return csvObject.GetValue("Flag"); }
		}
		public int FlagValue
		{
			get{ return csvObject.GetValueInt("FlagValue", 0); }
		}
		public string MoveTo
		{
			get{ return csvObject.GetValue("MoveTo"); }
		}
		public Vector2 MoveToPosition
		{
			get{ return Util.StringConv.GetVector2(csvObject.GetValue("MoveToPosition")); }
		}

		public Vector2 Position
		{
			get{ return Util.StringConv.GetVector2(csvObject.GetValue("Position")); }
		}
		public float Rotation
		{
			get{ return csvObject.GetValueFloat("Rotation", 0); }
		}
		public string LinkType
		{
			get{ return csvObject.GetValue("LinkType"); }
		}
		public string Visibility
		{
			get{ return csvObject.GetValue("Visibility");}
		}
	}
}
