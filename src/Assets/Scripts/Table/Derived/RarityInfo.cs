/*
 * Typed view of one rarity row exposing Money, Exp and Synthe as integers, each 0 when missing or
 * unparsable.
 */
namespace Table
{
	public class RarityInfo :CsvObjWrapper
	{
		public RarityInfo(CsvObject csv) : base(csv)
		{
		}
		public int Money{
			get{
				return csvObject.GetValueInt("Money", 0);
			}
		}
		public int Exp{
			get{
				return csvObject.GetValueInt("Exp", 0);
			}
		}
		public int Synthe{
			get{
				return csvObject.GetValueInt("Synthe", 0);
			}
		}
	}
}
