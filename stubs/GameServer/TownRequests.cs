// Part of the stand-in of the game's server: the town family (/cast/draw, /town/*, /item/*): hiring, the inn, the storage, items.
using System;
using System.Collections.Generic;
using Data;
using Table;

namespace GameServer
{
	public static class TownRequests
	{
		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/cast/draw"] = Draw;
			routes["/town/rest"] = Rest;
			routes["/town/storage/list"] = StorageList;
			routes["/town/storage/sell"] = StorageSell;
			routes["/town/storage/take"] = StorageTake;
			routes["/item/use"] = UseItem;
			routes["/item/useExt"] = UseItem;
		}

		// {UserID, TableID, DrawNum} -> UserLoginData with CastUnitData: the GachaTableInfo row's Price in its Currency (Crystal / FP; a free one gives its units once per user),
		// each unit the first of its Units "(UnitID:weight,...)" whose running weight passes a number from the user and the draw count.
		static string Draw(Call call)
		{
			UserLoginData user = call.User;
			Account account = call.Account;
			CsvObject row = Tables.Row(TableManager.TableType.GachaTableInfo, call.Str("TableID"));
			int count = call.Int("DrawNum");
			if (row == null || count < 1)
			{
				throw new ServerError(404, "No gacha " + call.Str("TableID"));
			}
			if (Tables.Wrap<GachaTableInfo>(row).Price == 0 && account.FreeDraws.Contains(call.Str("TableID")))
			{
				// drawn already (the first demo played again after a restart): nothing more is given, the cast is empty
				Aws.SetRaw(user, "CastUnitData", new UserParty(null, null));
				return Aws.Json(user);
			}
			if (user.UserParty.items.Count + count > user.UserData.UnitBox)
			{
				throw new ServerError(409, "The unit box is full");
			}
			Rules.Pay(user.UserData, row.GetValue("Currency"), Tables.Wrap<GachaTableInfo>(row).Price);
			if (Tables.Wrap<GachaTableInfo>(row).Price == 0)
			{
				account.FreeDraws.Add(call.Str("TableID"));
			}
			List<string[]> units = Rules.List(row.GetValue("Units"));
			int total = 0;
			foreach (string[] unit in units)
			{
				total += int.Parse(unit[1]);
			}
			UserParty cast = new UserParty(null, null);
			for (int i = 0; i < count; i++)
			{
				int number = (int)(Convert.ToUInt32(Util.Digest.GetSHA256(user.UserData.UserID + ":" + account.Draws++).Substring(0, 8), 16) % (uint)total);
				foreach (string[] unit in units)
				{
					number -= int.Parse(unit[1]);
					if (number < 0)
					{
						cast.items.Add(Rules.AddUnit(user, account, unit[0], 1));
						break;
					}
				}
			}
			Rules.Count(user, "GachaCount");
			call.Save();
			Aws.SetRaw(user, "CastUnitData", cast);
			return Aws.Json(user);
		}

		// {UserID, HealAmount} -> UserLoginData: the inn costs 1 gold per HP healed (the party's HP is the device's).
		static string Rest(Call call)
		{
			Rules.Pay(call.User.UserData, "Gold", Math.Max(call.Int("HealAmount"), 0));
			call.Save();
			return Aws.Json(call.User);
		}

		static List<TownStorageData> Stored(UserLoginData user, Call call, string allField)
		{
			List<TownStorageData> list = new List<TownStorageData>();
			List<string> ids = new List<string>(call.Strs("InstanceIDs"));
			foreach (TownStorageData stored in Aws.Child<TownStorage>(user, "TownUnitStorage").items)
			{
				if (call.Int(allField) != 0 || ids.Remove(stored.Unit.InstanceID))
				{
					list.Add(stored);
				}
			}
			if (ids.Count > 0 || list.Count == 0)
			{
				throw new ServerError(400, "No such unit in the storage");
			}
			foreach (TownStorageData stored in list)
			{
				user.TownUnitStorage.items.Remove(stored);
			}
			return list;
		}

		// {UserID} -> the storage: {"TownUnitStorage": [...]}, read into a Data.TownStorage root.
		static string StorageList(Call call)
		{
			return "{\"TownUnitStorage\": " + Aws.Json(Aws.Child<TownStorage>(call.User, "TownUnitStorage").items) + "}";
		}

		// {UserID, SellAll, InstanceIDs[]} -> TownSellData {UserData, TownUnitStorage, SoldPrice}.
		static string StorageSell(Call call)
		{
			UserLoginData user = call.User;
			long gold = 0;
			foreach (TownStorageData stored in Stored(user, call, "SellAll"))
			{
				gold += Tables.Unit(stored.Unit.UnitID).SellPrice * stored.Unit.UnitLv;
			}
			Aws.Set(user.UserData, "Gold", user.UserData.Gold + gold);
			call.Save();
			TownSellData sold = new TownSellData();
			Aws.SetRaw(sold, "UserData", user.UserData);
			Aws.SetRaw(sold, "TownUnitStorage", user.TownUnitStorage);
			Aws.Set(sold, "SoldPrice", gold);
			return Aws.Json(sold);
		}

		// {UserID, TakeAll, InstanceIDs[]} -> UserLoginData: the units go back to the party if the unit box has room.
		static string StorageTake(Call call)
		{
			UserLoginData user = call.User;
			List<TownStorageData> taken = Stored(user, call, "TakeAll");
			if (user.UserParty.items.Count + taken.Count > user.UserData.UnitBox)
			{
				throw new ServerError(409, "The unit box is full");
			}
			foreach (TownStorageData stored in taken)
			{
				user.UserParty.items.Add(stored.Unit);
			}
			call.Save();
			return Aws.Json(user);
		}

		// /item/use {UserID, ItemID} -> the user's items {"UserItem": [...]} (the effect on HP is the device's).
		// /item/useExt {UserID, UnitInsID, ItemID, typeName, value} -> UserLoginData: the ItemData row's Effect "(HPExt:10)" adds to the unit.
		static string UseItem(Call call)
		{
			UserLoginData user = call.User;
			ItemData item = Tables.Get<ItemData>(TableManager.TableType.ItemData, call.Str("ItemID"));
			if (item == null)
			{
				throw new ServerError(404, "No item " + call.Str("ItemID"));
			}
			Rules.AddItem(Aws.Child<UserItem>(user, "UserItem").items, item.ItemID, -1);
			if (call.Path == "/item/use")
			{
				call.Save();
				return "{\"UserItem\": " + Aws.Json(user.UserItem.items) + "}";
			}
			Data.UnitData unit = Rules.PartyUnit(user, call.Str("UnitInsID"));
			string[] effect = item.Effect.Split("(),: ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			System.Reflection.PropertyInfo ext = effect.Length == 2 ? typeof(Data.UnitData).GetProperty(effect[0]) : null;
			if (ext == null || ext.PropertyType != typeof(int) || !effect[0].EndsWith("Ext"))
			{
				throw new ServerError(400, "The item " + item.ItemID + " is not for a unit");
			}
			Aws.Set(unit, effect[0], (int)ext.GetValue(unit) + int.Parse(effect[1]));
			call.Save();
			return Aws.Json(user);
		}
	}
}
