// Part of the stand-in of the game's server: the party family (/party/*, /formation/update, /vs/formation/update, /SetUnitLevel): power-up, evolution, sale, favourite, formations.
using System;
using System.Collections.Generic;
using Data;
using Table;

namespace GameServer
{
	public static class PartyRequests
	{
		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/party"] = Party;
			routes["/party/synthe"] = Synthe;
			routes["/party/evolution"] = Evolution;
			routes["/party/sell"] = Sell;
			routes["/party/favorite"] = Favorite;
			routes["/formation/update"] = UpdateFormation;
			routes["/vs/formation/update"] = UpdateFormation;
		}

		// {UserID} -> UserLoginData.
		static string Party(Call call)
		{
			return Aws.Json(call.User);
		}

		/// <summary>Takes units away as material / for sale: party units, not the target, not favourite, in no formation.</summary>
		static List<Data.UnitData> TakeUnits(UserLoginData user, string[] ids, string targetId)
		{
			List<Data.UnitData> units = new List<Data.UnitData>();
			foreach (string id in ids)
			{
				if (id == string.Empty)
				{
					continue;
				}
				Data.UnitData unit = Rules.PartyUnit(user, id);
				if (id == targetId || units.Contains(unit) || unit.Favorite != 0 || Rules.InFormation(user, id))
				{
					throw new ServerError(400, "The unit " + id + " cannot be used");
				}
				units.Add(unit);
			}
			foreach (Data.UnitData unit in units)
			{
				user.UserParty.items.Remove(unit);
			}
			return units;
		}

		// {UserID, TargetID, SacrificeID[]} -> UserLoginData: exp by Chara.Util.GetSynthExp, +5 LvExt per material of the same EvoGroup, gold RarityInfo.Synthe x Lv x count.
		static string Synthe(Call call)
		{
			UserLoginData user = call.User;
			Data.UnitData target = Rules.PartyUnit(user, call.Str("TargetID"));
			Table.UnitData targetRow = Tables.Unit(target.UnitID);
			List<Data.UnitData> materials = TakeUnits(user, call.Strs("SacrificeID"), target.InstanceID);
			if (materials.Count == 0)
			{
				throw new ServerError(400, "No material");
			}
			RarityInfo rarity = Tables.Get<RarityInfo>(TableManager.TableType.RarityInfo, targetRow.Rarity.ToString());
			Rules.Pay(user.UserData, "Gold", (rarity != null ? rarity.Synthe : 0) * target.UnitLv * materials.Count);
			int exp = 0;
			int lvExt = target.LvExt;
			foreach (Data.UnitData material in materials)
			{
				Table.UnitData materialRow = Tables.Unit(material.UnitID);
				exp += Chara.Util.GetSynthExp(material, materialRow, targetRow);
				if (targetRow.EvoGroup != string.Empty && targetRow.EvoGroup == materialRow.EvoGroup)
				{
					lvExt += 5;
				}
			}
			Aws.Set(target, "LvExt", Math.Min(lvExt, targetRow.LevelLimit - targetRow.LevelMax));
			Rules.AddExp(target, exp);
			call.Save();
			return Aws.Json(user);
		}

		// {UserID, TargetID, SacrificeID[]} -> UserLoginData: at its LevelMax the unit becomes its EvolveTo (Lv 1), for EvoCost gold, its EvoMaterials and EvoSacrifice units.
		static string Evolution(Call call)
		{
			UserLoginData user = call.User;
			Data.UnitData target = Rules.PartyUnit(user, call.Str("TargetID"));
			Table.UnitData row = Tables.Unit(target.UnitID);
			if (row.GetEvolveTo() == null || target.UnitLv < row.LevelMax)
			{
				throw new ServerError(400, "The unit cannot evolve");
			}
			List<string> needed = new List<string>();
			foreach (Data.UnitData unit in row.GetEvoCostSacrifice() ?? new Data.UnitData[0])
			{
				needed.Add(unit.UnitID);
			}
			foreach (Data.UnitData unit in TakeUnits(user, call.Strs("SacrificeID"), target.InstanceID))
			{
				if (!needed.Remove(unit.UnitID))
				{
					throw new ServerError(400, "The unit " + unit.InstanceID + " is not needed");
				}
			}
			if (needed.Count > 0)
			{
				throw new ServerError(400, "Units missing for the evolution");
			}
			foreach (UserMaterialData material in row.GetEvoCostMaterials() ?? new UserMaterialData[0])
			{
				Rules.AddItem(Aws.Child<UserMaterial>(user, "UserMaterial").items, material.ItemID, -material.Num);
			}
			Rules.Pay(user.UserData, "Gold", row.EvoCost);
			string next = row.GetEvolveTo();
			Tables.Unit(next);
			Aws.Set(target, "UnitID", next);
			Aws.Set(target, "UnitLv", 1);
			Aws.Set(target, "UnitExp", 0);
			Rules.Count(user, "UnitEvolution");
			UserUnitBook book = Aws.Child<UserUnitBook>(user, "UserUnitBook");
			if (!book.GetDictionary().ContainsKey(next))
			{
				UserUnitBookData entry = new UserUnitBookData();
				Aws.Set(entry, "UnitID", next);
				Aws.Set(entry, "Owned", 1);
				book.items.Add(entry);
			}
			call.Save();
			return Aws.Json(user);
		}

		// {UserID, TargetID[]} -> UserLoginData: gold SellPrice x Lv each (Chara.Util.GetSellPrice's formula, from the server's table).
		static string Sell(Call call)
		{
			UserLoginData user = call.User;
			List<Data.UnitData> units = TakeUnits(user, call.Strs("TargetID"), null);
			if (units.Count == 0)
			{
				throw new ServerError(400, "No unit to sell");
			}
			long gold = 0;
			foreach (Data.UnitData unit in units)
			{
				gold += Tables.Unit(unit.UnitID).SellPrice * unit.UnitLv;
			}
			Aws.Set(user.UserData, "Gold", user.UserData.Gold + gold);
			call.Save();
			return Aws.Json(user);
		}

		// {UserID, TargetID, IsFavorite} -> status only.
		static string Favorite(Call call)
		{
			Rules.PartyUnit(call.User, call.Str("TargetID")).Favorite = call.Int("IsFavorite") != 0 ? 1 : 0;
			call.Save();
			return "{}";
		}

		// {UserID, CurrentFormation, FormationData[{PageID, UnitInsIDs, LeaderID}], TeamPower} -> status only.
		// Each page holds 12 slots of the user's units (or "0", or "Friend" in a normal page), each unit once, within the rank's UnitCost.
		static string UpdateFormation(Call call)
		{
			UserLoginData user = call.User;
			bool vs = call.Path == "/vs/formation/update";
			UserFormation formations = Aws.Child<UserFormation>(user, "UserFormation");
			foreach (Call page in call.List("FormationData"))
			{
				FormationData form = formations.GetFormation(page.Str("PageID"));
				if (form == null || form.PageID.StartsWith("P") != vs)
				{
					throw new ServerError(400, "No formation " + page.Str("PageID"));
				}
				string[] ids = page.Str("UnitInsIDs").Split(",()".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				List<string> seen = new List<string>();
				int cost = 0;
				foreach (string id in ids)
				{
					if (id == "0" || id == Data.UnitData.FriendInstanceID && !vs)
					{
						continue;
					}
					if (seen.Contains(id))
					{
						throw new ServerError(400, "The unit " + id + " is placed twice");
					}
					seen.Add(id);
					cost += Tables.Unit(Rules.PartyUnit(user, id).UnitID).UnitCost;
				}
				if (ids.Length != 12 || cost > user.UserData.UnitCost)
				{
					throw new ServerError(400, "The formation " + form.PageID + " does not fit");
				}
				form.SetUnitInstanceIds(page.Str("UnitInsIDs"));
				form.LeaderID = page.Str("LeaderID");
			}
			string current = call.Str("CurrentFormation");
			if (formations.GetFormation(current) == null)
			{
				throw new ServerError(400, "No formation " + current);
			}
			if (vs)
			{
				Aws.Set(user.VsData, "CurrentFormation", current);
				Aws.Set(user.VsData, "TeamPower", call.Int("TeamPower"));
			}
			else
			{
				Aws.Set(user.UserData, "CurrentFormation", current);
			}
			call.Save();
			return "{}";
		}

		// Plain form UnitNewLevel={userID, insID, level} (debug): the unit's level and the exp of that level.
		public static string SetUnitLevel(Call call)
		{
			UserLoginData user = Users.Load(call.Int("userID"));
			if (user == null)
			{
				throw new ServerError(404, "Unknown user");
			}
			Data.UnitData unit = Rules.PartyUnit(user, call.Str("insID"));
			Table.UnitData row = Tables.Unit(unit.UnitID);
			int level = Math.Max(1, Math.Min(call.Int("level"), row.LevelMax + unit.LvExt));
			Aws.Set(unit, "UnitLv", level);
			Aws.Set(unit, "UnitExp", Chara.Util.CalcExpFromLv(row, level));
			Users.Save(user);
			return "OK";
		}
	}
}
