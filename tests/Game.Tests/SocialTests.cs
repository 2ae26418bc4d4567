using Data;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Messages, achievements and friends (issue 12), from the Player's start, driven by taps.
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
			EngineHost.Reset();
			Boot();
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			EngineHost.Run(10f);
			MenuController menu = Find<MenuController>();

			Tap("Map(Clone)", "OnPressGoMessageList");
			Assert.True(RunUntil(() => Player.Find("List/Message(Clone)#3") != null));
			Assert.Equal("Welcome", RowChild("List/Message(Clone)#1", "Title").GetComponent<UILabel>().text);
			Tap("List/Message(Clone)#1", "OnPress");
			Assert.Equal("A welcome present", Label("YesNoDialog(Clone)/Message"));
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal(string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_Receive"), 1), Label("OKDialog(Clone)/Message"));
			Assert.Equal(15, ServerUser(menu).UserData.CrystalTotal);
			Assert.Equal(15, menu.UserData.CrystalTotal);
			Tap("OKDialog(Clone)", "OnPressOK");

			Tap("Messages(Clone)", "ReceiveAll");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal(string.Format(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_Receive"), 2), Label("OKDialog(Clone)/Message"));
			UserLoginData saved = ServerUser(menu);
			Assert.Equal(18, saved.UserData.CrystalTotal);
			Assert.Equal(2100, saved.UserData.Gold);
			Assert.All(saved.UserMessage.Items, m => Assert.Equal(1, m.Received));
			Assert.Equal(Common.LocalizeManager.GetLocalizeString("SysMsg_MessageList_NoMsg"), Label("Messages(Clone)/Num"));
		}

		[Fact]
		public void Achievement_Received_RewardReachesTheUser_RowShowsReceived()
		{
			MenuController menu = OnTheMap();
			Tap("Footer(Clone)", "OnPressGacha");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Gacha(Clone)") != null));
			Tap("Gacha(Clone)", "PremiumFree01");
			Assert.True(RunUntil(() => GameObject.Find("Menu/GachaCast(Clone)") != null && Label("GachaCast(Clone)/Name") != string.Empty));
			Tap("GachaCast(Clone)", "Next");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Gacha(Clone)") != null));
			Tap("Footer(Clone)", "OnPressMap");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));

			Tap("Map(Clone)", "OnPressGoAchievement");
			Assert.True(RunUntil(() => Player.Find("List/Achieve(Clone)#1") != null));
			Assert.Null(Player.Find("List/Achieve(Clone)#2"));
			Assert.Equal(Table.TableManager.GetAchieveTable()[2].Title, RowChild("List/Achieve(Clone)#1", "Title").GetComponent<UILabel>().text);
			Assert.True(RowChild("List/Achieve(Clone)#1", "New").gameObject.activeSelf);
			Tap("List/Achieve(Clone)#1", "EmitClick");
			Assert.Equal("1/1", Label("AchievementList(Clone)/Dialog/CurrentNum"));
			Tap("AchievementList(Clone)", "Receive");
			Assert.True(RunUntil(() => RowChild("List/Achieve(Clone)#1", "Received").gameObject.activeSelf && GameObject.Find("AchievementList(Clone)/Dialog") == null));
			Assert.Equal(3000, ServerUser(menu).UserData.Gold);
			Assert.Equal(1, ServerUser(menu).UserFlag.GetFlagValue("GET-GachaCount-1"));
			Assert.Equal("3000", Label("Header(Clone)/label:current-gold({0})"));
		}
	}
}
