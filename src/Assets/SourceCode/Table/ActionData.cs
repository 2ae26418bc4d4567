/*
 * Gives an action's name and description text, read from one CSV row.
 */
using UnityEngine;

namespace Table
{
	// アクションテーブル
	public class ActionData : CsvObjWrapper
	{
		public ActionData(CsvObject csv) : base(csv) { }
		public string GetName() { return csvObject.GetValue("Name", true); }
		public string GetDesc() { return csvObject.GetValue("Desc", true); }
	}
}
