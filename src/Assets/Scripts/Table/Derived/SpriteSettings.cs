/*
 * Typed view of one sprite row returning the Name, Atlas, BaseSprite and OverSprite columns as
 * text, empty when a column is missing.
 */
namespace Table
{
	public class SpriteSettings : CsvObjWrapper
	{
		public SpriteSettings(CsvObject csv) : base(csv)
		{
		}

		public string Name{
			get{ return csvObject.GetValue("Name"); }
		}
		public string Atlas{
			get{ return csvObject.GetValue("Atlas"); }
		}
		public string BaseSprite{
			get{ return csvObject.GetValue("BaseSprite"); }
		}
		public string OverSprite{
			get{ return csvObject.GetValue("OverSprite"); }
		}
	}
}
