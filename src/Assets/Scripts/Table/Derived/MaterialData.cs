/*
 * Typed view of one material row. Name uses the localized lookup, and SellPrice, Rank and Rarity
 * parse as integers defaulting to 0. Rarity reads the same Rank column as Rank.
 */
namespace Table
{
	public class MaterialData : CsvObjWrapper
	{
		public MaterialData(CsvObject csv) : base(csv){}
		
		public string MaterialID{
			get{
				return csvObject.GetValue("MaterialID");
			}
		}
		
		public string Name{
			get{
				return csvObject.GetValue("Name", true);
			}
		}
		public int SellPrice{
			get{
				return csvObject.GetValueInt("SellPrice");
			}
		}
		public int Rank{
			get{
				return csvObject.GetValueInt("Rank");
			}
		}
		public int Rarity{
			get{
				return csvObject.GetValueInt("Rank");
			}
		}

		public string GraphicPath{
			get{
				return csvObject.GetValue("GraphicPath");
			}
		}
	}
}
