/*
 * Wraps one area row of a CSV. Each property reads its column again on every access and converts
 * numeric and vector columns as it goes.
 */
using UnityEngine;

namespace Table
{
	// エリアテーブル
	public class AreaData : CsvObjWrapper
	{
		public AreaData(CsvObject csv) : base(csv) { }
		public string MapAreaID { get { return csvObject.GetValue("MapAreaID"); } }
		public float ExpRate { get { return csvObject.GetValueFloat("ExpRate"); } }
		public string MovePos { get { return csvObject.GetValue("MovePos"); } }
		public string Name { get { return csvObject.GetValue("Name", true); } }
		/// <summary>
		/// Name passes true to GetValue, while Name_ja reads the raw column without it.
		/// </summary>
		public string Name_ja { get { return csvObject.GetValue("Name_ja"); } }
		public float Stamina { get { return csvObject.GetValueFloat("Stamina"); } }
		public string TownGachaTable { get { return csvObject.GetValue("TownGachaTable"); } }
		/// <summary>
		/// Parses the TownPos string into a Vector2 through Util.StringConv.GetVector2 on every
		/// access.
		/// </summary>
		public Vector2 TownPos { get { return Util.StringConv.GetVector2(csvObject.GetValue("TownPos")); } }
		public string FieldBGM { get { return csvObject.GetValue("FieldBGM"); } }
		public string StageNum { get { return csvObject.GetValue("StageNum"); } }
		public string GuideScript { get { return csvObject.GetValue("GuideScript"); } }
		public string TownScript { get { return csvObject.GetValue("TownScript"); } }
		public int ScriptPattern { get { return csvObject.GetValueInt("ScriptPattern"); } }
		public string AppearFlagID { get { return csvObject.GetValue("AppearFlagID"); } }
		public int AppearFlagValue { get { return csvObject.GetValueInt("AppearFlagValue"); } }
		/// <summary>
		/// GetStaminaRate and GetExpRate read the same columns as the Stamina and ExpRate
		/// properties, so both forms return equal values.
		/// </summary>
		public float GetStaminaRate() { return csvObject.GetValueFloat("Stamina"); }
		public float GetExpRate() { return csvObject.GetValueFloat("ExpRate"); }
		public string GetNextAreaID() { return csvObject.GetValue("NextAreaID"); }
	}
}
