/*
 * Base for typed row views: holds one parsed CsvObject for subclasses to read.
 */
namespace Table
{
	public class CsvObjWrapper
	{
		protected CsvObject csvObject;
		
		public CsvObjWrapper(CsvObject csvObj){
			this.csvObject = csvObj;
		}
	}
}
