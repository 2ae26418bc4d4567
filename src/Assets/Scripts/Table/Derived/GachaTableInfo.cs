/*
 * Typed view exposing a row's Price column as an integer, 0 when missing.
 */
namespace Table
{
	public class GachaTableInfo :CsvObjWrapper
	{
		public GachaTableInfo(CsvObject csv) : base(csv)
		{
		}
		public int Price
		{
			get{ return csvObject.GetValueInt("Price", 0); }
		}
	}
}
