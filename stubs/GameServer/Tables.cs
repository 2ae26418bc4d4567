// Part of the stand-in of the game's server: the master tables the server decides from, the same CSV the game ships in src/Assets/resources/Table/, read with the game's own CsvDataAsset / CsvReader (not the client's TableManager).
using System;
using System.Collections.Generic;
using System.IO;
using Table;
using UnityEngine;

namespace GameServer
{
	public static class Tables
	{
		static Dictionary<TableManager.TableType, CsvDataAsset> assets = new Dictionary<TableManager.TableType, CsvDataAsset>();

		static string Folder
		{
			get { return Path.Combine(EngineHost.SrcFolder, "Assets", "resources", "Table"); }
		}

		// A CsvDataAsset of the server's own (Table/<Type>.asset), so that the client's cached tables are never read here.
		static CsvDataAsset Asset(TableManager.TableType type)
		{
			CsvDataAsset asset;
			if (!assets.TryGetValue(type, out asset) || asset == null)
			{
				asset = new AssetBundle(Folder).LoadAsset<CsvDataAsset>(type + ".asset");
				if (asset == null)
				{
					throw new ServerError(500, "No master table " + type);
				}
				assets[type] = asset;
			}
			return asset;
		}

		public static CsvObject Row(TableManager.TableType type, string key)
		{
			return Asset(type).GetObject(key);
		}

		public static CsvObject Row(TableManager.TableType type, string key, string rangeKey)
		{
			return Asset(type).GetObject(key, rangeKey);
		}

		/// <summary>The rows of a key, in the file's order.</summary>
		public static List<CsvObject> Rows(TableManager.TableType type, string key)
		{
			return new List<CsvObject>(Asset(type).GetObjects(key).Values);
		}

		/// <summary>Every row, in the file's order.</summary>
		public static CsvObject[] All(TableManager.TableType type)
		{
			return Asset(type).GetObjectArray();
		}

		public static T Wrap<T>(CsvObject row) where T : CsvObjWrapper
		{
			return row == null ? null : (T)Activator.CreateInstance(typeof(T), row);
		}

		public static T Get<T>(TableManager.TableType type, string key) where T : CsvObjWrapper
		{
			return Wrap<T>(Row(type, key));
		}

		public static List<T> GetAll<T>(TableManager.TableType type) where T : CsvObjWrapper
		{
			List<T> list = new List<T>();
			foreach (CsvObject row in All(type))
			{
				list.Add(Wrap<T>(row));
			}
			return list;
		}

		/// <summary>Table.UnitData of a UnitID; an unknown unit is a bad request.</summary>
		public static Table.UnitData Unit(string unitId)
		{
			Table.UnitData unit = Get<Table.UnitData>(TableManager.TableType.UnitData, unitId);
			if (unit == null)
			{
				throw new ServerError(400, "Unknown unit " + unitId);
			}
			return unit;
		}

		/// <summary>The CSV text of a table as the game ships it (/sync/get); AssetFiles is Table/AssetFiles.csv. Null if there is none.</summary>
		public static string Text(string tableId)
		{
			TableManager.TableType type;
			if (Enum.TryParse(tableId, out type) && type < TableManager.TableType.MANAGED_COUNT)
			{
				return Asset(type).csvTextFile.text;
			}
			string file = Path.Combine(Folder, tableId + ".csv");
			return tableId == TableManager.TableType.AssetFiles.ToString() && File.Exists(file) ? File.ReadAllText(file) : null;
		}

		/// <summary>The table's version for TableVersion: the last change of its files (Unix ms), so a client downloads a table once per change.</summary>
		public static long Version(string tableId)
		{
			DateTime last = DateTime.MinValue;
			foreach (string file in Directory.GetFiles(Folder, tableId + ".*"))
			{
				DateTime time = File.GetLastWriteTimeUtc(file);
				if (time > last)
				{
					last = time;
				}
			}
			return Util.Time.GetUnixTimeMilliseconds(last);
		}
	}
}
