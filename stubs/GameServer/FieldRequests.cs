// Part of the stand-in of the game's server: the field family (/field/move, /field/bossexp/set): area moves and the area's boss exp.
using System;
using System.Collections.Generic;
using Data;
using Table;

namespace GameServer
{
	public static class FieldRequests
	{
		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/field/move"] = Move;
			routes["/field/bossexp/set"] = SetBossExp;
		}

		// {UserID, MoveTo, PositionX, PositionY, Stamina, StaminaUpdateTime, DeviceKey} -> the login answer in the new area
		// (at the given place, else at the area's MovePos; a move to the same area with no place goes to its TownPos).
		static string Move(Call call)
		{
			UserLoginData user = call.User;
			Account account = call.Account;
			UserData data = user.UserData;
			string areaId = call.Str("MoveTo");
			AreaData area = Tables.Get<AreaData>(TableManager.TableType.AreaData, areaId);
			if (area == null)
			{
				throw new ServerError(404, "No area " + areaId);
			}
			if (area.AppearFlagID != string.Empty && Aws.Child<UserFlag>(user, "UserFlag").GetFlagValue(area.AppearFlagID) < area.AppearFlagValue)
			{
				throw new ServerError(403, "The area " + areaId + " is not open yet");
			}
			Aws.Set(data, "Stamina", Math.Min(call.Double("Stamina"), data.StaminaMax));
			Aws.Set(data, "StaminaUpdateTime", call.Long("StaminaUpdateTime"));
			UserField field = Aws.Child<UserField>(user, "UserField");
			if (areaId != data.MapAreaID)
			{
				account.BossExp[data.MapAreaID] = field.BossExp;
				int bossExp;
				Aws.Set(field, "BossExp", account.BossExp.TryGetValue(areaId, out bossExp) ? bossExp : 0);
				Aws.Set(data, "MapAreaID", areaId);
				Aws.Set(data, "FieldPos", area.MovePos != string.Empty ? area.MovePos : Rules.StartPos(areaId));
			}
			else if (call.Double("PositionX") == 0 && call.Double("PositionY") == 0)
			{
				// a move to the area one is in, to no place: "go to town" (MoveMenuController.OnPressMoveTown)
				Aws.Set(data, "FieldPos", Tables.Row(TableManager.TableType.AreaData, areaId).GetValue("TownPos"));
			}
			if (call.Double("PositionX") != 0 || call.Double("PositionY") != 0)
			{
				Aws.Set(data, "FieldPos", string.Format("({0},{1})", call.Str("PositionX"), call.Str("PositionY")));
			}
			account.BattleEnemy = string.Empty;
			Rules.FieldEnemies(user, account);
			return UserRequests.LoginAnswer(call);
		}

		// {UserID, BossExp, KillCounts[{PatternID, Count}]} (church, debug) -> the login answer.
		static string SetBossExp(Call call)
		{
			Dictionary<string, int> counts = new Dictionary<string, int>();
			foreach (Call kill in call.List("KillCounts"))
			{
				counts[kill.Str("PatternID")] = kill.Int("Count");
			}
			SetBossExp(call.User, call.Account, Math.Max(call.Int("BossExp"), 0), counts);
			return UserRequests.LoginAnswer(call);
		}

		/// <summary>Sets the area's boss exp and the defeat counts of its patterns (those not given: 0), then its enemies.</summary>
		public static void SetBossExp(UserLoginData user, Account account, int bossExp, Dictionary<string, int> counts)
		{
			string area = user.UserData.MapAreaID;
			Aws.Set(Aws.Child<UserField>(user, "UserField"), "BossExp", bossExp);
			foreach (CsvObject row in Tables.Rows(TableManager.TableType.FieldData, area))
			{
				string pattern = Tables.Wrap<FieldData>(row).PatternID;
				int count;
				Rules.SetKillCount(account, area, pattern, counts.TryGetValue(pattern, out count) ? count : 0);
			}
			Rules.FieldEnemies(user, account);
		}
	}
}
