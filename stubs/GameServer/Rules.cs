// Part of the stand-in of the game's server: the rules the request families share (a new user, units, presents, rank, field enemies, friends, battle parties), decided from the first fitting rows of the game's master tables.
using System;
using System.Collections.Generic;
using Data;
using Table;

namespace GameServer
{
	public static class Rules
	{
		public const int FirstUserID = 100001;
		// What a new user starts with and the limits no master table holds.
		public const int StartGold = 1000;
		public const int StartCrystal = 10;
		public const int StartUnits = 3;
		public const int UnitBoxSize = 30;
		public const int UnitBoxExpand = 5;		// EPU001
		public const int StorageSize = 30;
		public const int FriendMax = 30;
		public const int FriendBattles = 3;			// battles a cast friend stays
		public const int FriendPointPerBattle = 10;	// FP for a battle with a friend
		public const int BattleStaminaMax = 5;
		public const int FormationPages = 5;

		/// <summary>A list column "(a:1:2,b:3)" as its entries split at ':'.</summary>
		public static List<string[]> List(string value)
		{
			List<string[]> list = new List<string[]>();
			foreach (string entry in value.Split("(), ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
			{
				list.Add(entry.Split(':'));
			}
			return list;
		}

		/// <summary>Adds one to a counting flag of the user (the AchieveTable Types: BattleWin, GachaCount, UnitEvolution).</summary>
		public static void Count(UserLoginData user, string flagId)
		{
			UserFlag flags = Aws.Child<UserFlag>(user, "UserFlag");
			UserFlagData flag = flags.GetFlag(flagId);
			if (flag == null)
			{
				flag = new UserFlagData(user.UserData.UserID, flagId, 0);
				flags.items.Add(flag);
			}
			flag.Value++;
		}

		public static string SearchID(int userId)
		{
			return Util.Digest.GetSHA256("SearchID" + userId).Substring(0, 10).ToUpperInvariant();
		}

		// ##### User #####

		public static UserLoginData NewUser(int userId, Call call)
		{
			UserLoginData user = new UserLoginData();
			Account account = Users.LoadAccount(userId);
			UserData data = Aws.Child<UserData>(user, "UserData");
			long now = Aws.Now();
			Aws.Set(data, "UserID", userId);
			Aws.Set(data, "UserLevel", 1);
			SetRank(data, 0);
			Aws.Set(data, "BattleStamina", BattleStaminaMax);
			Aws.Set(data, "BSUpdateTime", now);
			Aws.Set(data, "Gold", StartGold);
			Aws.Set(data, "CrystalTotal", StartCrystal);
			Aws.Set(data, "UnitBox", UnitBoxSize);
			Aws.Set(data, "FriendMax", FriendMax);
			Aws.Set(data, "CreatedAt", now);
			Aws.Set(data, "SearchID", SearchID(userId));
			Aws.Set(data, "DeviceKey", Util.Digest.GetSHA256("DeviceKey" + userId + now).Substring(0, 32));
			Aws.Set(data, "CurrentFormation", "N00");
			Aws.Set(data, "VersionName", call.Str("VersionName"));
			Aws.Set(data, "StoreDomain", call.Str("StoreDomain"));

			// The first area of AreaData; as units, the first of its town's hiring table (GachaTableInfo Units).
			AreaData area = Tables.Wrap<AreaData>(Tables.All(TableManager.TableType.AreaData)[0]);
			Aws.Set(data, "MapAreaID", area.MapAreaID);
			Aws.Set(data, "FieldPos", StartPos(area.MapAreaID));
			Aws.Child<UserField>(user, "UserField");
			List<string> ids = new List<string>();
			foreach (string[] unit in List(Tables.Row(TableManager.TableType.GachaTableInfo, area.TownGachaTable).GetValue("Units")))
			{
				if (ids.Count < StartUnits)
				{
					ids.Add(AddUnit(user, account, unit[0], 1).InstanceID);
				}
			}
			UserFormation formations = Aws.Child<UserFormation>(user, "UserFormation");
			foreach (string kind in new string[] { "N", "P" })
			{
				for (int page = 0; page < FormationPages; page++)
				{
					string[] slots = new string[12];
					for (int i = 0; i < slots.Length; i++)
					{
						slots[i] = page == 0 && i < ids.Count ? ids[i] : "0";
					}
					FormationData form = new FormationData();
					Aws.Set(form, "PageID", kind + page.ToString("D2"));
					form.SetUnitInstanceIds("(" + string.Join(",", slots) + ")");
					form.LeaderID = page == 0 && ids.Count > 0 ? ids[0] : "-1";
					formations.items.Add(form);
				}
			}
			foreach (string name in new string[] { "UserItem", "UserMaterial", "UserFlag", "UserMessage", "TownUnitStorage" })
			{
				Aws.Child<AwsObjectBase>(user, name);
			}
			VsData vs = Aws.Child<VsData>(user, "VsData");
			Aws.Set(vs, "RankName", Tables.Wrap<VSRankTable>(Tables.All(TableManager.TableType.VSRankTable)[0]).RankName);
			Aws.Set(vs, "CurrentFormation", "P00");
			Aws.Set(vs, "BattleStamina", BattleStaminaMax);
			Aws.Set(vs, "BSMax", BattleStaminaMax);
			Aws.Set(vs, "BSUpdateTime", now);
			FieldEnemies(user, account);
			Users.Save(user);
			Users.SaveAccount(account);
			return user;
		}

		/// <summary>The player's start in an area: its first FieldData row's StartPos.</summary>
		public static string StartPos(string areaId)
		{
			List<CsvObject> rows = Tables.Rows(TableManager.TableType.FieldData, areaId);
			return rows.Count > 0 ? rows[0].GetValue("StartPos") : "(0,0)";
		}

		/// <summary>User exp and the rank (UserRankData: the last level whose TotalExp is reached) with its stamina and cost.</summary>
		public static void SetRank(UserData data, int exp)
		{
			Aws.Set(data, "UserExp", exp);
			UserRankData rank = Tables.Get<UserRankData>(TableManager.TableType.UserRankData, data.UserLevel.ToString());
			UserRankData next = Tables.Get<UserRankData>(TableManager.TableType.UserRankData, (data.UserLevel + 1).ToString());
			while (next != null && exp >= next.GetTotalExp())
			{
				rank = next;
				next = Tables.Get<UserRankData>(TableManager.TableType.UserRankData, (rank.GetLevel() + 1).ToString());
			}
			if (rank.GetLevel() != data.UserLevel || data.StaminaMax == 0)
			{
				Aws.Set(data, "UserLevel", rank.GetLevel());
				Aws.Set(data, "StaminaMax", rank.GetStamina());
				Aws.Set(data, "UnitCost", rank.GetUnitCost());
				Aws.Set(data, "Stamina", rank.GetStamina());
				Aws.Set(data, "StaminaUpdateTime", Aws.Now());
			}
		}

		// ##### Units #####

		/// <summary>A new unit for the party, or for the town storage when the unit box is full; it enters the unit book.</summary>
		public static Data.UnitData AddUnit(UserLoginData user, Account account, string unitId, int lv)
		{
			Table.UnitData row = Tables.Unit(unitId);
			Data.UnitData unit = new Data.UnitData();
			Aws.Set(unit, "UnitID", unitId);
			Aws.Set(unit, "InstanceID", ++account.UnitSeq);
			Aws.Set(unit, "UnitLv", lv);
			Aws.Set(unit, "UnitExp", Chara.Util.CalcExpFromLv(row, lv));
			UserParty party = Aws.Child<UserParty>(user, "UserParty");
			if (party.items.Count < user.UserData.UnitBox)
			{
				party.items.Add(unit);
			}
			else
			{
				TownStorage storage = Aws.Child<TownStorage>(user, "TownUnitStorage");
				if (storage.items.Count >= StorageSize)
				{
					throw new ServerError(409, "The unit box and the town storage are full");
				}
				TownStorageData stored = new TownStorageData();
				Aws.SetRaw(stored, "Unit", unit);
				storage.items.Add(stored);
			}
			UserUnitBook book = Aws.Child<UserUnitBook>(user, "UserUnitBook");
			if (!book.GetDictionary().ContainsKey(unitId))
			{
				UserUnitBookData entry = new UserUnitBookData();
				Aws.Set(entry, "UnitID", unitId);
				Aws.Set(entry, "Owned", 1);
				book.items.Add(entry);
			}
			return unit;
		}

		public static Data.UnitData PartyUnit(UserLoginData user, string instanceId)
		{
			foreach (Data.UnitData unit in Aws.Child<UserParty>(user, "UserParty").items)
			{
				if (unit.InstanceID == instanceId)
				{
					return unit;
				}
			}
			throw new ServerError(404, "No unit " + instanceId);
		}

		/// <summary>Gains exp: level by Chara.Util's curve, up to LevelMax + LvExt.</summary>
		public static void AddExp(Data.UnitData unit, int exp)
		{
			Table.UnitData row = Tables.Unit(unit.UnitID);
			int lv = Chara.Util.GetNextLevel(row, unit, exp);
			Aws.Set(unit, "UnitExp", Math.Min(unit.UnitExp + exp, Chara.Util.CalcExpFromLv(row, row.LevelMax + unit.LvExt)));
			Aws.Set(unit, "UnitLv", lv);
		}

		/// <summary>Units used in a formation page (ids "0" are empty slots).</summary>
		public static bool InFormation(UserLoginData user, string instanceId)
		{
			return Array.IndexOf(Aws.Child<UserFormation>(user, "UserFormation").GetInstanceIDs(), instanceId) >= 0;
		}

		public static Data.UnitData LeaderUnit(UserLoginData user, string pageId)
		{
			FormationData form = Aws.Child<UserFormation>(user, "UserFormation").GetFormation(pageId);
			if (form == null)
			{
				return null;
			}
			Data.UnitData first = null;
			foreach (string id in form.GetInstanceIDs())
			{
				foreach (Data.UnitData unit in Aws.Child<UserParty>(user, "UserParty").items)
				{
					if (unit.InstanceID == id && id != "0")
					{
						if (id == form.LeaderID)
						{
							return unit;
						}
						first = first ?? unit;
					}
				}
			}
			return first;
		}

		// ##### Presents "(Type:Value[:n])" #####

		public static PresentItem Grant(UserLoginData user, Account account, string presents)
		{
			PresentItem list = Aws.Child<PresentItem>(user, "PresentItem");
			foreach (string[] p in List(presents))
			{
				bool hasId = p[0] == "Item" || p[0] == "Material" || p[0] == "Unit";
				int n = int.Parse(p.Length > (hasId ? 2 : 1) ? p[p.Length - 1] : "1");
				switch (p[0])
				{
				case "Gold":
					Aws.Set(user.UserData, "Gold", user.UserData.Gold + n);
					break;
				case "Crystal":
					Aws.Set(user.UserData, "CrystalTotal", user.UserData.CrystalTotal + n);
					break;
				case "FP":
					Aws.Set(user.UserData, "FriendPoint", user.UserData.FriendPoint + n);
					break;
				case "BP":
					Aws.Set(user.VsData, "BattlePoint", user.VsData.BattlePoint + n);
					break;
				case "RP":
					Aws.Set(user.VsData, "RankPoint", user.VsData.RankPoint + n);
					break;
				case "Item":
					AddItem(Aws.Child<UserItem>(user, "UserItem").items, p[1], n);
					break;
				case "Material":
					AddItem(Aws.Child<UserMaterial>(user, "UserMaterial").items, p[1], n);
					break;
				case "Unit":
					AddUnit(user, account, p[1], n);
					break;
				default:
					throw new ServerError(500, "Unknown present " + string.Join(":", p));
				}
				PresentItemData item = new PresentItemData();
				Aws.Set(item, "Type", p[0]);
				Aws.Set(item, "Value", string.Join(":", p, 1, p.Length - 1));
				list.items.Add(item);
			}
			return list;
		}

		/// <summary>Adds n (or takes -n) of an item / material (none left: no entry); taking more than there is is an error.</summary>
		public static void AddItem<T>(IList<T> items, string itemId, int n) where T : AwsObjectBase, new()
		{
			foreach (T item in items)
			{
				if ((string)typeof(T).GetProperty("ItemID").GetValue(item) == itemId)
				{
					int num = (int)typeof(T).GetProperty("Num").GetValue(item) + n;
					if (num < 0)
					{
						throw new ServerError(400, "Not enough " + itemId);
					}
					Aws.Set(item, "Num", num);
					if (num == 0)
					{
						items.Remove(item);
					}
					return;
				}
			}
			if (n < 0)
			{
				throw new ServerError(400, "Not enough " + itemId);
			}
			T added = new T();
			Aws.Set(added, "ItemID", itemId);
			Aws.Set(added, "Num", n);
			items.Add(added);
		}

		public static void Pay(UserData data, string currency, long price)
		{
			long have = currency == "Gold" ? data.Gold : currency == "Crystal" ? data.CrystalTotal : data.FriendPoint;
			if (have < price)
			{
				throw new ServerError(402, "Not enough " + currency);
			}
			Aws.Set(data, currency == "Gold" ? "Gold" : currency == "Crystal" ? "CrystalTotal" : "FriendPoint", have - price);
		}

		// ##### Field #####

		static string KillKey(string area, string pattern)
		{
			return area + "/" + pattern;
		}

		public static int KillCount(Account account, string area, string pattern)
		{
			int count;
			return account.KillCount.TryGetValue(KillKey(area, pattern), out count) ? count : 0;
		}

		public static void SetKillCount(Account account, string area, string pattern, int count)
		{
			account.KillCount[KillKey(area, pattern)] = count;
		}

		/// <summary>
		/// The area's enemies anew from its FieldData rows: a row appears while it was defeated fewer than SpawnLimit times (0: always);
		/// a boss row (ExpStop not -1) only once the area's boss exp reaches its ExpStop.
		/// </summary>
		public static void FieldEnemies(UserLoginData user, Account account)
		{
			Aws.SetRaw(user, "FieldEnemy", null);
			KeepFieldEnemies(user, account);
		}

		/// <summary>The field's enemies as they stand, with a boss whose ExpStop the boss exp reached; none left: the area's enemies anew.</summary>
		public static void KeepFieldEnemies(UserLoginData user, Account account)
		{
			string area = user.UserData.MapAreaID;
			int bossExp = Aws.Child<UserField>(user, "UserField").BossExp;
			FieldEnemy enemies = Aws.Child<FieldEnemy>(user, "FieldEnemy");
			bool kept = enemies.items.Count > 0;
			foreach (CsvObject row in Tables.Rows(TableManager.TableType.FieldData, area))
			{
				FieldData field = Tables.Wrap<FieldData>(row);
				if (field.SpawnLimit > 0 && KillCount(account, area, field.PatternID) >= field.SpawnLimit || field.ExpStop >= 0 && bossExp < field.ExpStop
					|| kept && (field.ExpStop < 0 || enemies.items.Exists(e => e.PatternID == field.PatternID)))
				{
					continue;
				}
				FieldEnemyData enemy = new FieldEnemyData();
				Aws.Fill(enemy, row);
				Aws.Set(enemy, "InstanceID", area + "-" + (++account.EnemySeq));
				if (enemy.Pos == string.Empty)
				{
					Aws.Set(enemy, "Pos", row.GetValue("StartPos"));
				}
				if (enemy.SymbolOverride == string.Empty && enemy.LeaderUnitID == string.Empty && enemy.GraphicPath == string.Empty)
				{
					Aws.Set(enemy, "LeaderUnitID", List(row.GetValue("Units"))[0][0]);
				}
				enemies.items.Add(enemy);
			}
		}

		/// <summary>The boss exp the area stops at: the lowest ExpStop of a boss row still to be defeated.</summary>
		public static int BossExpCap(UserLoginData user, Account account)
		{
			int cap = int.MaxValue;
			string area = user.UserData.MapAreaID;
			foreach (CsvObject row in Tables.Rows(TableManager.TableType.FieldData, area))
			{
				FieldData field = Tables.Wrap<FieldData>(row);
				if (field.ExpStop >= 0 && KillCount(account, area, field.PatternID) < Math.Max(field.SpawnLimit, 1))
				{
					cap = Math.Min(cap, field.ExpStop);
				}
			}
			return cap;
		}

		// ##### Battle parties #####

		/// <summary>A unit as the battle reads it: the UnitData row's columns, its stats at its level by Chara.Util.</summary>
		public static UnitDetail Detail(Data.UnitData unit, int pos)
		{
			Table.UnitData row = Tables.Unit(unit.UnitID);
			UnitDetail detail = new UnitDetail();
			Aws.Fill(detail, Tables.Row(TableManager.TableType.UnitData, unit.UnitID));
			int lv = unit.UnitLv;
			Aws.Set(detail, "Rank", row.Rarity);
			Aws.Set(detail, "UnitName_jp", row.UnitName);
			Aws.Set(detail, "Types", row.Tags);
			Aws.Set(detail, "UnitLv", lv);
			Aws.Set(detail, "UnitHP", Chara.Util.CalcUnitHp(row, lv, unit.HPExt));
			Aws.Set(detail, "UnitAttack", Chara.Util.CalcUnitAttack(row, lv, unit.AtkExt));
			Aws.Set(detail, "UnitHeal", Chara.Util.CalcUnitHeal(row, lv, unit.HealExt));
			Aws.Set(detail, "UnitSpeed", Chara.Util.CalcUnitSpeed(row, lv, unit.SpdExt));
			Aws.Set(detail, "UnitBaseAttack", Chara.Util.CalcUnitAttack(row, lv, 0));
			Aws.Set(detail, "UnitBaseHeal", Chara.Util.CalcUnitHeal(row, lv, 0));
			Aws.Set(detail, "UnitBaseSpeed", Chara.Util.CalcUnitSpeed(row, lv, 0));
			Aws.Set(detail, "UnitExtAttack", unit.AtkExt);
			Aws.Set(detail, "UnitExtHeal", unit.HealExt);
			Aws.Set(detail, "UnitExtSpeed", unit.SpdExt);
			Aws.Set(detail, "InstanceID", unit.InstanceID);
			Aws.Set(detail, "PosID", pos);
			Aws.Set(detail, "Round", 1);
			return detail;
		}

		/// <summary>A field pattern's enemies: its FieldData row's Units "(UnitID:Lv:PosID,...)".</summary>
		public static List<UnitDetail> Enemies(string area, string pattern)
		{
			CsvObject row = Tables.Row(TableManager.TableType.FieldData, area, pattern);
			if (row == null)
			{
				throw new ServerError(404, "No enemy pattern " + pattern);
			}
			List<UnitDetail> list = new List<UnitDetail>();
			foreach (string[] entry in List(row.GetValue("Units")))
			{
				list.Add(Detail(Unit(entry[0], int.Parse(entry[1])), int.Parse(entry[2])));
			}
			return list;
		}

		/// <summary>A demo battle's side ("Player" / "Enemy"): its DemoBattleUnits rows (UnitID, UnitLv, PosID); Leader 1 marks leaders.</summary>
		public static List<UnitDetail> DemoUnits(string demo, string side, List<string> leaders)
		{
			List<UnitDetail> list = new List<UnitDetail>();
			foreach (CsvObject row in Tables.Rows(TableManager.TableType.DemoBattleUnits, demo))
			{
				if (row.GetValue("Side") == side)
				{
					Data.UnitData unit = Unit(row.GetValue("UnitID"), row.GetValueInt("UnitLv", 1));
					Aws.Set(unit, "InstanceID", "Demo" + row.GetValue("Index"));
					list.Add(Detail(unit, row.GetValueInt("PosID")));
					if (row.GetValueInt("Leader") == 1)
					{
						leaders.Add(unit.InstanceID);
					}
				}
			}
			return list;
		}

		static Data.UnitData Unit(string unitId, int lv)
		{
			Data.UnitData unit = new Data.UnitData();
			Aws.Set(unit, "UnitID", unitId);
			unit.UnitLv = lv;
			return unit;
		}

		/// <summary>A party of the battle data: its units and the ActionData rows of every action they use.</summary>
		public static void Party(AwsObjectBase battle, string name, List<UnitDetail> units, string[] leaderIds)
		{
			PartyData party = Aws.Child<PartyData>(battle, name);
			UnitDetails details = Aws.Child<UnitDetails>(party, "UnitDetail");
			ActionDataList actions = Aws.Child<ActionDataList>(party, "ActionData");
			List<string> done = new List<string>();
			foreach (UnitDetail unit in units)
			{
				details.items.Add(unit);
				foreach (string[] ids in new string[][] { unit.FrontAction, unit.MiddleAction, unit.BackAction, unit.SkillAction })
				{
					foreach (string id in ids ?? new string[0])
					{
						CsvObject row = Tables.Row(TableManager.TableType.ActionData, id);
						if (row != null && !done.Contains(id))
						{
							Data.ActionData action = new Data.ActionData();
							Aws.Fill(action, row);
							Aws.Set(action, "ActionID", id);
							actions.items.Add(action);
							done.Add(id);
						}
					}
				}
			}
			Aws.Set(party, "LeaderIDs", "(" + string.Join(",", leaderIds) + ")");
		}

		/// <summary>The units of a formation page at their slots, with a cast friend's leader in the "Friend" slot.</summary>
		public static List<UnitDetail> FormationUnits(UserLoginData user, string pageId, bool withFriend)
		{
			FormationData form = Aws.Child<UserFormation>(user, "UserFormation").GetFormation(pageId);
			if (form == null)
			{
				throw new ServerError(400, "No formation " + pageId);
			}
			List<UnitDetail> units = new List<UnitDetail>();
			string[] ids = form.GetInstanceIDs();
			for (int i = 0; i < ids.Length; i++)
			{
				if (ids[i] == Data.UnitData.FriendInstanceID)
				{
					if (withFriend && user.UserData.HasFriend() && user.UserData.FriendData.LeaderUnit != null)
					{
						UnitDetail friend = Detail(user.UserData.FriendData.LeaderUnit, i);
						Aws.Set(friend, "InstanceID", Data.UnitData.FriendInstanceID);
						units.Add(friend);
					}
				}
				else if (ids[i] != "0")
				{
					units.Add(Detail(PartyUnit(user, ids[i]), i));
				}
			}
			if (units.Count == 0)
			{
				throw new ServerError(400, "The formation " + pageId + " is empty");
			}
			return units;
		}

		// ##### Friends #####

		/// <summary>Another user as an adventurer / friend seen by a viewer.</summary>
		public static Friend FriendOf(Account viewer, int otherId)
		{
			UserLoginData other = Users.Load(otherId);
			if (other == null)
			{
				return null;
			}
			Account otherAccount = Users.LoadAccount(otherId);
			bool following = viewer.Following.Contains(otherId);
			Friend friend = new Friend();
			Aws.Set(friend, "UserID", otherId);
			Aws.Set(friend, "FriendID", otherId);
			Aws.Set(friend, "UserName", other.UserData.UserName);
			Aws.Set(friend, "UserLevel", other.UserData.UserLevel);
			Aws.Set(friend, "IsFollowing", following ? 1 : 0);
			Aws.Set(friend, "IsMutual", following && otherAccount.Following.Contains(viewer.UserID) ? 1 : 0);
			Aws.Set(friend, "LastLoginAt", otherAccount.LastLoginAt);
			Data.UnitData leader = LeaderUnit(other, other.UserData.CurrentFormation);
			if (leader != null)
			{
				Aws.SetRaw(friend, "LeaderUnit", Aws.Copy(leader));
			}
			return friend;
		}

		/// <summary>Answer of a list of adventurers: {"FriendData": [...]}, read by the client into a Data.FriendData root.</summary>
		public static string FriendList(Account viewer, IEnumerable<int> ids)
		{
			List<Friend> friends = new List<Friend>();
			foreach (int id in ids)
			{
				Friend friend = FriendOf(viewer, id);
				if (friend != null)
				{
					friends.Add(friend);
				}
			}
			return "{\"FriendData\": " + Aws.Json(friends) + "}";
		}
	}
}
