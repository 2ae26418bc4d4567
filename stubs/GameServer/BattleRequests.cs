// Part of the stand-in of the game's server: the battle family (/battle/create, /battle/createDemo, /battle/result, /battle/gameover).
using System;
using System.Collections.Generic;
using Data;
using Table;

namespace GameServer
{
	public static class BattleRequests
	{
		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/battle/create"] = Create;
			routes["/battle/createDemo"] = CreateDemo;
			routes["/battle/result"] = Result;
		}

		static FieldEnemyData FieldEnemy(UserLoginData user, string instanceId)
		{
			foreach (FieldEnemyData enemy in Aws.Child<FieldEnemy>(user, "FieldEnemy").items)
			{
				if (enemy.InstanceID == instanceId)
				{
					return enemy;
				}
			}
			throw new ServerError(404, "The enemy is gone");
		}

		// {UserID, UserPos, UserStamina, StaminaUpdateTime, EnemyPartyInsID, MapAreaID, FormationPageID, DemoScriptName, DeviceKey} -> BattleData.
		static string Create(Call call)
		{
			UserLoginData user = call.User;
			UserData data = user.UserData;
			if (call.Str("MapAreaID") != data.MapAreaID)
			{
				throw new ServerError(400, "Not in the area " + call.Str("MapAreaID"));
			}
			FieldEnemyData enemy = FieldEnemy(user, call.Str("EnemyPartyInsID"));
			double stamina = Math.Min(call.Double("UserStamina"), data.StaminaMax);
			if (stamina < enemy.Consume)
			{
				throw new ServerError(402, "Not enough stamina");
			}
			Aws.Set(data, "Stamina", stamina - enemy.Consume);
			Aws.Set(data, "StaminaUpdateTime", call.Long("StaminaUpdateTime"));
			if (call.Str("UserPos") != string.Empty)
			{
				Aws.Set(data, "FieldPos", call.Str("UserPos"));
			}
			string page = call.Str("FormationPageID") != string.Empty ? call.Str("FormationPageID") : data.CurrentFormation;
			List<UnitDetail> enemies = Rules.Enemies(data.MapAreaID, enemy.PatternID);
			call.Account.BattleEnemy = enemy.InstanceID;
			call.Account.BattleArea = data.MapAreaID;
			call.Account.BattlePattern = enemy.PatternID;
			call.Account.BattleUnits.Clear();
			foreach (UnitDetail unit in enemies)
			{
				call.Account.BattleUnits.Add(unit.UnitID);
			}
			string answer = Battle(user, page, true, enemies, call.Str("DemoScriptName"));
			call.Save();
			return answer;
		}

		// {UserID, DemoScriptName} -> BattleData: the sides of the demo's DemoBattleUnits rows (the current formation when it has no Player rows).
		static string CreateDemo(Call call)
		{
			UserLoginData user = call.User;
			string demo = call.Str("DemoScriptName");
			List<string> leaders = new List<string>();
			List<UnitDetail> enemies = Rules.DemoUnits(demo, "Enemy", new List<string>());
			if (enemies.Count == 0)
			{
				throw new ServerError(404, "No demo battle " + demo);
			}
			List<UnitDetail> players = Rules.DemoUnits(demo, "Player", leaders);
			if (players.Count == 0)
			{
				return Battle(user, user.UserData.CurrentFormation, false, enemies, demo);
			}
			BattleData battle = new BattleData();
			Rules.Party(battle, "PlayerParty", players, leaders.ToArray());
			Rules.Party(battle, "EnemyParty", enemies, new string[0]);
			battle.DemoScriptName = demo;
			return Aws.Json(battle);
		}

		static string Battle(UserLoginData user, string page, bool withFriend, List<UnitDetail> enemies, string demo)
		{
			FormationData form = Aws.Child<UserFormation>(user, "UserFormation").GetFormation(page);
			List<UnitDetail> players = Rules.FormationUnits(user, page, withFriend);
			List<string> leaders = new List<string>();
			leaders.Add(form.LeaderID);
			foreach (UnitDetail unit in players)
			{
				if (unit.InstanceID == Data.UnitData.FriendInstanceID)
				{
					leaders.Add(unit.InstanceID);
				}
			}
			BattleData battle = new BattleData();
			Rules.Party(battle, "PlayerParty", players, leaders.ToArray());
			Rules.Party(battle, "EnemyParty", enemies, new string[0]);
			battle.DemoScriptName = demo;
			return Aws.Json(battle);
		}

		// {UserID, MapAreaID, EnemyPartyInsID, EnemyPatternID, BossExp, UserExp, DefeatBoss, Dropped*[{ItemID, ItemValue, Param}], DroppedMoney} -> BattleResultData.
		// The exp comes from the server's own enemy; the drops the battle rolled are checked against its enemies.
		static string Result(Call call)
		{
			UserLoginData user = call.User;
			Account account = call.Account;
			UserData data = user.UserData;
			if (account.BattleEnemy == string.Empty || account.BattleEnemy != call.Str("EnemyPartyInsID"))
			{
				throw new ServerError(409, "No such battle");
			}
			// The enemy as it was (a resumed battle may outlive the field's enemies: a move makes them anew): its FieldData row.
			string area = account.BattleArea;
			FieldEnemyData enemy = new FieldEnemyData();
			Aws.Fill(enemy, Tables.Row(TableManager.TableType.FieldData, area, account.BattlePattern));
			BattleResultData result = new BattleResultData();

			UnitList units = Aws.Child<UnitList>(result, "Units");
			foreach (Call drop in call.List("DroppedUnits"))
			{
				if (!account.BattleUnits.Contains(drop.Str("ItemID")))
				{
					throw new ServerError(400, "No such enemy " + drop.Str("ItemID"));
				}
				Data.UnitData unit = Rules.AddUnit(user, account, drop.Str("ItemID"), Math.Max(drop.Int("ItemValue"), 1));
				DropUnitData got = new DropUnitData();
				Aws.Set(got, "UnitID", unit.UnitID);
				Aws.Set(got, "UnitLv", unit.UnitLv);
				Aws.Set(got, "UnitInsID", unit.InstanceID);
				Aws.Set(got, "GraphicPath", Tables.Unit(unit.UnitID).GraphicPath);
				units.items.Add(got);
			}
			ItemList materials = Aws.Child<ItemList>(result, "Materials");
			foreach (Call drop in call.List("DroppedMaterials"))
			{
				if (Tables.Row(TableManager.TableType.MaterialData, drop.Str("ItemID")) == null)
				{
					throw new ServerError(400, "No such material " + drop.Str("ItemID"));
				}
				Rules.AddItem(Aws.Child<UserMaterial>(user, "UserMaterial").items, drop.Str("ItemID"), Math.Max(drop.Int("ItemValue"), 1));
				DropItemData got = new DropItemData();
				Aws.Set(got, "ItemID", drop.Str("ItemID"));
				Aws.Set(got, "ItemCount", Math.Max(drop.Int("ItemValue"), 1));
				materials.items.Add(got);
			}
			Rules.Count(user, "BattleWin");
			int gold = Math.Max(call.Int("DroppedMoney"), 0);
			Aws.Set(data, "Gold", data.Gold + gold);
			Aws.Set(result, "Gold", gold);

			int exp = (int)(enemy.BossExp * Tables.Get<AreaData>(TableManager.TableType.AreaData, area).GetExpRate());
			Rules.SetRank(data, data.UserExp + exp);
			Aws.Set(result, "UserExp", data.UserExp);
			Aws.Set(result, "UserLv", data.UserLevel);

			// The area: a defeat counts for the spawn limit; a boss lets the boss exp go on; the last boss (ExpStop 10000) clears the map.
			Rules.SetKillCount(account, area, enemy.PatternID, Rules.KillCount(account, area, enemy.PatternID) + 1);
			UserField field = Aws.Child<UserField>(user, "UserField");
			if (enemy.ExpStop >= 0)
			{
				string boss = area + "/" + enemy.PatternID;
				Aws.Set(result, "IsFirstBossDefeat", !account.BossesDefeated.Contains(boss));
				if (!account.BossesDefeated.Contains(boss))
				{
					account.BossesDefeated.Add(boss);
				}
				string[] map = area.Split('-');
				UserFlag flags = Aws.Child<UserFlag>(user, "UserFlag");
				string flagId = "FieldClearMap" + map[0];
				if (enemy.ExpStop >= 10000 && map.Length > 1 && flags.GetFlagValue(flagId) < int.Parse(map[1]))
				{
					UserFlagData flag = flags.GetFlag(flagId);
					if (flag == null)
					{
						flag = new UserFlagData(data.UserID, flagId, 0);
						flags.items.Add(flag);
					}
					flag.Value = int.Parse(map[1]);
				}
			}
			if (area == data.MapAreaID)
			{
				Aws.Set(field, "BossExp", Math.Max(field.BossExp, Math.Min(field.BossExp + enemy.BossExp, Rules.BossExpCap(user, account))));
			}

			// A cast friend fights FriendBattles battles and gives friend points.
			if (data.FriendID != 0)
			{
				Aws.Set(data, "FriendPoint", data.FriendPoint + Rules.FriendPointPerBattle);
				Aws.Set(data, "FriendCount", data.FriendCount - 1);
				if (data.FriendCount <= 0)
				{
					Aws.Set(result, "FriendDisappear", true);
					Aws.SetRaw(result, "FriendData", Rules.FriendOf(account, data.FriendID));
					FriendRequests.Bye(data);
				}
			}
			Aws.Child<FieldEnemy>(user, "FieldEnemy").items.RemoveAll(e => e.InstanceID == account.BattleEnemy);
			account.BattleEnemy = string.Empty;
			account.BattleUnits.Clear();
			Rules.KeepFieldEnemies(user, account);
			call.Save();
			Aws.SetRaw(result, "UserData", data);
			return Aws.Json(result);
		}

		// Plain form Data={UserID, EnemyPartyInsID}: the battle is lost.
		public static string GameOver(Call call)
		{
			UserLoginData user = Users.Load(call.Int("UserID"));
			if (user == null)
			{
				throw new ServerError(404, "Unknown user");
			}
			Account account = Users.LoadAccount(call.Int("UserID"));
			if (account.BattleEnemy == call.Str("EnemyPartyInsID"))
			{
				account.BattleEnemy = string.Empty;
				account.BattleUnits.Clear();
				Users.SaveAccount(account);
			}
			return "OK";
		}
	}
}
