using System;
using Data;
using GameServer;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// VS: the lobby, opponents, ID search, BP shop, event rewards and the result, from the Player's start.
	public class VsTests : PlayerTests
	{
		// The player on the map, with the server's stored user changed first (a state earlier play would leave).
		static MenuController Seeded(MenuController menu, Action<UserLoginData, Account> seed)
		{
			UserLoginData user = Users.Load(menu.UserData.UserID);
			Account account = Users.LoadAccount(menu.UserData.UserID);
			seed(user, account);
			Users.Save(user);
			Users.SaveAccount(account);
			return menu;
		}

		// Footer -> VS: the lobby once VsData has come.
		static void OpenLobby()
		{
			Tap("Footer(Clone)", "OnPressVS");
			Assert.True(RunUntil(() => GameObject.Find("Menu/VS(Clone)") != null && Label("VS(Clone)/BSTime") != string.Empty));
		}

		static int StarsShown()
		{
			return Array.FindAll(Find<VSMenuController>().bsStarSprites_, star => star.gameObject.activeSelf).Length;
		}

		static void SetBattleStamina(UserLoginData user, int stamina)
		{
			Aws.Set(user.VsData, "BattleStamina", stamina);
			Aws.Set(user.VsData, "BSUpdateTime", Aws.Now());
		}

		static string OKMessage()
		{
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			return Label("OKDialog(Clone)/Message");
		}

		// Lobby -> Opponents -> a row -> Yes: the VS battle is asked for and the Battle scene loads with its data.
		static BattleFieldData BattleFirstOpponent()
		{
			Assert.True(RunUntil(() => GameObject.Find("Opponents(Clone)/Table/OpponentIcon(Clone)") != null));
			Tap("Opponents(Clone)/Table/OpponentIcon(Clone)", "OnPress");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => Find<Battle.BattleController>() != null));
			Assert.Equal(Network.NetworkStatus.Succeeded, Network.VsBattleRequest.Status);
			return (BattleFieldData)LoadingController.GetTransferData();
		}

		[Fact]
		public void Lobby_ShowsRankBPStamina_RefillsForCrystals_RefusesWithoutCrystals()
		{
			MenuController menu = Seeded(StartOnMap(), (user, account) => SetBattleStamina(user, 2));
			OpenLobby();
			Assert.Equal(MenuController.UIPanelType.VS, menu.CurrentType);
			Assert.Equal("順位：1位", Label("VS(Clone)/Ranking"));
			Assert.Equal("(0/100)", Label("VS(Clone)/Exp"));
			Assert.Equal("0 BP", Label("VS(Clone)/BP"));
			Assert.Equal("0 EP", Label("VS(Clone)/EP"));
			Assert.Equal("D", Find<VSMenuController>().rankSprite_.spriteName);
			Assert.Equal(2, StarsShown());
			Assert.StartsWith("次の回復まで 29:", Label("VS(Clone)/BSTime"));

			Tap("VS(Clone)", "OnPressBSRecover");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.Equal("バトルスタミナが回復しました。", OKMessage());
			UserLoginData saved = Users.Load(menu.UserData.UserID);
			Assert.Equal(5, saved.VsData.BattleStamina);
			Assert.Equal(0, saved.UserData.CrystalTotal);
			Assert.Equal(0, menu.UserData.CrystalTotal);
			EngineHost.Step();
			Assert.Equal(5, StarsShown());
			Assert.Equal("---", Label("VS(Clone)/BSTime"));
			Tap("OKDialog(Clone)", "OnPressOK");

			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") == null));
			Tap("VS(Clone)", "OnPressBSRecover");
			Assert.Equal("クリスタルが足りません。", OKMessage());
		}

		[Fact]
		public void Lobby_NoBattleStamina_RefusesBattles_ShareRefillsItFree()
		{
			MenuController menu = Seeded(StartOnMap(), (user, account) => SetBattleStamina(user, 0));
			OpenLobby();
			Assert.Equal(0, StarsShown());
			Tap("VS(Clone)", "OnPressMatching");
			Assert.Equal("バトルスタミナが足りません。", OKMessage());
			Assert.Equal(MenuController.UIPanelType.VS, menu.CurrentType);
			Tap("OKDialog(Clone)", "OnPressOK");

			// SNS share: the share sheet takes the app to the background and back, then the free refill is asked for.
			Tap("VS(Clone)", "OnPressSnsRecoverStamina");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => StarsShown() == 5));
			Assert.Equal(5, Users.Load(menu.UserData.UserID).VsData.BattleStamina);
			Assert.Equal(10, Users.Load(menu.UserData.UserID).UserData.CrystalTotal);
			Assert.NotNull(GameObject.Find("VS(Clone)/SnsButton/Cover"));
		}

		[Fact]
		public void Lobby_EndedEventRewards_BPToTheVsData_OthersToThePresentBox_AndTheRewardDialog()
		{
			// EV000 is over: ranked first (EVR001: 10 crystals) with 150 EP (EVR002: 100 BP)
			MenuController menu = Seeded(StartOnMap(), (user, account) =>
			{
				account.EventPoints["EV000"] = 150;
				account.EventRewards["EV000"] = "EVR001,EVR002";
			});
			OpenLobby();
			Assert.Equal("受け取りました：100 BP\nほかの報酬はメッセージを確認してください。", OKMessage());
			Assert.Equal("Info", Label("OKDialog(Clone)/Title"));
			UserLoginData saved = Users.Load(menu.UserData.UserID);
			Assert.Equal(100, saved.VsData.BattlePoint);
			Assert.Equal(new[] { "(Crystal:10)" }, saved.UserMessage.items.ConvertAll(m => m.Attachment));
			Assert.Equal(new[] { "(Crystal:10)" }, menu.LoginData.UserMessage.items.ConvertAll(m => m.Attachment));
			Assert.Contains("EV000", Users.LoadAccount(menu.UserData.UserID).EventsRewarded);

			// the lobby shows the VsData read before the rewards for 30 s; the next start's lobby shows the BP
			LoginAgain();
			OpenLobby();
			Assert.Equal("100 BP", Label("VS(Clone)/BP"));
		}

		[Fact]
		public void Lobby_FormationButton_OpensTheFormationInPvpMode()
		{
			MenuController menu = StartOnMap();
			OpenLobby();
			Tap("VS(Clone)", "OnPressFormation");
			EngineHost.Step();
			Assert.Equal(MenuController.UIPanelType.Formation, menu.CurrentType);
		}

		[Fact]
		public void Opponents_OtherUser_VsBattleRequest_LoadsThePvpBattle()
		{
			int enemy;
			MenuController menu = SecondPlayerOnTheMap(out enemy);
			OpenLobby();
			Tap("VS(Clone)", "OnPressMatching");
			Assert.True(RunUntil(() => GameObject.Find("Opponents(Clone)/Table/OpponentIcon(Clone)") != null));
			Assert.Equal("Hero", Label("OpponentIcon(Clone)/Name"));
			Assert.Equal("D", Label("OpponentIcon(Clone)/Rank"));

			BattleFieldData battle = BattleFirstOpponent();
			Assert.Equal(BattleModeType.Pvp, battle.battleMode);
			Assert.Equal(enemy, battle.VsEnemyID);
			Assert.Equal(menu.UserData.UserID, battle.loginData.UserData.UserID);
			BattleData data = new BattleData();
			AwsJsonSerializer.Serialize(Network.VsBattleRequest.Result, data);
			Assert.Equal(3, data.PlayerParty.UnitDetail.items.Count);
			Assert.Equal(3, data.EnemyParty.UnitDetail.items.Count);
			Assert.Equal(4, Users.Load(menu.UserData.UserID).VsData.BattleStamina);
			Assert.Equal(enemy, Users.LoadAccount(menu.UserData.UserID).VsEnemy);
		}

		[Fact]
		public void EventMatching_PartyMeetsTheRegulation_LoadsThePvpEveBattle()
		{
			int enemy;
			MenuController menu = SecondPlayerOnTheMap(out enemy);
			OpenLobby();
			Tap("VS(Clone)/EventButton", "OnClick");
			Assert.Equal(MenuController.UIPanelType.Opponents, menu.CurrentType);
			BattleFieldData battle = BattleFirstOpponent();
			Assert.Equal(BattleModeType.PvpEve, battle.battleMode);
			Assert.Equal(enemy, battle.VsEnemyID);
			Assert.Equal("EV001", battle.VsEventData.EventScheduleID);
			Assert.Equal("EV001", Users.LoadAccount(menu.UserData.UserID).VsEvent);
			Assert.Equal(4, Users.Load(menu.UserData.UserID).VsData.BattleStamina);
		}

		[Fact]
		public void IDSearch_FindsTheUser_AndBattlesThem()
		{
			int enemy;
			MenuController menu = SecondPlayerOnTheMap(out enemy);
			OpenLobby();
			Tap("VS(Clone)", "OnPressIDSearch");
			Assert.True(RunUntil(() => GameObject.Find("Menu/VsIDSearch(Clone)") != null));
			Assert.Equal(menu.UserData.SearchID, Label("VsIDSearch(Clone)/Code/Label"));
			Tap("VsIDSearch(Clone)/SearchField", "Insert", Users.Load(enemy).UserData.SearchID.ToLowerInvariant());
			Tap("VsIDSearch(Clone)", "Search");
			Assert.True(RunUntil(() => GameObject.Find("YesNoDialog(Clone)") != null));
			Assert.Equal("Heroと対戦しますか？", Label("YesNoDialog(Clone)/Message"));
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => Find<Battle.BattleController>() != null));
			BattleFieldData battle = (BattleFieldData)LoadingController.GetTransferData();
			Assert.Equal(BattleModeType.Pvp, battle.battleMode);
			Assert.Equal(enemy, battle.VsEnemyID);
			Assert.Equal(enemy, Users.LoadAccount(menu.UserData.UserID).VsEnemy);
		}

		[Fact]
		public void IDSearch_UnknownID_ShowsTheError()
		{
			StartOnMap();
			OpenLobby();
			Tap("VS(Clone)", "OnPressIDSearch");
			Assert.True(RunUntil(() => GameObject.Find("Menu/VsIDSearch(Clone)") != null));
			Tap("VsIDSearch(Clone)/SearchField", "Insert", "0000000000");
			Tap("VsIDSearch(Clone)", "Search");
			Assert.Equal("404 Not Found\nNo user of that ID", OKMessage());
			Assert.Null(GameObject.Find("YesNoDialog(Clone)"));
		}

		[Fact]
		public void BPShop_Buy_TheItemReachesTheUser_AndBPFalls()
		{
			MenuController menu = Seeded(StartOnMap(), (user, account) => Aws.Set(user.VsData, "BattlePoint", 35));
			OpenLobby();
			Tap("VS(Clone)", "OnPressBPShop");
			Assert.True(RunUntil(() => GameObject.Find("VsShopList(Clone)/Table/BPShopItem(Clone)") != null));
			Assert.Equal("35", Label("VsShopList(Clone)/BP"));
			Assert.Equal("ポーション", Label("BPShopItem(Clone)/Name"));
			Assert.Equal("10 BP", Label("BPShopItem(Clone)/Rate"));
			Tap("BPShopItem(Clone)", "OnPressItem");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.Equal("交換しました。", OKMessage());
			Assert.Equal("25", Label("VsShopList(Clone)/BP"));
			UserLoginData saved = Users.Load(menu.UserData.UserID);
			Assert.Equal(25, saved.VsData.BattlePoint);
			Assert.Contains(saved.UserItem.items, i => i.ItemID == "I0001" && i.Num == 1);
			Assert.Contains(menu.LoginData.UserItem.items, i => i.ItemID == "I0001" && i.Num == 1);
		}

		[Fact]
		public void BPShop_TooFewBP_IsRefused()
		{
			MenuController menu = Seeded(StartOnMap(), (user, account) => Aws.Set(user.VsData, "BattlePoint", 20));
			OpenLobby();
			Tap("VS(Clone)", "OnPressBPShop");
			Assert.True(RunUntil(() => Player.Find("VsShopList(Clone)/Table/BPShopItem(Clone)#3") != null));
			Tap("VsShopList(Clone)/Table/BPShopItem(Clone)#3", "OnPressItem");
			Assert.Equal("BPが足りません。", OKMessage());
			Assert.Null(GameObject.Find("YesNoDialog(Clone)"));
			Assert.Equal(20, Users.Load(menu.UserData.UserID).VsData.BattlePoint);
		}

		[Fact]
		public void EventRewards_ListTheRewards_ConditionsAndReachedMarks()
		{
			Seeded(StartOnMap(), (user, account) =>
			{
				account.EventPoints["EV001"] = 150;
				account.EventRewards["EV001"] = "EVR001,EVR002";
				Aws.Set(user.VsData, "LastEventID", "EV001");
			});
			OpenLobby();
			Assert.Equal("150 EP", Label("VS(Clone)/EP"));
			Assert.Equal("順位：1位", Label("VS(Clone)/EventRanking"));
			Tap("VS(Clone)", "PushVsParticipated");
			Assert.True(RunUntil(() => Player.Find("VsEventItemsPanel(Clone)/Table/EventRewardIcon(Clone)#4") != null));
			Assert.Equal("150 EP", Label("VsEventItemsPanel(Clone)/EP"));
			Assert.Equal("順位：1位", Label("VsEventItemsPanel(Clone)/Ranking"));
			string[] rows = { "1位 ～ 10位|クリスタル|10 個", "11位 ～ 100位|ポーション|3 個", "EP 100P以上|バトルポイント|100 BP", "EP 1000P以上|イグニス|Lv10" };
			for (int i = 0; i < rows.Length; i++)
			{
				string row = "VsEventItemsPanel(Clone)/Table/EventRewardIcon(Clone)#" + (i + 1);
				GameObject icon = Player.Find(row);
				Assert.Equal(rows[i], icon.transform.Find("Name").GetComponent<UILabel>().text + "|" + icon.transform.Find("Desc").GetComponent<UILabel>().text + "|" + icon.transform.Find("Num").GetComponent<UILabel>().text);
			}
			ListEventItemIcon[] icons = GameObject.Find("VsEventItemsPanel(Clone)/Table").GetComponentsInChildren<ListEventItemIcon>();
			Assert.Equal(new[] { false, false, true, false }, Array.ConvertAll(icons, icon => icon.ItemGetIcon.activeSelf));
		}

		[Fact]
		public void Result_AfterAWin_ShowsRPBPAndRankUp_OKGoesBackToTheVsLobby()
		{
			// a party grown stronger than the rival's (a new player's) wins
			int enemy;
			MenuController menu = Seeded(SecondPlayerOnTheMap(out enemy), (user, account) =>
			{
				Aws.Set(user.VsData, "RankPoint", 95);
				foreach (UnitData unit in user.UserParty.Items)
				{
					Aws.Set(unit, "UnitLv", 30);
				}
			});
			OpenLobby();
			Tap("VS(Clone)", "OnPressMatching");
			BattleFirstOpponent();
			Assert.True(RunUntil(() => GameObject.Find("BattleUI(Clone)") != null));
			Tap("BattleUI(Clone)", "ToggleAutoMode");

			Assert.True(RunUntil(() => Find<VsResultUIController>() != null && Label("VsResult/UI Root/RP") != string.Empty, 300f));
			Assert.Equal("+ 10 RP", Label("VsResult/UI Root/RP"));
			Assert.Equal("+ 5 BP", Label("VsResult/UI Root/BP"));
			Assert.Equal("順位：1位", Label("VsResult/UI Root/Ranking"));
			Assert.Equal("(5/200)", Label("VsResult/UI Root/Exp"));
			Assert.Equal("C", Find<VsResultUIController>().rankSprite_.spriteName);
			Assert.Null(GameObject.Find("VsResult/UI Root/EP"));
			Assert.Equal("ランクCに昇格しました！", Label("VsResult/UI Root/OKDialog/Message"));
			Assert.NotNull(GameObject.Find("Unit_RankUp(Clone)"));
			UserLoginData saved = Users.Load(menu.UserData.UserID);
			Assert.Equal(105, saved.VsData.RankPoint);
			Assert.Equal(5, saved.VsData.BattlePoint);

			Tap("VsResult", "OnPressOK");
			Assert.True(RunUntil(() => GameObject.Find("Menu/VS(Clone)") != null && Label("VS(Clone)/BP") == "5 BP", 60f));
			Assert.Equal("(5/200)", Label("VS(Clone)/Exp"));
		}
	}
}
