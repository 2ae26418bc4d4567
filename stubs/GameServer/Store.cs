// Part of the stand-in of the game's server: a request's data (Call), the users' saved state (the game's Data.UserLoginData through Data.AwsJsonSerializer, plus the server's own Account record) and the helpers that fill the game's Aws objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Data;

namespace GameServer
{
	/// <summary>One request: its path, the user of its x-user-id header and its Data json.</summary>
	public class Call
	{
		public readonly string Path;
		public readonly int UserID;
		readonly JsonElement data;
		UserLoginData user;
		Account account;

		public Call(string path, int userId, string json)
		{
			Path = path;
			UserID = userId;
			try
			{
				data = json == string.Empty ? default(JsonElement) : JsonDocument.Parse(json).RootElement;
			}
			catch (JsonException)
			{
				throw new ServerError(400, "Bad data");
			}
		}

		Call(JsonElement element)
		{
			data = element;
		}

		/// <summary>The user's saved state; an unknown user (or a Data.UserID of someone else) is an error.</summary>
		public UserLoginData User
		{
			get
			{
				if (user == null)
				{
					if (Has("UserID") && Int("UserID") != UserID)
					{
						throw new ServerError(403, "User mismatch");
					}
					user = Users.Load(UserID);
					if (user == null)
					{
						throw new ServerError(404, "Unknown user");
					}
				}
				return user;
			}
		}

		public Account Account
		{
			get
			{
				if (account == null)
				{
					account = Users.LoadAccount(User.UserData.UserID);
				}
				return account;
			}
		}

		public void Save()
		{
			Users.Save(User);
			Users.SaveAccount(Account);
		}

		JsonElement Get(string name)
		{
			JsonElement value;
			if (data.ValueKind == JsonValueKind.Object && data.TryGetProperty(name, out value))
			{
				return value;
			}
			return default(JsonElement);
		}

		public bool Has(string name)
		{
			JsonValueKind kind = Get(name).ValueKind;
			return kind != JsonValueKind.Undefined && kind != JsonValueKind.Null;
		}

		public string Str(string name)
		{
			JsonElement value = Get(name);
			if (value.ValueKind == JsonValueKind.String)
			{
				return value.GetString();
			}
			if (value.ValueKind == JsonValueKind.Number || value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
			{
				return value.GetRawText();
			}
			return string.Empty;
		}

		/// <summary>The time the request is reckoned at: its DebugFixDate where it sends one (the debug page's "yyyy/MM/dd HH:mm-1"), else the clock.</summary>
		public DateTime Now()
		{
			string fixDate = Str("DebugFixDate");
			return fixDate == string.Empty ? DateTime.Now : DateTime.Parse(fixDate.Split('-')[0], CultureInfo.InvariantCulture);
		}

		public double Double(string name)
		{
			double d;
			return double.TryParse(Str(name), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}

		public long Long(string name)
		{
			return (long)Double(name);
		}

		public int Int(string name)
		{
			return (int)Double(name);
		}

		public bool Bool(string name)
		{
			string s = Str(name);
			return s == "true" || (s != "false" && s != string.Empty && s != "0");
		}

		public string[] Strs(string name)
		{
			List<string> list = new List<string>();
			foreach (Call item in List(name))
			{
				list.Add(item.data.ValueKind == JsonValueKind.String ? item.data.GetString() : item.data.GetRawText());
			}
			return list.ToArray();
		}

		public List<Call> List(string name)
		{
			List<Call> list = new List<Call>();
			JsonElement value = Get(name);
			if (value.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement item in value.EnumerateArray())
				{
					list.Add(new Call(item));
				}
			}
			return list;
		}
	}

	/// <summary>What the server keeps of a user beside the game's UserLoginData.</summary>
	public class Account
	{
		public int UserID;
		public int UnitSeq;								// last unit InstanceID given
		public int EnemySeq;							// last field enemy InstanceID given
		public long MessageSeq;							// last MessageID given
		public int Draws;								// units drawn so far (/cast/draw)
		public string LoginDate = string.Empty;			// day of the last login (login bonus)
		public int LoginDays;
		public long LastLoginAt;
		public List<int> Following = new List<int>();
		public Dictionary<string, int> BossExp = new Dictionary<string, int>();		// area -> boss exp, kept while away
		public Dictionary<string, int> KillCount = new Dictionary<string, int>();	// "area/pattern" -> times defeated
		public string BattleEnemy = string.Empty;		// the field battle begun (EnemyPartyInsID)
		public string BattleArea = string.Empty;		// its area and enemy pattern
		public string BattlePattern = string.Empty;
		public List<string> BattleUnits = new List<string>();	// its enemies' UnitIDs
		public List<string> BossesDefeated = new List<string>();	// "area/pattern" of bosses ever defeated
		public int VsEnemy;								// the VS battle begun (enemy UserID)
		public string VsEvent = string.Empty;			// its event
		public int VsStaminaUsed;						// the battle stamina it took
		public Dictionary<string, long> LastVsAt = new Dictionary<string, long>();	// enemy UserID -> last VS battle
		public Dictionary<string, int> EventPoints = new Dictionary<string, int>();	// VS event -> points
		public Dictionary<string, string> EventRewards = new Dictionary<string, string>();	// VS event -> its RewardIDs
		public List<string> EventsRewarded = new List<string>();
		public string BackupKey = string.Empty;
		public long BackupExpire;
		public List<string> Coupons = new List<string>();
		public int Introducer;
		public long NewsReadID;
		public string PaymentKey = string.Empty;
		public string PaymentProduct = string.Empty;
		public List<string> Orders = new List<string>();	// store orders delivered, and the packs bought
		public List<string> FreeDraws = new List<string>();	// the free gachas drawn (GachaTableInfo Price 0: once per user)
	}

	public static class Users
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		static string Folder
		{
			get { return System.IO.Path.Combine(Server.DataFolder, "users"); }
		}

		static string FileOf(int userId, string ext)
		{
			return System.IO.Path.Combine(Folder, userId + ext);
		}

		public static UserLoginData Load(int userId)
		{
			string file = FileOf(userId, ".json");
			if (!File.Exists(file))
			{
				return null;
			}
			UserLoginData user = new UserLoginData();
			AwsJsonSerializer.Serialize(File.ReadAllText(file), user);
			return user;
		}

		public static void Save(UserLoginData user)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllText(FileOf(user.UserData.UserID, ".json"), AwsJsonSerializer.Deserialize(user, true));
		}

		public static Account LoadAccount(int userId)
		{
			string file = FileOf(userId, ".account");
			if (!File.Exists(file))
			{
				Account account = new Account();
				account.UserID = userId;
				account.UnitSeq = Math.Max(userId - Rules.FirstUserID, 0) * 1000;	// unit instance ids unique across users: 1.., 1001.., 2001..
				return account;
			}
			return JsonSerializer.Deserialize<Account>(File.ReadAllText(file), options);
		}

		public static void SaveAccount(Account account)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllText(FileOf(account.UserID, ".account"), JsonSerializer.Serialize(account, options));
		}

		/// <summary>Every user's ID, lowest first.</summary>
		public static List<int> Ids()
		{
			List<int> ids = new List<int>();
			if (Directory.Exists(Folder))
			{
				foreach (string file in Directory.GetFiles(Folder, "*.json"))
				{
					int id;
					if (int.TryParse(System.IO.Path.GetFileNameWithoutExtension(file), out id))
					{
						ids.Add(id);
					}
				}
			}
			ids.Sort();
			return ids;
		}
	}

	/// <summary>Fills the game's Aws objects through their own SetProperty / PutObject (their setters are private).</summary>
	public static class Aws
	{
		public static void Set(AwsObjectBase target, string name, object value)
		{
			target.SetProperty(name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>Sets a property to a value SetProperty cannot express (null, an empty int[]).</summary>
		public static void SetRaw(object target, string name, object value)
		{
			target.GetType().GetProperty(name).SetValue(target, value);
		}

		/// <summary>The object or array held by a property, made (as the game's serializer makes it) when missing.</summary>
		public static T Child<T>(AwsObjectBase parent, string name) where T : AwsObjectBase
		{
			T child = (T)parent.GetType().GetProperty(name).GetValue(parent);
			if (child == null)
			{
				child = (T)(parent.GetChildObject(name) ?? parent.GetArrayObject(name));
				parent.PutObject(child);
			}
			return child;
		}

		/// <summary>Copies the columns of a master table row to the properties of the same name.</summary>
		public static void Fill(AwsObjectBase target, Table.CsvObject row)
		{
			foreach (PropertyInfo info in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (info.CanWrite && row.CheckKey(info.Name) && row.GetValue(info.Name) != string.Empty)
				{
					target.SetProperty(info.Name, row.GetValue(info.Name));
				}
			}
		}

		/// <summary>A copy through the game's serializer.</summary>
		public static T Copy<T>(T source) where T : AwsObjectBase, new()
		{
			T copy = new T();
			AwsJsonSerializer.Serialize(Json(source), copy);
			return copy;
		}

		/// <summary>The DynamoDB-typed json of an object, as the client's AwsJsonSerializer.Serialize reads it.</summary>
		public static string Json(AwsObjectBase obj)
		{
			return AwsJsonSerializer.Deserialize(obj, true);
		}

		public static string Json<T>(IEnumerable<T> items) where T : AwsObjectBase
		{
			List<string> list = new List<string>();
			foreach (T item in items)
			{
				list.Add(Json(item));
			}
			return "[" + string.Join(",", list) + "]";
		}

		public static long Now()
		{
			return Util.Time.GetUnixTimeMilliseconds(DateTime.Now);
		}
	}
}
