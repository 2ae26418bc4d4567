/*
 * Typed view of one status row. Priority parses as an integer defaulting to 0, and IconType, Phase
 * and Effect are returned as text.
 */
namespace Table
{
	public class StatusData : CsvObjWrapper
	{
		public StatusData(CsvObject csv) : base(csv)
		{
		}
		
		public string GetIconType()
		{
			return csvObject.GetValue("IconType");
		}
		
		public string GetPhase()
		{
			return csvObject.GetValue("Phase");
		}
		
		public int GetPriority()
		{
			return csvObject.GetValueInt("Priority", 0);
		}
		
		public string GetEffect()
		{
			return csvObject.GetValue("Effect");
		}
	}
}
