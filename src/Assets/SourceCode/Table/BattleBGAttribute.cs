/*
 * Wraps one battle background row: mask value, time, weather, flag condition, walk speed and scene
 * name. The mask is converted to int and the walk speed to float.
 */
using UnityEngine;

namespace Table
{
	// バトルBGAテーブル
	public class BattleBGAttribute : CsvObjWrapper
	{
		public BattleBGAttribute(CsvObject csv) : base(csv) { }
		public int MaskValue { get { return csvObject.GetValueInt("MaskValue"); } }
		public string Time { get { return csvObject.GetValue("Time"); } }
		public string Weather { get { return csvObject.GetValue("Weather"); } }
		public string Flag { get { return csvObject.GetValue("Flag"); } }
		public string FlagValue { get { return csvObject.GetValue("FlagValue"); } }
		public float WalkSpeed { get { return csvObject.GetValueFloat("WalkSpeed"); } }
		public string SceneName { get { return csvObject.GetValue("SceneName"); } }
	}
}
