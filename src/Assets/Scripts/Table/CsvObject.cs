/*
 * Stores one parsed CSV row as column-name-to-text pairs and converts cells on read. A missing
 * column, or an unparsable number, gives back the caller's default. The string lookups can first
 * try a language-suffixed column before the plain one.
 */
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using Common;

namespace Table
{
	public class CsvObject
	{
		protected Dictionary<string, string> values = new Dictionary<string, string>();
		
		public CsvObject(){
			
		}
		
		public bool CheckKey(string inKey) {
			return this.values.ContainsKey(inKey);
		}
		
		public void AddValue(string key, string value){
			// Uses indexer assignment, so adding a column name again overwrites the earlier value
			// instead of throwing.
			this.values[key] = value;
		}
		
		public string GetValue(string key){
			return this.GetValue(key, string.Empty, false);
		}
		
		public string GetValue(string key, string def)
		{ 
			return this.GetValue(key, def, false);
		}
		
		public string GetValue(string key, bool checkLocalize)
		{
			return this.GetValue(key, string.Empty, checkLocalize);
		}

		public string GetValue(string key, string def, bool checkLocalize)
		{
			// With checkLocalize, key Name first tries Name_ plus LocalizeManager.ShortLang. That
			// cell wins only when it exists and is non-empty; otherwise the plain column is used.
			// An existing but empty plain cell comes back as empty, not as def.
			if (checkLocalize) {
				string key_local = key+"_"+LocalizeManager.ShortLang;
				if (CheckKey(key_local) && !string.IsNullOrEmpty(this.values[key_local])) {
					return this.values[key_local];
				}
			}
			if (this.values.ContainsKey(key)){
				return this.values[key];
			}
			return def;
		}
		
		public int GetValueInt(string key, int def=0)
		{
			if (this.values.ContainsKey(key)){
				int tmp = 0;
				// Parses with the current culture, so an empty or non-numeric cell yields def.
				if ( int.TryParse( this.values[key], out tmp ) ) {
					return tmp;
				}
			}
			return def;
		}
		
		public uint GetValueUint(string key, uint def=0)
		{
			if (this.values.ContainsKey(key)){
				uint tmp = 0;
				if ( uint.TryParse( this.values[key], out tmp ) ) {
					return tmp;
				}
			}
			return def;
		}
		
		public float GetValueFloat(string key, float def=0f)
		{
			if (this.values.ContainsKey(key)){
				float tmp = 0f;
				// Uses the invariant culture with thousands separators allowed, so "1,234.5"
				// parses to 1234.5 on any device locale.
				if ( float.TryParse( this.values[key], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp ) ) {
					return tmp;
				}
			}
			return def;
		}
	}
}
