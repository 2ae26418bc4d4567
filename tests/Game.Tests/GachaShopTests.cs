using System;
using Data;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The menu's jobs run past the start sequence (demo flags, title effects): what the game keeps in statics for the
	// process's life, which a fresh engine does not reset, is forgotten before and after each test. UserFlag keeps
	// the Strict flags (demo flags) until a login confirms them (the next test's new player would skip its demos);
	// TitleEffectManager keeps its effect instances and the Soomla stand-in its event runner (both destroyed with the
	// last engine) and its "initialized" (a new app start initializes the store again); the Soomla shop its receipt
	// file's path, taken once from the first test's data folder.
	public abstract class MenuJobTests : PlayerTests
	{
		// A new player on the map after the start sequence (login bonus, achievement notice ...).
		protected static MenuController OnTheMap()
		{
			return StartOnMap();
		}
	}

	// Gacha, shop and crystal shop, from the Player's start, driven by taps.
	public class GachaShopTests : MenuJobTests
	{
		static void SetServerCrystals(MenuController menu, int crystals)
		{
			UserLoginData user = StoredUser();
			GameServer.Aws.Set(user.UserData, "CrystalTotal", crystals);
			GameServer.Users.Save(user);
		}

		static MenuController OpenGacha(MenuController menu)
		{
			Tap("Footer(Clone)", "OnPressGacha");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Gacha(Clone)") != null));
			return menu;
		}

		[Fact]
		public void Premium11_DrawsElevenUnits_ShowsTheIconGrid_CrystalsFall()
		{
			MenuController menu = OpenGacha(OnTheMap());
			SetServerCrystals(menu, 60);
			Tap("Gacha(Clone)", "Premium11");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("Menu/GachaCast(Clone)") != null && Label("GachaCast(Clone)/Name") != string.Empty));
			Assert.Equal(10, menu.UserData.CrystalTotal);
			Assert.Equal(10, StoredUser().UserData.CrystalTotal);
			Assert.Equal(15, StoredUser().UserParty.Items.Count);
			for (int i = 0; i < 11; i++)
			{
				Tap("GachaCast(Clone)", "Next");
				EngineHost.Run(0.5f);
			}
			Assert.Equal(11, GameObject.Find("GachaCast(Clone)/IconPlacement").transform.childCount);
			Tap("GachaCast(Clone)", "Next");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Gacha(Clone)") != null));
		}

		[Fact]
		public void Normal01_ForFriendPoints_DrawsOneUnit_FriendPointsFall()
		{
			MenuController menu = OpenGacha(OnTheMap());
			UserLoginData user = StoredUser();
			GameServer.Aws.Set(user.UserData, "FriendPoint", 250);
			GameServer.Users.Save(user);
			Tap("Gacha(Clone)", "Normal01");
			Assert.True(RunUntil(() => GameObject.Find("Menu/GachaCast(Clone)") != null && Label("GachaCast(Clone)/Name") != string.Empty));
			Assert.Equal(50, StoredUser().UserData.FriendPoint);
			Assert.Equal(50, menu.UserData.FriendPoint);
			Assert.Equal(5, StoredUser().UserParty.Items.Count);
		}

		[Fact]
		public void Premium11_WithTooFewCrystals_IsRefused()
		{
			MenuController menu = OpenGacha(OnTheMap());
			Tap("Gacha(Clone)", "Premium11");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.EndsWith("Not enough Crystal", Label("OKDialog(Clone)/Message"));
			Assert.Equal(10, StoredUser().UserData.CrystalTotal);
			Assert.Equal(4, StoredUser().UserParty.Items.Count);
		}

		[Fact]
		public void Gacha_WithAFullUnitBox_IsRefused()
		{
			OpenGacha(ReturnWith((user, account) => GameServer.Aws.Set(user.UserData, "UnitBox", 4)));
			Tap("Gacha(Clone)", "Premium01");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal(Common.LocalizeManager.GetLocalizeString("SysMsg_GachaCont_Full"), Label("OKDialog(Clone)/Message"));
			Assert.Null(GameObject.Find("Menu/GachaCast(Clone)"));
			Assert.Equal(4, StoredUser().UserParty.Items.Count);
			Assert.Equal(10, StoredUser().UserData.CrystalTotal);
		}

		// A new player in the shop after a walk on the field (a tap beyond the wall north of the start): stamina spent.
		static MenuController OpenShopAfterAWalk()
		{
			MenuController menu = OnTheMap();
			Touch(320f, 700f);
			EngineHost.Run(3f);
			Assert.True(menu.UserData.Stamina < 15);
			return OpenShop(menu);
		}

		static MenuController OpenShop(MenuController menu)
		{
			Tap("Footer(Clone)", "OnPressShop");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Shop(Clone)") != null));
			return menu;
		}

		[Fact]
		public void Shop_StaminaRefill_ForCrystals_FillsStamina()
		{
			MenuController menu = OpenShopAfterAWalk();
			Tap("Shop(Clone)", "OnPressRecoverStamina");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal(Common.LocalizeManager.GetLocalizeString("SysMsg_ShopMenu_BuySt"), Label("OKDialog(Clone)/Message"));
			Assert.Equal(20, StoredUser().UserData.Stamina);
			Assert.Equal(9, StoredUser().UserData.CrystalTotal);
			Assert.Equal(20, (int)menu.UserData.Stamina);
			Tap("OKDialog(Clone)", "OnPressOK");

			// full now: refused on the device
			Tap("Shop(Clone)", "OnPressRecoverStamina");
			Assert.Equal(Common.LocalizeManager.GetLocalizeString("SysMsg_ShopMenu_StMax"), Label("OKDialog(Clone)/Message"));
		}

		[Fact]
		public void Shop_StaminaRefill_IsRefused_WithoutCrystals()
		{
			MenuController menu = OpenShopAfterAWalk();
			SetServerCrystals(menu, 0);
			Tap("Shop(Clone)", "OnPressRecoverStamina");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.EndsWith("Not enough Crystal", Label("OKDialog(Clone)/Message"));
			Assert.True(menu.UserData.Stamina < 15);
		}

		[Fact]
		public void Shop_UnitBox_GrowsByFive_AndTheTermsOpen()
		{
			MenuController menu = OpenShop(OnTheMap());
			Tap("Shop(Clone)", "OnPressExpandUnitBox");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal(Common.LocalizeManager.GetLocalizeString("SysMsg_ShopMenu_BuyUB"), Label("OKDialog(Clone)/Message"));
			Assert.Equal(35, StoredUser().UserData.UnitBox);
			Assert.Equal(35, menu.UserData.UnitBox);
			Assert.Equal(9, StoredUser().UserData.CrystalTotal);
			Tap("OKDialog(Clone)", "OnPressOK");

			Tap("Shop(Clone)", "OnPressCrystalAgreement");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.Contains("http://www.game-terms.example/terms/crystalterms/", Application.OpenedURLs);
		}

		[Fact]
		public void Shop_SnsShare_FillsStaminaOnResume_OnceIn24Hours()
		{
			MenuController menu = OpenShopAfterAWalk();
			Tap("Shop(Clone)", "OnPressSnsRecoverStamina");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.Equal("https://goo.gl/hD2jKr", SocialConnector.LastUrl);
			Assert.True(RunUntil(() => PlayerPrefs.GetInt("SnsStaminaRecovereTime", 0) != 0));
			Assert.Equal(20, StoredUser().UserData.Stamina);
			Assert.Equal(20, (int)menu.UserData.Stamina);
			Assert.Equal(string.Empty, PlayerPrefs.GetString("SnsStaminaRecoverState", "none"));
			EngineHost.Step();
			Assert.NotNull(GameObject.Find("Shop(Clone)/ScrollView/Table/SnsButton/Cover"));
		}

		[Fact]
		public void Shop_FirstPurchaseOffers_ShowForAReturningPlayer_With48Hours()
		{
			StartOnMap();
			MenuController menu = LoginAgain();
			EngineHost.Run(10f);
			OpenShop(menu);
			EngineHost.Step();
			Assert.NotNull(GameObject.Find("Shop(Clone)/ScrollView/Table/Offer1st"));
			Assert.NotNull(GameObject.Find("Shop(Clone)/ScrollView/Table/Offer48"));
			Assert.StartsWith("47:", Label("Shop(Clone)/ScrollView/Table/Offer48/Time"));
		}

		static MenuController OpenCrystalShop()
		{
			MenuController menu = OnTheMap();
			Tap("Header(Clone)", "OpenShop");
			Assert.True(RunUntil(() => Player.Find("IAPItem(Clone)#8") != null));
			Assert.Equal("10 Crystals", Label("IAPItem(Clone)/Name#1"));
			Assert.Equal("47:59", Label("IAPItem(Clone)/Limit/Time#1"));		// cry102, the only limited one
			return menu;
		}

		static void Buy(string row)
		{
			Tap(row, "OnPressBuy");
			Tap("YesNoDialog(Clone)", "OnPressYes");
		}

		[Fact]
		public void CrystalShop_Purchase_AnswersUnpaid_NoCrystals()
		{
			MenuController menu = OpenCrystalShop();
			Buy("IAPItem(Clone)#1");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal(Common.LocalizeManager.GetLocalizeString("SysMsg_CrystalShop_Canceled"), Label("OKDialog(Clone)/Message"));
			Assert.Equal(10, StoredUser().UserData.CrystalTotal);
			Assert.Equal(10, menu.UserData.CrystalTotal);
			Assert.False(CrystalShopController.HasBuyingProduct());
		}

		[Fact]
		public void CrystalShop_PaidPurchase_ShowsTheReceipt_AndGivesCrystals()
		{
			MenuController menu = OpenCrystalShop();
			Soomla.Store.SoomlaStore.TestPurchasePaid = true;
			try
			{
				Buy("IAPItem(Clone)#1");
				Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			}
			finally
			{
				Soomla.Store.SoomlaStore.TestPurchasePaid = false;
			}
			Assert.Equal("Receipt", Label("OKDialog(Clone)/Title"));
			Assert.Equal(20, StoredUser().UserData.CrystalTotal);
			Assert.Equal(20, menu.UserData.CrystalTotal);
			Assert.False(CrystalShopController.HasBuyingProduct());
		}

		[Fact]
		public void CrystalShop_PendingPurchase_IsCommittedAtTheNextMenuStart()
		{
			MenuController menu = OpenCrystalShop();
			int userId = menu.UserData.UserID;
			Soomla.Store.SoomlaStore.TestPurchasePaid = true;
			try
			{
				Buy("IAPItem(Clone)#2");
				Assert.True(RunUntil(() => CrystalShopController.HasBuyingProduct()));
				WWW.Handler = null;		// the network is lost while the store takes the payment: the commit fails
				Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			}
			finally
			{
				Soomla.Store.SoomlaStore.TestPurchasePaid = false;
			}
			Assert.Equal("Error", Label("OKDialog(Clone)/Title"));
			Assert.True(CrystalShopController.HasBuyingProduct());
			Assert.Equal(10, GameServer.Users.Load(userId).UserData.CrystalTotal);

			EngineHost.Reset();		// the app is closed, then started again
			Boot();
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null && GameObject.Find("Menu/Map(Clone)") != null));
			Assert.Equal(Common.LocalizeManager.GetLocalizeString("SysMsg_MenuController_StoreRamain"), Label("OKDialog(Clone)/Message"));
			Tap("OKDialog(Clone)", "OnPressOK");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal("Receipt", Label("OKDialog(Clone)/Title"));
			Assert.NotNull(GameObject.Find("Menu/CrystalShop(Clone)"));
			Assert.Equal(70, GameServer.Users.Load(userId).UserData.CrystalTotal);
			Assert.False(CrystalShopController.HasBuyingProduct());
		}
	}
}
