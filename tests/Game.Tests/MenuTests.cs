using System;
using System.IO;
using System.Linq;
using Data;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The Menu's panels, its start sequence, dialogs, options and account panels, driven by taps.
	public class MenuTests : PlayerTests
	{
		static bool Says(string dialog, string label, string text)
		{
			GameObject found = Player.Find(dialog + "/" + label);
			return found != null && found.activeInHierarchy && found.GetComponent<UILabel>().text == text;
		}

		static string Text(string key)
		{
			return Common.LocalizeManager.GetLocalizeString(key);
		}

		// The player starts the game again (same device, same day) and taps the title: the new Menu.
		static Field.FieldManager Field()
		{
			return Find<Field.FieldManager>();
		}

		static bool Shown(MenuController menu, MenuController.UIPanelType type)
		{
			UIPanel panel = menu.GetPanel(type, false);
			return panel != null && panel.gameObject.activeInHierarchy;
		}

		static bool OnTop(MenuController menu, MenuController.UIPanelType type)
		{
			return menu.CurrentType == type && Shown(menu, type);
		}

		static MenuController OpenOption()
		{
			MenuController menu = StartOnMap();
			Tap("Footer(Clone)", "OnPressOther");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.Option)));
			return menu;
		}

		[Fact]
		public void FooterBadges_FollowTheDungeonEvents_AndTheProducts()
		{
			int userId = StartOnMap().UserData.UserID;
			Assert.Null(GameObject.Find("Footer(Clone)/EventNotification"));
			UserLoginData stored = GameServer.Users.Load(userId);		// the operator opens a dungeon event
			EventData dungeon = new EventData();
			GameServer.Aws.Set(dungeon, "Category", "Dungeon");
			GameServer.Aws.Set(dungeon, "MapAreaID", "1-2");
			GameServer.Aws.Set(dungeon, "Notification", 1);
			GameServer.Aws.Child<Events>(stored.UserData, "Events").items.Add(dungeon);
			GameServer.Users.Save(stored);

			// the player comes back: the login's events and the shop's products reach the footer
			MenuController menu = LoginAgain();
			Assert.True(menu.UserData.Events.HasNotify("Dungeon"));
			Assert.NotNull(GameObject.Find("Footer(Clone)/EventNotification"));
			Assert.NotEmpty(menu.UserData.Products.Items);
			Assert.NotNull(GameObject.Find("Footer(Clone)/ShopNotification"));
		}

		[Fact]
		public void Footer_ShowsRootPanels_PushAndPopKeepTheStack()
		{
			MenuController menu = OpenOption();
			Animator fader = menu.faderAnimator;
			UIButton[] buttons = Find<FooterController>().footerButtons;
			Assert.Equal("footer-option#active", buttons[(int)FooterController.ButtonType.Option].normalSprite);
			Assert.Equal(menu.UserData.Events.HasNotify("Dungeon"), GameObject.Find("Footer(Clone)/EventNotification") != null);

			Tap("Option(Clone)", "OnPressGoGameOption");
			Assert.True(fader.GetBool("Show"));
			Assert.True(Shown(menu, MenuController.UIPanelType.ProtectorTransp));
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.GameOption)));
			Assert.False(fader.GetBool("Show"));
			Assert.False(Shown(menu, MenuController.UIPanelType.ProtectorTransp));
			Assert.False(Shown(menu, MenuController.UIPanelType.Option));

			Tap("GameOption(Clone)", "PopMenu");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.Option)));
			Tap("Footer(Clone)", "OnPressMap");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.Map)));
			Assert.Equal("footer-map#active", buttons[(int)FooterController.ButtonType.Map].normalSprite);
			Assert.False(Field().Paused);
		}

		[Fact]
		public void LoginBonus_StampsTheDays_AndPopsItselfAtTheScriptsEnd()
		{
			MenuController menu = StartInMenu();
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.LoginBonus)));
			Assert.True(RunUntil(() => Demo.StoryPlayer.GetActiveStoryStage() != null && Demo.StoryPlayer.GetActiveStoryStage().Name == "LoginParme"));	// its story's stage
			ListLoginBonusController[] days = Find<LoginBonusController>().IconRoot.GetComponentsInChildren<ListLoginBonusController>();
			Assert.Equal(new[] { "1000G", "100FP", "2000G", "x1", "200FP", "5000G", "x5" }, days.Select(d => d.Desc.text));
			Assert.False(days[0].Stamp.activeSelf);
			Assert.True(RunUntil(() => days.Any(d => d.anim.GetCurrentAnimatorStateInfo(0).IsName("LoginBonusAnim"))));
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.Map)));
			Assert.True(days[0].Stamp.activeSelf);
			Assert.False(days[1].Stamp.activeSelf);

			// The next day: day 1 is stamped at once, day 2 when the script stamps it.
			GameServer.Account account = GameServer.Users.LoadAccount(menu.UserData.UserID);
			account.LoginDate = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
			GameServer.Users.SaveAccount(account);
			menu = LoginAgain();
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.LoginBonus)));
			days = Find<LoginBonusController>().IconRoot.GetComponentsInChildren<ListLoginBonusController>();
			Assert.True(days[0].Stamp.activeSelf);
			Assert.False(days[1].Stamp.activeSelf);
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.Map)));
			Assert.True(days[1].Stamp.activeSelf);
			Assert.Equal("100", Label("Header(Clone)/label:fp({0})"));
		}

		[Fact]
		public void StartSequence_FirstDay_TheLoginBonus_ThenTheAchievementNotice_ThenTheNews()
		{
			GameServer.Server.PostNews("Welcome", "Thank you for playing Soul Knights!");
			MenuController menu = StartInMenu();
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.LoginBonus)));
			Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.AchieveNotifyDialog)));
			Assert.True(OnTop(menu, MenuController.UIPanelType.Map));		// the bonus panel has closed
			Table.AchieveTable gacha = Table.TableManager.GetAchieveTable().First(a => a.GetFlagName() == "GET-GachaCount-1");
			Assert.Equal(string.Format(Text("SysMsg_AchieveNotify_Get"), gacha.Title), Label("AchieveNotifyDialog(Clone)/Title"));
			EngineHost.Run(5f);
			Assert.True(Shown(menu, MenuController.UIPanelType.AchieveNotifyDialog));		// it waits for the tap
			Assert.False(Shown(menu, MenuController.UIPanelType.NewsDialog));
			Assert.True(Field().Paused);

			Tap("AchieveNotifyDialog(Clone)", "OnCloseDialog");
			Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.NewsDialog)));
			Assert.False(Shown(menu, MenuController.UIPanelType.AchieveNotifyDialog));
			Tap("NewsDialog(Clone)", "CloseAnimation", "OK");
			Assert.True(RunUntil(() => !Shown(menu, MenuController.UIPanelType.NewsDialog) && !Field().Paused));
		}

		[Fact]
		public void StartSequence_SameDayNoBonus_UnreadNewsOpensAndIsMarkedRead()
		{
			MenuController menu = StartOnMap();
			Assert.False(PlayerPrefs.HasKey("AnalyticsPushID"));		// no push id before the first map is cleared
			UserLoginData user = StoredUser();
			user.UserFlag.items.Add(new UserFlagData(user.UserData.UserID, "FieldClearMap1", 1));
			GameServer.Users.Save(user);
			GameServer.Server.PostNews("Maintenance", "The servers rest on Monday.");
			menu = LoginAgain();
			Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.NewsDialog)));
			Assert.Null(menu.GetPanel(MenuController.UIPanelType.LoginBonus, false));
			Assert.Equal("Maintenance", Label("NewsDialog(Clone)/Title"));
			Assert.Equal("1", PlayerPrefs.GetString("LastReadNewsID", "0"));
			Assert.True(RunUntil(() => GameServer.Users.LoadAccount(menu.UserData.UserID).NewsReadID == 1));
			Assert.True(Field().Paused);

			Tap("NewsDialog(Clone)", "CloseAnimation", "OK");
			Assert.True(Shown(menu, MenuController.UIPanelType.NewsDialog));
			Assert.True(RunUntil(() => !Shown(menu, MenuController.UIPanelType.NewsDialog) && !Field().Paused));
			Assert.Equal(menu.UserData.UserID, PlayerPrefs.GetInt("AnalyticsPushID", 0));

			menu = LoginAgain();
			EngineHost.Run(2f);
			Assert.Null(menu.GetPanel(MenuController.UIPanelType.NewsDialog, false));
			Assert.False(Field().Paused);
		}

		[Fact]
		public void AchievementNotice_OpensOncePerReachedAchievement()
		{
			MenuController menu = StartOnMap();
			UserLoginData user = StoredUser();
			user.UserFlag.items.Add(new UserFlagData(user.UserData.UserID, "BattleWin", 1));
			GameServer.Users.Save(user);

			menu = LoginAgain();
			Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.AchieveNotifyDialog)));
			Assert.Equal("medal-large-bronze", Player.Find("AchieveNotifyDialog(Clone)/Medal").GetComponent<UISprite>().spriteName);
			Table.AchieveTable first = Table.TableManager.GetAchieveTable().First(a => a.Type == "BattleWin" && a.Value == 1);
			Assert.Equal(string.Format(Text("SysMsg_AchieveNotify_Get"), first.Title), Label("AchieveNotifyDialog(Clone)/Title"));
			Assert.Equal(Text("SysMsg_AchieveNotify_New") + Text("SysMsg_AchieveNotify_Present"), Label("AchieveNotifyDialog(Clone)/Content"));
			Assert.Equal(1, PlayerPrefs.GetInt("AchiveDialogOpened_GET-BattleWin-1", 0));
			Tap("AchieveNotifyDialog(Clone)", "OnCloseDialog");
			Assert.True(Shown(menu, MenuController.UIPanelType.AchieveNotifyDialog));
			Assert.True(RunUntil(() => !Shown(menu, MenuController.UIPanelType.AchieveNotifyDialog) && !Field().Paused));

			menu = LoginAgain();
			EngineHost.Run(2f);
			Assert.Null(menu.GetPanel(MenuController.UIPanelType.AchieveNotifyDialog, false));
		}

		[Fact]
		public void NewsList_ShowsTheNews_ATapOpensTheDialog()
		{
			MenuController menu = OpenOption();
			GameServer.Server.PostNews("Welcome", "Thank you for playing Soul Knights!");
			GameServer.Server.PostNews("Event", "A new dungeon opens.");
			Tap("Option(Clone)", "OnPressGoNewsList");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.NewsList) && GameObject.Find("ListNewsIcon0001") != null));
			Assert.Equal("Event", Label("ListNewsIcon0000/Title"));
			Assert.Equal("Thank you ...", Label("ListNewsIcon0001/Desc"));

			Tap("ListNewsIcon0001", "EmitClick");
			Assert.True(Shown(menu, MenuController.UIPanelType.NewsDialog));
			Assert.Equal("Welcome", Label("NewsDialog(Clone)/Title"));
			Assert.Equal("Thank you for playing Soul Knights!", Label("NewsDialog(Clone)/Scroll/Content"));
			Tap("NewsDialog(Clone)", "CloseAnimation", "OK");
			Assert.True(RunUntil(() => !Shown(menu, MenuController.UIPanelType.NewsDialog)));
			Assert.True(OnTop(menu, MenuController.UIPanelType.NewsList));
		}

		[Fact]
		public void ChangeName_RenamesThePlayer()
		{
			MenuController menu = OpenOption();
			Tap("Option(Clone)", "OnPressGoSetName");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.ChangeName)));
			Assert.Equal("Hero", Label("ChangeName(Clone)/InputName/Label"));
			Tap("ChangeName(Clone)/InputName", "Insert", "\b\b\b\bZed");
			Tap("ChangeName(Clone)", "ChangeName");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.Option)));
			Assert.Equal("Zed", menu.UserData.UserName);
			Assert.Equal("Zed", Label("Header(Clone)/label:user-name({0})"));
			Assert.Equal("Zed", StoredUser().UserData.UserName);
		}

		[Fact]
		public void ChangeName_EmptyNameIsRefused()
		{
			MenuController menu = OpenOption();
			Tap("Option(Clone)", "OnPressGoSetName");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.ChangeName)));
			Tap("ChangeName(Clone)/InputName", "Insert", "\b\b\b\b");
			Tap("ChangeName(Clone)", "ChangeName");
			Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.OKDialog)));
			Assert.Equal(Network.UserNameSet.ErrorMsg, Label("OKDialog(Clone)/Message"));
			Assert.True(OnTop(menu, MenuController.UIPanelType.ChangeName));
			Assert.Equal("Hero", menu.UserData.UserName);
			Assert.Equal("Hero", StoredUser().UserData.UserName);
		}

		[Fact]
		public void OptionLinks_OpenTheTermsAndSupportPages_AndTheCredits()
		{
			OpenOption();
			Tap("Option(Clone)", "OnPressAgreement");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.Equal("http://www.game-site.example/terms/", Application.OpenedURLs.Last());
			Tap("Option(Clone)", "OnPressSupport");
			Assert.Equal(Common.Define.SupportFormURL, Application.OpenedURLs.Last());
			Tap("Option(Clone)", "OnPressGoToCredit");
			Assert.True(RunUntil(() => Find<CreditController>() != null));
		}

		[Fact]
		public void BackupKey_ShowsTheAccountsTransferKey()
		{
			MenuController menu = OpenOption();
			Tap("Option(Clone)", "OnPressBackup");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(Shown(menu, MenuController.UIPanelType.Protector));
			Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.BackupKeyDialog)));
			Assert.False(Shown(menu, MenuController.UIPanelType.Protector));
			GameServer.Account account = GameServer.Users.LoadAccount(menu.UserData.UserID);
			Assert.Equal(account.BackupKey, Label("BackupKeyDialog(Clone)/Key"));
			Assert.Equal(account.BackupKey, PlayerPrefs.GetString("BackupKey_LocalCache", string.Empty));
			Assert.StartsWith(Text("UILabel_user_transfer_expire").Substring(0, 4), Label("BackupKeyDialog(Clone)/Expire"));
			Tap("BackupKeyDialog(Clone)", "OnPressOK");
			Assert.False(Shown(menu, MenuController.UIPanelType.BackupKeyDialog));
		}

		[Fact]
		public void Restore_LogsInAgain()
		{
			MenuController menu = OpenOption();
			Tap("Option(Clone)", "OnPressRestoreUser");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => Says("OKDialog(Clone)", "Message", Text("SysMsg_OptionMenu_RestoreOK"))));
			Tap("OKDialog(Clone)", "OnPressOK");
			Assert.True(RunUntil(() => Find<MenuController>() != null && Find<MenuController>() != menu && GameObject.Find("Menu/Map(Clone)") != null));
			Assert.Equal("Hero", Find<MenuController>().UserData.UserName);
		}

		[Fact]
		public void SerialCode_GrantsItsPresentsOnce()
		{
			MenuController menu = OpenOption();
			Tap("Option(Clone)", "OnPressSerialCode");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.SerialCode)));
			Tap("SerialCode(Clone)/SerialInput", "Insert", "SK2016");
			Tap("SerialCode(Clone)", "OnEnterSerialCode");
			Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.OKDialog)));
			Assert.Equal("Information", Label("OKDialog(Clone)/Title"));
			Assert.StartsWith(Text("SysMsg_SerialCode_Success"), Label("OKDialog(Clone)/Message"));
			Assert.Equal("15", Label("Header(Clone)/label:crystal({0})"));
			Assert.Equal(15, StoredUser().UserData.CrystalTotal);
			Tap("OKDialog(Clone)", "OnPressOK");

			Tap("SerialCode(Clone)", "OnEnterSerialCode");
			Assert.True(RunUntil(() => Says("OKDialog(Clone)", "Title", "Error")));
			Assert.Equal(15, StoredUser().UserData.CrystalTotal);
		}

		[Fact]
		public void InviteCode_ShowsTheOwnCode_ThatAnotherPlayerEnters()
		{
			MenuController menu = OpenOption();
			Tap("Option(Clone)", "OnPressInvite");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.InviteCode)));
			Assert.Equal("「" + menu.UserData.SearchID + "」", Label("InviteCode(Clone)/Code"));
			string code = menu.UserData.SearchID;

			GameServer.Server.DataFolder = GameServer.Server.DataFolder;	// one server for both devices
			EngineHost.Reset();
			EngineHost.DataFolder = Path.Combine(EngineHost.DataFolder, "friend-device");
			try
			{
				menu = OpenOption();
				Tap("Option(Clone)", "OnPressSerialCode");
				Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.SerialCode)));
				Tap("SerialCode(Clone)/InviteInput", "Insert", code);
				Tap("SerialCode(Clone)", "OnEnterInviteCode");
				Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.OKDialog)));
				Assert.StartsWith(Text("SysMsg_InviteCode_Success"), Label("OKDialog(Clone)/Message"));
				Assert.Equal(13, StoredUser().UserData.CrystalTotal);
			}
			finally
			{
				GameServer.Server.DataFolder = null;
			}
		}

		[Fact]
		public void GameOption_SetsVolumesAndMute_ResolutionReloadsTheTitle()
		{
			MenuController menu = OpenOption();
			Tap("Option(Clone)", "OnPressGoGameOption");
			Assert.True(RunUntil(() => OnTop(menu, MenuController.UIPanelType.GameOption)));
			Assert.Equal("100%", Label("GameOption(Clone)/BGM"));
			Tap("GameOption(Clone)", "NudgeBGM", "Minus");
			Tap("GameOption(Clone)", "NudgeBGM", "Minus");
			Tap("GameOption(Clone)", "NudgeSE", "Minus");
			Tap("GameOption(Clone)", "ToggleMute");
			Assert.Equal("80%", Label("GameOption(Clone)/BGM"));
			Assert.Equal("90%", Label("GameOption(Clone)/SE"));
			Assert.Equal("On", Label("GameOption(Clone)/Mute"));
			Assert.Equal(80, PlayerPrefs.GetInt("SoundBGM", 100));
			UnityEngine.Audio.AudioMixer mixer = Sound.SoundManager.Instance._mixer;
			Assert.True(mixer.GetFloat("BGMVolume", out float bgm));
			Assert.Equal(40f * Mathf.Log10(0.8f), bgm, 3);
			Assert.True(mixer.GetFloat("MasterVolume", out float master));
			Assert.Equal(-80f, master);

			Tap("GameOption(Clone)", "ToggleResolution");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.Equal(640, PlayerPrefs.GetInt("ScreenResolutionHeight", 1280));
			Assert.True(RunUntil(() => Find<TitleController>() != null));
		}

		[Fact]
		public void RatingPrompt_TheStoryOfArea1_2_Yes_ThanksAndSetsTheFlag()
		{
			MenuController menu = ReturnWith((user, account) => user.UserFlag.items.Add(new UserFlagData(user.UserData.UserID, "FieldClearMap1", 1)));		// area 1's boss beaten
			Tap("Footer(Clone)", "OnPressMove");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Move(Clone)") != null));
			Tap("Move(Clone)", "OnPressMoveMap");
			Assert.True(RunUntil(() => Player.Find("MoveMap(Clone)/Grid/ListButtonItem(Clone)#2") != null));
			Tap("MoveMap(Clone)/Grid/ListButtonItem(Clone)#2", "OnClick");
			// the Menu reloads in area 1-2, whose story (once) asks for a rating
			Assert.True(RunUntil(() => menu == null && GameObject.Find("YesNoDialog(Clone)") != null));
			menu = Find<MenuController>();
			Assert.Equal("1-2", menu.UserData.MapAreaID);
			Assert.True(RunUntil(() => StoredUser().UserFlag.GetFlagValue("DemoFlag_rating0102") == 1));
			Assert.Equal(Text("SysMsg_MenuController_Rating2"), Label("YesNoDialog(Clone)/Message"));
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => Shown(menu, MenuController.UIPanelType.OKDialog)));
			Assert.Equal(Text("SysMsg_MenuController_Thank1"), Label("OKDialog(Clone)/Message"));
			Assert.Equal(1, menu.LoginData.UserFlag.GetFlag("Rating1-2GoodReaction").Value);
			Assert.True(RunUntil(() => StoredUser().UserFlag.GetFlag("Rating1-2GoodReaction") != null));
		}

		[Fact]
		public void RatingPrompt_No_OpensTheSupportPage_Rating2YesOpensTheStore()
		{
			MenuController menu = StartOnMap();
			Tap("Menu", "OnDemoCall", "openRatingDialog");
			Tap("YesNoDialog(Clone)", "OnPressNo");
			Assert.True(RunUntil(() => Says("YesNoDialog(Clone)", "Message", Text("SysMsg_MenuController_Thank2"))));
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.Equal("http://www.support.example/support/", Application.OpenedURLs.Last());
			Assert.Null(menu.LoginData.UserFlag.GetFlag("Rating1-2GoodReaction"));

			Tap("Menu", "OnDemoCall", "openRatingDialog2");
			Assert.Equal(Text("SysMsg_MenuController_Rating1"), Label("YesNoDialog(Clone)/Message"));
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.Equal("market://details?id=com.example.app", Application.OpenedURLs.Last());
		}
	}
}

