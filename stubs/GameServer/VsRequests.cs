// Part of the stand-in of the game's server: the VS family (/vs, /vs/*): VS data, matching, VS battles and results, event rewards, the BP shop, battle stamina.
using System;
using System.Collections.Generic;
using Data;
using Table;

namespace GameServer
{
	public static class VsRequests
	{
		public const long StaminaTime = 30 * 60 * 1000;	// a battle stamina point per 30 min (as VSMenuController counts)
		public const int StaminaPrice = 10;				// crystals for a full battle stamina (VSMenuController checks 10)
		public const int Opponents = 5;
		public const int WinRP = 10, WinBP = 5, LoseBP = 1, WinEP = 10;
		public const string SpRange = "0-50";			// the VS battle's starting SP, percent of each skill's

		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/vs"] = Get;
			routes["/vs/matching"] = Matching;
			routes["/vs/matching/event"] = Matching;
			routes["/vs/create"] = Create;
			routes["/vs/result"] = Result;
			routes["/vs/reward/event"] = Reward;
			routes["/vs/shop/buy"] = ShopBuy;
			routes["/vs/stamina/recover"] = Recover;
			routes["/vs/stamina/recover/free"] = Recover;
		}

		/// <summary>Battle stamina now: the kept value plus a point per StaminaTime since BSUpdateTime, up to BSMax.</summary>
		static int Stamina(UserLoginData user, long now, out long updateTime)
		{
			VsData vs = user.VsData;
			long passed = Math.Max(now - vs.BSUpdateTime, 0);
			int stamina = (int)Math.Min(vs.BattleStamina + passed / StaminaTime, vs.BSMax);
			updateTime = stamina >= vs.BSMax ? now : vs.BSUpdateTime + passed / StaminaTime * StaminaTime;
			return stamina;
		}

		static void SetStamina(UserLoginData user, int stamina, long updateTime)
		{
			foreach (AwsObjectBase target in new AwsObjectBase[] { user.VsData, user.UserData })
			{
				Aws.Set(target, "BattleStamina", stamina);
				Aws.Set(target, "BSUpdateTime", updateTime);
			}
		}

		/// <summary>The VS rank of rank points: the VSRankTable row (not "S") of the highest RankExp reached.</summary>
		static string RankName(int rankPoint)
		{
			VSRankTable best = null;
			foreach (VSRankTable rank in Tables.GetAll<VSRankTable>(TableManager.TableType.VSRankTable))
			{
				if (rank.RankName != "S" && rank.RankExp <= rankPoint && (best == null || rank.RankExp >= best.RankExp))
				{
					best = rank;
				}
			}
			return best != null ? best.RankName : string.Empty;
		}

		static int Ranking(int userId, int rankPoint)
		{
			int ranking = 1;
			foreach (int id in Users.Ids())
			{
				UserLoginData other = Users.Load(id);
				if (id != userId && other.VsData != null && other.VsData.RankPoint > rankPoint)
				{
					ranking++;
				}
			}
			return ranking;
		}

		static int EventRanking(int userId, string eventId, int point)
		{
			int ranking = 1;
			foreach (int id in Users.Ids())
			{
				int other;
				if (id != userId && Users.LoadAccount(id).EventPoints.TryGetValue(eventId, out other) && other > point)
				{
					ranking++;
				}
			}
			return ranking;
		}

		/// <summary>Events ended (no longer in VSEventTable) the user took part in and was not rewarded for.</summary>
		static List<string> EndedEvents(Account account)
		{
			List<string> ended = new List<string>();
			foreach (string eventId in account.EventPoints.Keys)
			{
				if (Tables.Row(TableManager.TableType.VSEventTable, eventId) == null && !account.EventsRewarded.Contains(eventId))
				{
					ended.Add(eventId);
				}
			}
			return ended;
		}

		/// <summary>Brings the user's VsData up to date: rank, ranking, stamina, the open events (VSEventTable), the BP shop (ItemData rows with a Price, not Hidden).</summary>
		static VsData Refresh(UserLoginData user, Account account)
		{
			VsData vs = Aws.Child<VsData>(user, "VsData");
			long updateTime;
			SetStamina(user, Stamina(user, Aws.Now(), out updateTime), updateTime);
			Aws.Set(vs, "RankName", RankName(vs.RankPoint));
			Aws.Set(vs, "Ranking", Ranking(user.UserData.UserID, vs.RankPoint));
			Aws.Set(vs, "HasEventRewards", EndedEvents(account).Count > 0 ? 1 : 0);
			Aws.SetRaw(vs, "Events", null);
			VsEventList events = Aws.Child<VsEventList>(vs, "Events");
			foreach (CsvObject row in Tables.All(TableManager.TableType.VSEventTable))
			{
				VsEventData data = new VsEventData();
				Aws.Fill(data, row);
				Aws.Set(data, "EventScheduleID", data.EventID);
				Aws.Set(data, "EventRewardID", row.GetValue("RewardID"));
				Aws.Set(data, "Desc", Tables.Wrap<VSEventTable>(row).Desc);
				events.items.Add(data);
			}
			Aws.SetRaw(vs, "ParticipatedEvents", null);
			VsParticipatedEvents joined = Aws.Child<VsParticipatedEvents>(vs, "ParticipatedEvents");
			foreach (KeyValuePair<string, int> point in account.EventPoints)
			{
				VsParticipatedEvent data = new VsParticipatedEvent();
				Aws.Set(data, "EventID", point.Key);
				Aws.Set(data, "VSEventSettings", account.EventRewards[point.Key]);
				Aws.Set(data, "Status", Tables.Row(TableManager.TableType.VSEventTable, point.Key) != null ? "Open" : "Closed");
				Aws.Set(data, "Point", point.Value);
				Aws.Set(data, "Ranking", EventRanking(account.UserID, point.Key, point.Value));
				joined.items.Add(data);
			}
			Aws.SetRaw(vs, "ShopList", null);
			VsShopList shop = Aws.Child<VsShopList>(vs, "ShopList");
			foreach (ItemData item in Tables.GetAll<ItemData>(TableManager.TableType.ItemData))
			{
				if (item.Price > 0 && item.Hidden == 0)
				{
					VsShopData data = new VsShopData();
					Aws.Set(data, "Name", item.Name);
					Aws.Set(data, "Desc", item.Desc);
					Aws.Set(data, "Item", "Item:" + item.ItemID);
					Aws.Set(data, "ItemID", item.ItemID);
					Aws.Set(data, "Group", "Item");
					Aws.Set(data, "BattlePoint", item.Price);
					Aws.Set(data, "Amount", 1);
					shop.items.Add(data);
				}
			}
			return vs;
		}

		// {UserID} -> VsData.
		static string Get(Call call)
		{
			VsData vs = Refresh(call.User, call.Account);
			call.Save();
			return Aws.Json(vs);
		}

		/// <summary>A user's VS formation page, null when it holds no unit.</summary>
		static string VsPage(UserLoginData user)
		{
			if (user.VsData == null)
			{
				return null;
			}
			FormationData form = user.UserFormation.GetFormation(user.VsData.CurrentFormation);
			return form != null && Rules.LeaderUnit(user, form.PageID) != null ? form.PageID : null;
		}

		// /vs/matching, /vs/matching/event {UserID, EventScheduleID} -> MatchingData: the other users with a VS formation, nearest rank points first.
		static string Matching(Call call)
		{
			UserLoginData user = call.User;
			Refresh(user, call.Account);
			List<UserLoginData> others = new List<UserLoginData>();
			foreach (int id in Users.Ids())
			{
				UserLoginData other = Users.Load(id);
				if (id != call.UserID && VsPage(other) != null)
				{
					others.Add(other);
				}
			}
			int point = user.VsData.RankPoint;
			others.Sort((a, b) => Math.Abs(a.VsData.RankPoint - point) != Math.Abs(b.VsData.RankPoint - point) ? Math.Abs(a.VsData.RankPoint - point).CompareTo(Math.Abs(b.VsData.RankPoint - point)) : a.UserData.UserID.CompareTo(b.UserData.UserID));
			MatchingData matching = new MatchingData();
			OpponentList list = Aws.Child<OpponentList>(matching, "Opponents");
			for (int i = 0; i < others.Count && i < Opponents; i++)
			{
				UserLoginData other = others[i];
				Opponent opponent = new Opponent();
				long last;
				Aws.Set(opponent, "UserID", other.UserData.UserID);
				Aws.Set(opponent, "UserName", other.UserData.UserName);
				Aws.Set(opponent, "ReferenceID", VsPage(other));
				Aws.Set(opponent, "LastBattleAt", call.Account.LastVsAt.TryGetValue(other.UserData.UserID.ToString(), out last) ? last : 0);
				Aws.SetRaw(opponent, "LeaderUnit", Aws.Copy(Rules.LeaderUnit(other, VsPage(other))));
				OpponentVsData vs = Aws.Child<OpponentVsData>(opponent, "VsData");
				Aws.Set(vs, "RankName", RankName(other.VsData.RankPoint));
				Aws.Set(vs, "TeamPower", other.VsData.TeamPower);
				list.items.Add(opponent);
			}
			call.Save();
			return Aws.Json(matching);
		}

		// {UserID, EnemyID, ReferenceID, EventScheduleID, EventAllStaminaFlag} -> BattleData: the VS formation against the enemy's, for a battle stamina point (all of them when the flag is set).
		static string Create(Call call)
		{
			UserLoginData user = call.User;
			Refresh(user, call.Account);
			UserLoginData enemy = call.Int("EnemyID") != call.UserID ? Users.Load(call.Int("EnemyID")) : null;
			string page = call.Str("ReferenceID") != string.Empty ? call.Str("ReferenceID") : enemy != null ? VsPage(enemy) : null;
			if (enemy == null || page == null || !page.StartsWith("P"))
			{
				throw new ServerError(404, "No such opponent");
			}
			string eventId = call.Str("EventScheduleID");
			if (eventId != string.Empty && Tables.Row(TableManager.TableType.VSEventTable, eventId) == null)
			{
				throw new ServerError(404, "The event is over");
			}
			long updateTime;
			int stamina = Stamina(user, Aws.Now(), out updateTime);
			int used = call.Int("EventAllStaminaFlag") != 0 ? stamina : 1;
			if (stamina < 1)
			{
				throw new ServerError(402, "Not enough battle stamina");
			}
			SetStamina(user, stamina - used, stamina >= user.VsData.BSMax ? Aws.Now() : updateTime);
			BattleData battle = new BattleData();
			Rules.Party(battle, "PlayerParty", Rules.FormationUnits(user, user.VsData.CurrentFormation, false), new string[] { user.UserFormation.GetFormation(user.VsData.CurrentFormation).LeaderID });
			Rules.Party(battle, "EnemyParty", Rules.FormationUnits(enemy, page, false), new string[0]);
			battle.SpRange = SpRange;
			call.Account.VsEnemy = enemy.UserData.UserID;
			call.Account.VsEvent = eventId;
			call.Account.VsStaminaUsed = used;
			call.Save();
			return Aws.Json(battle);
		}

		// {UserID, EnemyID, Win, EventScheduleID} -> VsResult {RPGot, BPGot, EPGot, Ranking, RankPoint}.
		static string Result(Call call)
		{
			UserLoginData user = call.User;
			Account account = call.Account;
			if (account.VsEnemy == 0 || account.VsEnemy != call.Int("EnemyID"))
			{
				throw new ServerError(409, "No such VS battle");
			}
			bool win = call.Int("Win") != 0;
			VsData vs = user.VsData;
			VsResult result = new VsResult();
			Aws.Set(result, "RPGot", win ? WinRP : 0);
			Aws.Set(result, "BPGot", win ? WinBP : LoseBP);
			Aws.Set(vs, "RankPoint", vs.RankPoint + result.RPGot);
			Aws.Set(vs, "BattlePoint", vs.BattlePoint + result.BPGot);
			if (account.VsEvent != string.Empty)
			{
				int points;
				account.EventPoints.TryGetValue(account.VsEvent, out points);
				Aws.Set(result, "EPGot", win ? WinEP * account.VsStaminaUsed : 0);
				account.EventPoints[account.VsEvent] = points + result.EPGot;
				account.EventRewards[account.VsEvent] = Tables.Row(TableManager.TableType.VSEventTable, account.VsEvent).GetValue("RewardID");
				Aws.Set(vs, "LastEventID", account.VsEvent);
			}
			account.LastVsAt[account.VsEnemy.ToString()] = Aws.Now();
			account.VsEnemy = 0;
			account.VsEvent = string.Empty;
			Refresh(user, account);
			Aws.Set(result, "Ranking", vs.Ranking);
			Aws.Set(result, "RankPoint", vs.RankPoint);
			call.Save();
			return Aws.Json(result);
		}

		// {UserID} -> {"UserMessage": [the present box], "RPGot": n, "BPGot": n}: for each RewardID of an ended event, the first
		// VSEventReward row whose Condition fits ("Ranking:a-b", "Point:a-inf"): its RP and BP go to the VS data, the rest to the present box.
		static string Reward(Call call)
		{
			UserLoginData user = call.User;
			Account account = call.Account;
			int rp = user.VsData.RankPoint, bp = user.VsData.BattlePoint;
			foreach (string eventId in EndedEvents(account))
			{
				int point = account.EventPoints[eventId];
				foreach (string rewardId in account.EventRewards[eventId].Split(','))
				{
					foreach (CsvObject row in Tables.Rows(TableManager.TableType.VSEventReward, rewardId))
					{
						VSEventReward reward = Tables.Wrap<VSEventReward>(row);
						string[] condition = reward.Condition.Split(':', '-');
						int value = condition[0] == "Ranking" ? EventRanking(account.UserID, eventId, point) : point;
						int low = int.Parse(condition[1]);
						int high = condition.Length > 2 ? (condition[2] == "inf" ? int.MaxValue : int.Parse(condition[2])) : low;
						if (low <= value && value <= high)
						{
							List<string> points = new List<string>(), others = new List<string>();
							foreach (string[] p in Rules.List(reward.Reward))
							{
								(p[0] == "RP" || p[0] == "BP" ? points : others).Add(string.Join(":", p));
							}
							Rules.Grant(user, account, "(" + string.Join(",", points) + ")");
							if (others.Count > 0)
							{
								MessageRequests.SendMessage(user, account, eventId, reward.Condition, "(" + string.Join(",", others) + ")");
							}
							break;
						}
					}
				}
				account.EventsRewarded.Add(eventId);
			}
			Aws.SetRaw(user, "PresentItem", null);		// Grant's list of what it gave: the answer's sums say it
			rp = user.VsData.RankPoint - rp;
			bp = user.VsData.BattlePoint - bp;
			call.Save();
			return "{\"UserMessage\": " + Aws.Json(Aws.Child<UserMessage>(user, "UserMessage").items) + ", \"RPGot\": " + rp + ", \"BPGot\": " + bp + "}";
		}

		// {UserID, Group, ItemID} -> UserLoginData (VsData.BattlePoint): an item of the BP shop.
		static string ShopBuy(Call call)
		{
			UserLoginData user = call.User;
			VsData vs = Refresh(user, call.Account);
			foreach (VsShopData item in vs.ShopList.items)
			{
				if (item.Group == call.Str("Group") && item.ItemID == call.Str("ItemID"))
				{
					if (vs.BattlePoint < item.BattlePoint)
					{
						throw new ServerError(402, "Not enough BP");
					}
					Aws.Set(vs, "BattlePoint", vs.BattlePoint - item.BattlePoint);
					Rules.Grant(user, call.Account, "(" + item.Item + ":" + item.Amount + ")");
					Aws.SetRaw(user, "PresentItem", null);
					call.Save();
					return Aws.Json(user);
				}
			}
			throw new ServerError(404, "No such item in the BP shop");
		}

		// /vs/stamina/recover {UserID} -> UserLoginData: full battle stamina for StaminaPrice crystals.
		// /vs/stamina/recover/free {UserID} (SNS bonus) -> VsData: full battle stamina.
		static string Recover(Call call)
		{
			UserLoginData user = call.User;
			VsData vs = Refresh(user, call.Account);
			if (vs.BattleStamina >= vs.BSMax)
			{
				throw new ServerError(409, "The battle stamina is full");
			}
			bool free = call.Path.EndsWith("/free");
			if (!free)
			{
				Rules.Pay(user.UserData, "Crystal", StaminaPrice);
			}
			SetStamina(user, vs.BSMax, Aws.Now());
			call.Save();
			return free ? Aws.Json(vs) : Aws.Json(user);
		}
	}
}
