/*
 * Typed view of one tip row returning Image, ImgSize and Message as unparsed text.
 */
namespace Table
{
	public class TipsList : CsvObjWrapper
	{
		public TipsList(CsvObject csv) : base(csv)
		{
		}

		public string Image{ 
			get{ return csvObject.GetValue("Image"); }
		}

		public string ImgSize{ 
			get{ return csvObject.GetValue("ImgSize"); }
		}
		
		public string Message{ 
			get{ return csvObject.GetValue("Message"); }
		}

	}
}
