/*
 * Indexes parsed rows by a primary key and a secondary range key, so one key can hold several
 * rows. Single-key calls use RangeKeyDummyStr as the range key, which keeps keyed and unkeyed
 * tables in the same two-level layout.
 */
using System.Collections.Generic;
using System.Linq;


using Common;

namespace Table
{
	public class CsvObjectArray
	{
		public const string RangeKeyDummyStr = "__NO_RANGE_KEY";
		protected Dictionary<string, Dictionary<string, CsvObject>> objects = new Dictionary<string, Dictionary<string, CsvObject>>();
		
		public CsvObjectArray(){
			
		}
		
		public CsvObject GetObject(string key){
			return this.GetObject(key, RangeKeyDummyStr);
		}

		public CsvObject GetObject(string key, string rangeKey){
			if (this.objects.ContainsKey(key) && this.objects[key].ContainsKey(rangeKey)) {
				return this.objects[key][rangeKey];
			}
			return null;
		}

		/// <summary>
		/// Returns the stored inner dictionary itself, so a caller's changes alter this store. An
		/// unknown key gets a fresh empty dictionary, never null.
		/// </summary>
		public Dictionary<string, CsvObject> GetObjects(string key){
			if (this.objects.ContainsKey(key)) {
				return this.objects[key];
			}
			return new Dictionary<string, CsvObject>();
		}
		
		/// <summary>
		/// Flattens all rows in dictionary enumeration order.
		/// </summary>
		public CsvObject[] GetAllObjectArray(){
			List<CsvObject> objList = new List<CsvObject>();
			foreach(Dictionary<string, CsvObject> dic in objects.Values) {
				foreach(CsvObject obj in dic.Values) {
					objList.Add(obj);
				}
			}
			return objList.ToArray();
		}

		public void AddObject(string key, CsvObject obj){
			this.AddObject(key, RangeKeyDummyStr, obj);
		}

		public void AddObject(string key, string rangeKey, CsvObject obj){
			// Rows with an empty key are dropped. A repeated key and range key pair keeps the
			// first row and only logs a warning.
			if (key == string.Empty) {
				return;
			}
			if (this.objects.ContainsKey(key)) {
				if (this.objects[key].ContainsKey(rangeKey)){
					Debug.LogWarning("The key & rangeKey already exists [" + key + "][" + rangeKey+ "]");
					return;
				}
			}else{
				this.objects[key] = new Dictionary<string, CsvObject>();
			}
			this.objects[key][rangeKey] = obj;
		}
	}
}
