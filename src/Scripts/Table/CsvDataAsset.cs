/*
 * Holds a CSV TextAsset and its parse settings as a ScriptableObject. The first getter call parses
 * them into a CsvObjectArray. If a cache path is set and that file exists, the decrypted cache is
 * parsed instead of the bundled text. Clear drops the parsed data so the next getter reads again.
 */
using System.IO;
using UnityEngine;

namespace Table
{
	// csvをScriptableObjectに乗せる為のクラス
	public class CsvDataAsset : ScriptableObject
	{
		protected string cacheFilePath = string.Empty;
		public TextAsset csvTextFile;

		public string keyName;
		public string rangeKeyName;

		public int attributeLine;
		public int schemaLine;
		public int dataLine;

		protected CsvObjectArray objects;

		/// <summary>
		/// A new path takes effect only after Clear, because parsed data already loaded is kept.
		/// </summary>
		public void SetCacheFilePath(string path){
			cacheFilePath = path;
		}

		protected void ReadCsv(){
			// キャッシュファイルがあれば復号して読み込む
			if( cacheFilePath != string.Empty && File.Exists(cacheFilePath) ){
				// Decrypts with TableManager.UserID, converted to a string, as the key.
				string decstr = Util.Crypter.LoadWithDecrypt(cacheFilePath, TableManager.UserID.ToString());
				objects = CsvReader.Read(decstr, keyName, rangeKeyName, attributeLine, schemaLine, dataLine);
			}else{
				objects = CsvReader.Read(csvTextFile.text, keyName, rangeKeyName, attributeLine, schemaLine, dataLine);
			}
		}

		public CsvObject GetObject(string key)
		{
			// The first call parses. If parsing leaves objects null, every later call retries and
			// logs an error.
			if(objects == null){
				ReadCsv();
			}

			if(objects != null){
				return objects.GetObject(key);
			}else{
				Common.Debug.LogError("Can't initialize csv object.");
				return null;
			}
		}
		
		public CsvObject GetObject(string key, string rangeKey)
		{
			if(objects == null){
				ReadCsv();
			}

			if(objects != null){
				return objects.GetObject(key, rangeKey);
			}else{
				Common.Debug.LogError("Can't initialize csv object.");
				return null;
			}
		}
		
		public System.Collections.Generic.Dictionary<string, CsvObject> GetObjects(string key)
		{
			if(objects == null){
				ReadCsv();
			}

			if(objects != null){
				return objects.GetObjects(key);
			}else{
				Common.Debug.LogError("Can't initialize csv object.");
				return null;
			}
		}

		public CsvObject[] GetObjectArray()
		{
			if(objects == null){
				ReadCsv();
			}

			if(objects != null){
				return objects.GetAllObjectArray();
			}else{
				Common.Debug.LogError("Can't initialize csv object.");
				return null;
			}
		}
		
		/// <summary>
		/// オブジェクトの破棄.
		/// </summary>
		public void Clear()
		{
			objects = null;
		}
	}
}
