// Part of the stand-in of the game's server: the user family (/user/*, /sync/get): create, login, name, transfer key, search, codes, flags, stamina.
using System;
using System.Collections.Generic;
using Data;
using Table;

namespace GameServer
{
	public static class UserRequests
	{
		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/user/create"] = Create;
			routes["/user/update"] = Update;
			routes["/user/level/set"] = SetLevel;
			routes["/sync/get"] = Sync;
			routes["/user/name/set"] = SetName;
			routes["/user/transfer"] = Transfer;
			routes["/user/find"] = Find;
			routes["/user/redeem"] = Redeem;
			routes["/user/invitation"] = Invitation;
			routes["/user/backup"] = Backup;
			routes["/user/restore"] = SetStamina;
			routes["/user/stamina/set"] = SetStamina;
			routes["/user/flag/set"] = SetFlag;
		}

		/// <summary>The answer of the LoginController family: the whole UserLoginData with EnvironmentData and TableVersion.</summary>
		public static string LoginAnswer(Call call)
		{
			call.Save();
			return LoginJson(call.User);
		}

		static string LoginJson(UserLoginData user)
		{
			Aws.Set(Aws.Child<EnvironmentData>(user, "EnvironmentData"), "Asset", AssetServer.Host);
			TableVersion versions = Aws.Child<TableVersion>(user, "TableVersion");
			foreach (string name in Enum.GetNames(typeof(TableManager.TableType)))
			{
				long version = name == "MANAGED_COUNT" ? 0 : Tables.Version(name);
				if (version > 0 && Tables.Text(name) != null)
				{
					TableVersionData row = new TableVersionData();
					Aws.Set(row, "TableID", name);
					Aws.Set(row, "Timestamp", version);
					versions.items.Add(row);
				}
			}
			return Aws.Json(user);
		}

		// UserData (UserID -1) -> a new user's UserLoginData.
		static string Create(Call call)
		{
			List<int> ids = Users.Ids();
			int id = ids.Count == 0 ? Rules.FirstUserID : ids[ids.Count - 1] + 1;
			return Aws.Json(Rules.NewUser(id, call));
		}

		// UserData -> login (the user's DeviceKey in the answer): the device's stamina, the area reset it asks (else the field's
		// enemies are kept), the day's login bonus.
		static string Update(Call call)
		{
			UserLoginData user = call.User;
			Account account = call.Account;
			UserData data = user.UserData;
			if (call.Str("DeviceKey") != string.Empty && call.Str("DeviceKey") != data.DeviceKey)		// empty: the title's cache clear kept only the UserID
			{
				throw new ServerError(403, "This account was moved to another device");
			}
			Aws.Set(data, "Stamina", Math.Min(call.Double("Stamina"), data.StaminaMax));
			Aws.Set(data, "StaminaUpdateTime", call.Long("StaminaUpdateTime"));
			Aws.Set(data, "StoreDomain", call.Str("StoreDomain"));
			Aws.Set(data, "VersionName", call.Str("VersionName"));
			if (call.Str("FieldPos") != string.Empty)
			{
				Aws.Set(data, "FieldPos", call.Str("FieldPos"));
			}
			string reset = call.Str("ResetArea");
			if (reset == "2" || reset == "All")
			{
				FieldRequests.SetBossExp(user, account, 0, new Dictionary<string, int>());
			}
			else if (reset == "1" || reset == "Enemy")
			{
				Rules.FieldEnemies(user, account);
			}
			else
			{
				Rules.KeepFieldEnemies(user, account);
			}

			// Login bonus (LoginBonusTable "W01", a row per day of the week's run) once a day (the request's day); it and the news are of this answer only.
			string today = call.Now().ToString("yyyy-MM-dd");
			LoginBonus bonus = null;
			if (account.LoginDate != today)
			{
				account.LoginDate = today;
				account.LoginDays++;
				LoginBonusTable row = Tables.Wrap<LoginBonusTable>(Tables.Row(TableManager.TableType.LoginBonusTable, "W01", ((account.LoginDays - 1) % 7 + 1).ToString()));
				if (row != null)
				{
					Rules.Grant(user, account, row.Presents);
					Aws.SetRaw(user, "PresentItem", null);
					LoginBonusData day = new LoginBonusData();
					Aws.Set(day, "Name", row.Name);
					Aws.Set(day, "LoginCount", row.LoginCount);
					bonus = new LoginBonus(null, null);
					bonus.items.Add(day);
				}
			}
			account.LastLoginAt = Util.Time.GetUnixTimeMilliseconds(call.Now());
			ShopRequests.SetOffers(user, account);
			call.Save();
			Aws.SetRaw(user, "LoginBonus", bonus);
			Aws.SetRaw(user, "News", MessageRequests.NewsList());
			return LoginJson(user);
		}

		// UserData (debug): the user level asked, with the exp of that rank.
		static string SetLevel(Call call)
		{
			UserData data = call.User.UserData;
			UserRankData rank = Tables.Get<UserRankData>(TableManager.TableType.UserRankData, call.Str("UserLevel"));
			if (rank == null)
			{
				throw new ServerError(400, "No rank " + call.Str("UserLevel"));
			}
			Aws.Set(data, "UserLevel", 1);
			Aws.Set(data, "StaminaMax", 0);
			Rules.SetRank(data, rank.GetTotalExp());
			return LoginAnswer(call);
		}

		// {UserID, TableID, ExPath} -> the table's CSV text.
		static string Sync(Call call)
		{
			UserLoginData user = call.User;		// only a known user may
			string text = Tables.Text(call.Str("TableID"));
			if (text == null)
			{
				throw new ServerError(404, "No table " + call.Str("TableID"));
			}
			return text;
		}

		// UserData or {UserID, UserName} -> UserLoginData.
		static string SetName(Call call)
		{
			string name = call.Str("UserName").Trim();
			if (name == string.Empty)
			{
				throw new ServerError(400, "The name is empty");
			}
			Aws.Set(call.User.UserData, "UserName", name);
			call.Save();
			return Aws.Json(call.User);
		}

		// ##### Transfer key: its first 7 letters (base 36) give the UserID as UserTransfer.GetUserID reads them #####

		/// <summary>UserTransfer.GetUserID: base 36 of the first 7 letters, its digits turned by 2, |10000000000 - value|.</summary>
		public static int KeyUserID(string key)
		{
			string digits = RadixConvert.ToUInt64(key.Replace("-", string.Empty).Substring(0, 7), 36).ToString();
			ulong value = ulong.Parse(digits.Substring(2) + digits.Substring(0, 2));
			return Math.Abs((int)(10000000000 - value));
		}

		/// <summary>A key "xxxx-xxxx-xxxx" whose first 7 letters give the user's ID back, the rest from a digest.</summary>
		static string MakeKey(int userId, long expire)
		{
			foreach (ulong value in new ulong[] { 10000000000UL - (ulong)userId, 10000000000UL + (ulong)userId })
			{
				string shuffled = value.ToString();
				string digits = shuffled.Substring(shuffled.Length - 2) + shuffled.Substring(0, shuffled.Length - 2);
				if (digits[0] == '0')
				{
					continue;
				}
				string head = ToBase36(ulong.Parse(digits)).PadLeft(7, '0');
				if (head.Length == 7 && KeyUserID(head) == userId)
				{
					string key = head + Util.Digest.GetSHA256(userId + ":" + expire).Substring(0, 5);
					return key.Substring(0, 4) + "-" + key.Substring(4, 4) + "-" + key.Substring(8, 4);
				}
			}
			throw new ServerError(500, "No key for user " + userId);
		}

		static string ToBase36(ulong value)
		{
			string s = string.Empty;
			do
			{
				s = "0123456789abcdefghijklmnopqrstuvwxyz"[(int)(value % 36)] + s;
				value /= 36;
			}
			while (value > 0);
			return s;
		}

		// {UserID} -> {UserKey, Expire} (plain json, LitJson reads it): a key valid for 7 days.
		static string Backup(Call call)
		{
			Account account = call.Account;
			account.BackupExpire = Aws.Now() + 7L * 24 * 3600 * 1000;
			account.BackupKey = MakeKey(call.UserID, account.BackupExpire);
			call.Save();
			return "{\"UserKey\":\"" + account.BackupKey + "\",\"Expire\":" + account.BackupExpire + "}";
		}

		// {UserID (from the key), UserKey} (x-user-id -1) -> the user's UserData; the key is used up.
		static string Transfer(Call call)
		{
			int userId = KeyUserID(call.Str("UserKey"));
			Account account = Users.LoadAccount(userId);
			UserLoginData user = Users.Load(userId);
			if (user == null || account.BackupKey != call.Str("UserKey") || account.BackupExpire < Aws.Now())
			{
				throw new ServerError(404, "Invalid or expired key");
			}
			account.BackupKey = string.Empty;
			Aws.Set(user.UserData, "DeviceKey", Util.Digest.GetSHA256("DeviceKey" + userId + Aws.Now()).Substring(0, 32));
			Users.Save(user);
			Users.SaveAccount(account);
			return Aws.Json(user.UserData);
		}

		// {UserID, SearchID} -> UserFindData {FriendUserData, FriendData}.
		static string Find(Call call)
		{
			Account account = call.Account;
			string searchId = call.Str("SearchID").ToUpperInvariant();
			foreach (int id in Users.Ids())
			{
				if (id != call.UserID && Rules.SearchID(id) == searchId)
				{
					UserFindData found = new UserFindData();
					UserData data = Users.Load(id).UserData;
					data.CleanUp();
					Aws.Set(data, "DeviceKey", string.Empty);
					Aws.SetRaw(found, "FriendUserData", data);
					Aws.SetRaw(found, "FriendData", Rules.FriendOf(account, id));
					return Aws.Json(found);
				}
			}
			throw new ServerError(404, "No user of that ID");
		}

		/// <summary>A code's presents: the first row of LoginBonusTable with the code as TypeID.</summary>
		static string CodePresents(string code)
		{
			List<CsvObject> rows = Tables.Rows(TableManager.TableType.LoginBonusTable, code);
			return rows.Count > 0 ? Tables.Wrap<LoginBonusTable>(rows[0]).Presents : null;
		}

		// {UserID, CouponID} -> UserLoginData with PresentItem; a code is used once per user.
		static string Redeem(Call call)
		{
			string code = call.Str("CouponID").Trim();
			string presents = code == string.Empty || code == "W01" ? null : CodePresents(code);
			if (presents == null || call.Account.Coupons.Contains(code))
			{
				throw new ServerError(404, "Invalid code");
			}
			call.Account.Coupons.Add(code);
			return Presented(call, presents);
		}

		// {UserID, IntroducerID (a SearchID)} -> UserLoginData with PresentItem (LoginBonusTable "Invitation"); once per user.
		static string Invitation(Call call)
		{
			string searchId = Util.SearchID.Normalize(call.Str("IntroducerID")).ToUpperInvariant();
			int introducer = 0;
			foreach (int id in Users.Ids())
			{
				if (id != call.UserID && Rules.SearchID(id) == searchId)
				{
					introducer = id;
				}
			}
			if (introducer == 0 || call.Account.Introducer != 0)
			{
				throw new ServerError(404, "Invalid code");
			}
			call.Account.Introducer = introducer;
			return Presented(call, CodePresents("Invitation") ?? string.Empty);
		}

		/// <summary>Grants presents and answers the UserLoginData with them as PresentItem.</summary>
		public static string Presented(Call call, string presents)
		{
			PresentItem got = Rules.Grant(call.User, call.Account, presents);
			Aws.SetRaw(call.User, "PresentItem", null);
			call.Save();
			Aws.SetRaw(call.User, "PresentItem", got);
			return Aws.Json(call.User);
		}

		// {UserID, Stamina, StaminaUpdateTime} (SNS bonus, restore) -> status only.
		static string SetStamina(Call call)
		{
			UserData data = call.User.UserData;
			Aws.Set(data, "Stamina", Math.Min(call.Double("Stamina"), data.StaminaMax));
			Aws.Set(data, "StaminaUpdateTime", call.Long("StaminaUpdateTime"));
			call.Save();
			return "{}";
		}

		// {UserID, FlagID, Value} -> status only.
		static string SetFlag(Call call)
		{
			UserFlag flags = Aws.Child<UserFlag>(call.User, "UserFlag");
			UserFlagData flag = flags.GetFlag(call.Str("FlagID"));
			if (call.Str("FlagID") == string.Empty)
			{
				throw new ServerError(400, "No FlagID");
			}
			if (flag == null)
			{
				flag = new UserFlagData(call.UserID, call.Str("FlagID"), 0);
				flags.items.Add(flag);
			}
			flag.Value = call.Int("Value");
			call.Save();
			return "{}";
		}
	}
}
