using Data;
using GameServer;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Messages, achievements and friends, from the Player's start, driven by taps.
	public class SocialTests : MenuJobTests
	{
		// A child of the n-th row ("List/Message(Clone)#2").
		static Transform RowChild(string row, string child)
		{
			GameObject found = Player.Find(row);
			return found == null ? null : found.transform.Find(child);
		}

		[Fact]
		public void Messages_ReceiveOne_ThenAll_PresentsReachTheUser()
		{
			int userId = OnTheMap().UserData.UserID;
			GameServer.Server.SendMessage(userId, "Welcome", "A welcome present", "(Crystal:5)");
			GameServer.Server.SendMessage(userId, "Sorry", "For the maintenance", "(Gold:100)");
			GameServer.Server.SendMessage(userId, "Thanks", "For playing", "(Crystal:3)");
			MenuController menu = LoginAgain();
			EngineHost.Run(10f);

			Tap("Map(Clone)", "OnPressGoMessageList");
			Assert.True(RunUntil(() => Player.Find("List/Message(Clone)#3") != null));
			Assert.Equal("Welcome", RowChild("List/Message(Clone)#1", "Title").GetComponent<UILabel>().text);
			Tap("List/Message(Clone)#1", "OnPress");
			Assert.Equal("A welcome present", Label("YesNoDialog(Clone)/Message"));
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal(string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_Receive"), 1), Label("OKDialog(Clone)/Message"));
			Assert.Equal(15, StoredUser().UserData.CrystalTotal);
			Assert.Equal(15, menu.UserData.CrystalTotal);
			Tap("OKDialog(Clone)", "OnPressOK");

			Tap("Messages(Clone)", "ReceiveAll");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal(string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_Receive"), 2), Label("OKDialog(Clone)/Message"));
			UserLoginData saved = StoredUser();
			Assert.Equal(18, saved.UserData.CrystalTotal);
			Assert.Equal(2100, saved.UserData.Gold);
			Assert.All(saved.UserMessage.Items, m => Assert.Equal(1, m.Received));
			Assert.Equal(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_NoMsg"), Label("Messages(Clone)/Num"));
		}

		[Fact]
		public void Achievement_Received_RewardReachesTheUser_RowShowsReceived()
		{
			// the free gacha of the first demos (demo0001_3) reached the first gacha achievement
			MenuController menu = OnTheMap();
			Tap("Map(Clone)", "OnPressGoAchievement");
			Assert.True(RunUntil(() => Player.Find("List/Achieve(Clone)#1") != null));
			Assert.Null(Player.Find("List/Achieve(Clone)#2"));
			Assert.Equal(Table.TableManager.GetAchieveTable()[2].Title, RowChild("List/Achieve(Clone)#1", "Title").GetComponent<UILabel>().text);
			Assert.True(RowChild("List/Achieve(Clone)#1", "New").gameObject.activeSelf);
			Tap("List/Achieve(Clone)#1", "EmitClick");
			Assert.Equal("1/1", Label("AchievementList(Clone)/Dialog/CurrentNum"));
			Tap("AchievementList(Clone)", "Receive");
			Assert.True(RunUntil(() => RowChild("List/Achieve(Clone)#1", "Received").gameObject.activeSelf && GameObject.Find("AchievementList(Clone)/Dialog") == null));
			Assert.Equal(3000, StoredUser().UserData.Gold);
			Assert.Equal(1, StoredUser().UserFlag.GetFlagValue("GET-GachaCount-1"));
			Assert.Equal("3000", Label("Header(Clone)/label:current-gold({0})"));
		}

		// The first row's button (hire, unfollow, follow back), confirmed.
		static void PressFirstUser()
		{
			EngineHost.Run(0.5f);
			Tap("User(Clone)/Button#1", "OnClick");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
		}

		// Option -> friends -> a list ("ShowFollowingList", "ShowFollowerList").
		static void OpenFriendList(string list)
		{
			Tap("Footer(Clone)", "OnPressOther");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Option(Clone)") != null));
			Tap("Option(Clone)", "OnPressGoFriendMenu");
			Assert.True(RunUntil(() => GameObject.Find("Menu/FriendMenu(Clone)") != null));
			Tap("FriendMenu(Clone)", list);
		}

		static MenuController WithHeroCast(out int heroId)
		{
			MenuController menu = SecondPlayerOnTheMap(out heroId);
			Tap("Map(Clone)", "SearchAdventurer");
			Assert.True(RunUntil(() => Player.Find("User(Clone)/Name#1") != null));
			Assert.Equal("Hero", Label("User(Clone)/Name#1"));
			PressFirstUser();
			Tap("OKDialog(Clone)", "OnPressOK");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			return menu;
		}

		[Fact]
		public void Adventurer_Cast_StandsOnTheMap_FollowThenUnfollowInFollowings()
		{
			int heroId;
			MenuController menu = WithHeroCast(out heroId);
			Assert.Equal(heroId, StoredUser().UserData.FriendID);
			Assert.Equal(Rules.FriendBattles, StoredUser().UserData.FriendCount);
			Assert.Equal(menu.UserData.FriendData.LeaderUnit.UnitID, Find<FieldMapUIController>().unitIcon.UnitData.UnitID);

			Tap("Map(Clone)", "SearchAdventurer");
			Assert.True(RunUntil(() => GameObject.Find("Menu/CurrentFriend(Clone)") != null));
			Assert.Equal("Hero", Label("CurrentFriend(Clone)/User/Name"));
			// the friend's leader has no favourite
			Tap("CurrentFriend(Clone)", "ShowFriendDetail");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Detail(Clone)") != null));
			Assert.Null(GameObject.Find("Detail(Clone)/Favorite"));
			Tap("Detail(Clone)", "OnPressPopPanel");		// its back button: the UI shown again, the panel popped
			Tap("Detail(Clone)", "PopMenu");
			Assert.True(RunUntil(() => GameObject.Find("Menu/CurrentFriend(Clone)") != null));
			Tap("CurrentFriend(Clone)", "FollowFriend");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Tap("OKDialog(Clone)", "OnPressOK");
			Assert.Contains(heroId, GameServer.Users.LoadAccount(menu.UserData.UserID).Following);
			Assert.Null(GameObject.Find("CurrentFriend(Clone)/FollowButton"));
			Assert.NotNull(GameObject.Find("CurrentFriend(Clone)/UnfollowButton"));

			OpenFriendList("ShowFollowingList");
			Assert.True(RunUntil(() => Player.Find("Followings(Clone)/ScrollView/List/User(Clone)/Name#1") != null));
			Assert.Equal("Hero", Label("Followings(Clone)/ScrollView/List/User(Clone)/Name#1"));
			Assert.Equal("1", Label("Followings(Clone)/FriendNum"));
			PressFirstUser();
			Assert.Empty(GameServer.Users.LoadAccount(menu.UserData.UserID).Following);
			Assert.Equal(0, menu.UserData.FriendNum);
		}

		[Fact]
		public void Follower_IsFollowedBack_InFollowers()
		{
			int heroId;
			MenuController menu = SecondPlayerOnTheMap(out heroId);
			GameServer.Account hero = GameServer.Users.LoadAccount(heroId);
			hero.Following.Add(menu.UserData.UserID);		// Hero followed Ace meanwhile
			GameServer.Users.SaveAccount(hero);

			OpenFriendList("ShowFollowerList");
			Assert.True(RunUntil(() => Player.Find("User(Clone)/Name#1") != null));
			Assert.Equal("Hero", Label("User(Clone)/Name#1"));
			PressFirstUser();
			Assert.Contains(heroId, GameServer.Users.LoadAccount(menu.UserData.UserID).Following);
			Assert.Equal(1, menu.UserData.FriendNum);
		}

		[Fact]
		public void Follow_PastFriendMax_IsRefused()
		{
			int heroId;
			MenuController menu = WithHeroCast(out heroId);
			UserLoginData user = StoredUser();
			GameServer.Aws.Set(user.UserData, "FriendMax", 0);
			GameServer.Users.Save(user);

			Tap("Map(Clone)", "SearchAdventurer");
			Assert.True(RunUntil(() => GameObject.Find("Menu/CurrentFriend(Clone)") != null));
			Tap("CurrentFriend(Clone)", "FollowFriend");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.EndsWith("Following too many", Label("OKDialog(Clone)/Message"));
			Assert.Empty(GameServer.Users.LoadAccount(menu.UserData.UserID).Following);
		}

		[Fact]
		public void ByeFriend_LeavesTheFriendSlot_AndOpensAdventurer()
		{
			int heroId;
			MenuController menu = WithHeroCast(out heroId);
			Tap("Map(Clone)", "SearchAdventurer");
			Assert.True(RunUntil(() => GameObject.Find("Menu/CurrentFriend(Clone)") != null));
			System.Func<WWWRequest, WWWResponse> server = WWW.Handler;
			WWW.Handler = null;		// no answer: the error is told and the menu is free again
			Tap("CurrentFriend(Clone)", "FindAnother");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Null(GameObject.Find("Protector(Clone)"));
			WWW.Handler = server;
			Tap("OKDialog(Clone)", "OnPressOK");
			Tap("CurrentFriend(Clone)", "FindAnother");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Adventurer(Clone)") != null));
			Assert.Equal(0, StoredUser().UserData.FriendID);
			Assert.False(menu.UserData.HasFriend());
		}
	}
}
