// Part of the stand-in of the game's server: the friend family (/friend/*): adventurers, following, followers, the cast friend.
using System;
using System.Collections.Generic;
using Data;

namespace GameServer
{
	public static class FriendRequests
	{
		public const int SearchCount = 10;

		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/friend/search"] = Search;
			routes["/friend/following"] = Following;
			routes["/friend/follower"] = Follower;
			routes["/friend/follow"] = Follow;
			routes["/friend/unfollow"] = Follow;
			routes["/friend/cast"] = Cast;
			routes["/friend/bye"] = Bye;
		}

		// {UserID} -> FriendData: the first SearchCount other users.
		static string Search(Call call)
		{
			List<int> ids = new List<int>();
			foreach (int id in Users.Ids())
			{
				if (id != call.UserID && ids.Count < SearchCount)
				{
					ids.Add(id);
				}
			}
			return Rules.FriendList(call.Account, ids);
		}

		// {UserID} -> FriendData of the users followed.
		static string Following(Call call)
		{
			return Rules.FriendList(call.Account, call.Account.Following);
		}

		// {UserID} -> FriendData of the users following this one.
		static string Follower(Call call)
		{
			List<int> ids = new List<int>();
			foreach (int id in Users.Ids())
			{
				if (Users.LoadAccount(id).Following.Contains(call.UserID))
				{
					ids.Add(id);
				}
			}
			return Rules.FriendList(call.Account, ids);
		}

		static int Other(Call call)
		{
			int friendId = call.Int("FriendID");
			if (friendId == call.UserID || Users.Load(friendId) == null)
			{
				throw new ServerError(404, "No such adventurer");
			}
			return friendId;
		}

		// /friend/follow, /friend/unfollow {UserID, FriendID} -> UserLoginData (FriendNum, the cast friend's IsFollowing).
		static string Follow(Call call)
		{
			UserLoginData user = call.User;
			List<int> following = call.Account.Following;
			int friendId = Other(call);
			if (call.Path == "/friend/follow")
			{
				if (following.Contains(friendId) || following.Count >= user.UserData.FriendMax)
				{
					throw new ServerError(409, following.Contains(friendId) ? "Already followed" : "Following too many");
				}
				following.Add(friendId);
			}
			else if (!following.Remove(friendId))
			{
				throw new ServerError(409, "Not followed");
			}
			Aws.Set(user.UserData, "FriendNum", following.Count);
			if (user.UserData.FriendID == friendId)
			{
				Aws.SetRaw(user.UserData, "FriendData", Rules.FriendOf(call.Account, friendId));
			}
			call.Save();
			return Aws.Json(user);
		}

		// {UserID, FriendID} -> UserLoginData: the adventurer helps for FriendBattles battles.
		static string Cast(Call call)
		{
			UserData data = call.User.UserData;
			int friendId = Other(call);
			Aws.Set(data, "FriendID", friendId);
			Aws.Set(data, "FriendCount", Rules.FriendBattles);
			Aws.SetRaw(data, "FriendData", Rules.FriendOf(call.Account, friendId));
			call.Save();
			return Aws.Json(call.User);
		}

		// {UserID} -> UserLoginData without the cast friend.
		static string Bye(Call call)
		{
			Bye(call.User.UserData);
			call.Save();
			return Aws.Json(call.User);
		}

		public static void Bye(UserData data)
		{
			Aws.Set(data, "FriendID", 0);
			Aws.Set(data, "FriendCount", 0);
			Aws.SetRaw(data, "FriendData", null);
		}
	}
}
