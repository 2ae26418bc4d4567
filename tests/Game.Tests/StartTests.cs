using System;
using System.IO;
using Data;
using Menu;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	// The game started as the Player starts it (its scenes, assets and server stand-in), driven by the taps a
	// player makes: the helpers of every job's test.
	public abstract class PlayerTests : FreshEngine
	{
		protected static string Saved(string file)
		{
			return Path.Combine(Application.persistentDataPath, "Production", file);
		}

		// The game starts as a new process does: without the statics of a former run.
		protected static void Boot()
		{
			ForgetStatics();
			Player.Boot();
			EngineHost.Run(1f);
		}

		protected static void Tap(string objectName, string method, string arg = null)
		{
			Assert.NotNull(Player.Find(objectName));
			Player.Send(objectName, method, arg);
		}

		// A finger on the screen for a tenth of a second.
		protected static void Touch(float x, float y)
		{
			Player.Press(x, y);
			EngineHost.Run(0.1f);
			Player.Release();
		}

		protected static bool RunUntil(Func<bool> done, float seconds = 30f)
		{
			for (float t = 0f; t < seconds && !done(); t += EngineHost.FrameTime)
			{
				EngineHost.Step();
			}
			return done();
		}

		protected static T Find<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}

		protected static string Label(string path)
		{
			return Player.Find(path).GetComponent<UILabel>().text;
		}

		// Title -> tap -> new user -> login -> Menu, up to the name entry.
		protected static MenuController StartNewPlayer()
		{
			Boot();
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => GameObject.Find("NameInput") != null));
			return Find<MenuController>();
		}

		// A new player named "Hero", on the Menu's map.
		protected static MenuController StartInMenu()
		{
			MenuController menu = StartNewPlayer();
			Tap("NameInput", "Insert", "Hero");
			Tap("TextInput(Clone)", "OnPressOK");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			// the first demo goes on to the free premium gacha (demo0001_3): its cast, then the map
			Assert.True(RunUntil(() => GameObject.Find("Menu/GachaCast(Clone)") != null && Label("GachaCast(Clone)/Name") != string.Empty));
			Tap("GachaCast(Clone)", "Next");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			return menu;
		}

		// A new player "Hero" on the map once the Menu's start sequence has ended.
		protected static MenuController StartOnMap()
		{
			return ToTheStartsEnd(StartInMenu());
		}

		// A new player's start sequence, from the map after the first demos, run to its end as the player sees it:
		// the first day's login bonus, then the notice of the achievement that the free gacha reached (closed by a
		// tap), then the next steps (news, push id ...), which give the field back.
		protected static MenuController ToTheStartsEnd(MenuController menu)
		{
			Assert.True(RunUntil(() => menu.CurrentType == MenuController.UIPanelType.LoginBonus));
			Assert.True(RunUntil(() => GameObject.Find("Menu/AchieveNotifyDialog(Clone)") != null));
			Tap("AchieveNotifyDialog(Clone)", "OnCloseDialog");
			Assert.True(RunUntil(() => GameObject.Find("Menu/AchieveNotifyDialog(Clone)") == null && !Find<Field.FieldManager>().Paused));
			return menu;
		}

		// What the server stand-in keeps for the player logged in.
		protected static UserLoginData StoredUser()
		{
			return GameServer.Users.Load(Network.LoginController.NewLoginData.UserData.UserID);
		}

		// Two players on one server: "Hero" (returned), then on the same device after DeleteUserData "Ace", on the map.
		protected static MenuController SecondPlayerOnTheMap(out int heroId)
		{
			heroId = StartInMenu().UserData.UserID;
			EngineHost.Reset();
			Boot();
			Tap("Title", "DeleteUserData");
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => GameObject.Find("NameInput") != null));
			Tap("NameInput", "Insert", "Ace");
			Tap("TextInput(Clone)", "OnPressOK");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("Menu/GachaCast(Clone)") != null && Label("GachaCast(Clone)/Name") != string.Empty));
			Tap("GachaCast(Clone)", "Next");		// Ace's first demos draw the free gacha too
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			return ToTheStartsEnd(Find<MenuController>());
		}

		// The game quits (Unity writes the PlayerPrefs) and starts again: a returning player's login, up to the Menu.
		protected static MenuController LoginAgain()
		{
			PlayerPrefs.Save();
			EngineHost.Reset();
			Boot();
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => Find<MenuController>() != null && GameObject.Find("Menu/Header(Clone)") != null));
			return Find<MenuController>();
		}

		// "Hero" comes back, once the start sequence is over, after the server's stored user was changed (what earlier
		// play would leave: presents of shops, drops and hiring, progress ...).
		protected static MenuController ReturnWith(Action<UserLoginData, GameServer.Account> seed)
		{
			int userId = StartOnMap().UserData.UserID;
			UserLoginData user = GameServer.Users.Load(userId);
			GameServer.Account account = GameServer.Users.LoadAccount(userId);
			seed(user, account);
			GameServer.Users.Save(user);
			GameServer.Users.SaveAccount(account);
			MenuController menu = LoginAgain();
			EngineHost.Run(10f);
			return menu;
		}
	}

	// The start, checked on what the game's own classes produced.
	public class StartTests : PlayerTests
	{
		[Fact]
		public void Title_ShowsUserVersionServer_AndPlaysTheme()
		{
			Boot();
			Assert.Equal("UserID:-1 ", Label("UI Root/UserID"));
			Assert.Equal("Ver. 1.0.0 (40)", Label("UI Root/Version"));
			Assert.Equal("URL:https://production.soulknights.example", Label("UI Root/ServerURL"));
			Assert.True(GameObject.Find("TitleBGM(Clone)").GetComponent<Sound.BGMController>().loop.isPlaying);
		}

		[Fact]
		public void NewPlayer_IsCreatedSavedLoggedIn_AndNamed()
		{
			MenuController menu = StartNewPlayer();
			int userId = menu.UserData.UserID;
			Assert.True(userId > 0);
			UserLoginData saved = new UserLoginData();
			saved.LoadWithDecrypt(Saved("userData.dat"), Common.Define.UserDataCryptKey);
			Assert.Equal(userId, saved.UserData.UserID);
			string csv = File.ReadAllText(Path.Combine(EngineHost.SrcFolder, "Assets/resources/Table/UnitData.csv"));
			Assert.Equal(csv, Util.Crypter.LoadWithDecrypt(Saved("UnitData.dat"), userId.ToString()));
			Assert.Equal("アラン", Table.TableManager.GetUnitData("U0101").UnitName);
			Assert.NotNull(GameObject.Find("Menu/Header(Clone)"));
			Assert.NotNull(GameObject.Find("Menu/Footer(Clone)"));

			Tap("NameInput", "Insert", "Hero");
			Tap("TextInput(Clone)", "OnPressOK");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			Assert.Equal("Hero", menu.UserData.UserName);
			Assert.Equal("Hero", Label("Header(Clone)/label:user-name({0})"));
		}

		[Fact]
		public void ReturningPlayer_LogsInAsTheSavedUser()
		{
			int userId = StartNewPlayer().UserData.UserID;
			EngineHost.Reset();
			Boot();
			Assert.Equal("UserID:" + userId + " ", Label("UI Root/UserID"));
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => Find<MenuController>() != null && GameObject.Find("Menu/Map(Clone)") != null));
			Assert.Equal(userId, Find<MenuController>().UserData.UserID);

			// its bundles are cached, so nothing downloads: the loadings of the next 25 s (to the town) show no download error
			for (float end = Time.time + 25f; Time.time < end; )
			{
				MenuController menu = Find<MenuController>();
				Tap("Footer(Clone)", "OnPressMove");
				Assert.True(RunUntil(() => GameObject.Find("Menu/Move(Clone)") != null));
				Tap("Move(Clone)", "OnPressMoveTown");
				Assert.True(RunUntil(() => { Assert.Null(GameObject.Find("LoadingDialog")); return menu == null && LoadingController.IsDone; }));
			}
		}

		[Fact]
		public void UserKey_TransfersTheAccount_ToAnotherDevice()
		{
			MenuController menu = StartNewPlayer();
			int userId = menu.UserData.UserID;
			Network.User.BackupKeyRequest(menu.UserData);
			Assert.True(RunUntil(() => Network.User.Status == Network.NetworkStatus.Succeeded));
			string key = LitJson.JsonMapper.ToObject<OptionMenuController.BackupKeyRes>(Network.User.Result).UserKey;

			GameServer.Server.DataFolder = GameServer.Server.DataFolder;	// the same server for the second device
			EngineHost.Reset();
			EngineHost.DataFolder = Path.Combine(EngineHost.DataFolder, "other-device");
			try
			{
				Boot();
				Tap("Title", "ShowUserKeyDialog");
				Tap("UserKeyInput", "Insert", key);
				Tap("Title", "SetUserKey");
				Assert.True(RunUntil(() => GameObject.Find("YesNoDialog") != null));
				Tap("YesNoDialog", "OnPressYes");
				Assert.Equal("UserID:" + userId + " ", Label("UI Root/UserID"));
				Tap("Title", "OnTapTitle");
				Assert.True(RunUntil(() => Find<MenuController>() != null && GameObject.Find("Menu/Map(Clone)") != null));
				Assert.Equal(userId, Find<MenuController>().UserData.UserID);

				// the old device still sends its own key: refused
				EngineHost.Reset();
				EngineHost.DataFolder = Path.GetDirectoryName(EngineHost.DataFolder);
				Boot();
				Tap("Title", "OnTapTitle");
				Assert.True(RunUntil(() => GameObject.Find("LoadingDialog") != null));
				Assert.StartsWith("403 Forbidden", Label("LoadingDialog/Message"));
			}
			finally
			{
				GameServer.Server.DataFolder = null;
			}
		}

		[Fact]
		public void CreditKey_PlaysTheCredits_AndReturnsToTitle()
		{
			Boot();
			Tap("Title", "ShowUserKeyDialog");
			Tap("UserKeyInput", "Insert", "kurumirashowmecredit");
			Tap("Title", "SetUserKey");
			Assert.True(RunUntil(() => Find<CreditController>() != null));
			Assert.True(RunUntil(() => Find<TitleController>() != null));
		}

		[Fact]
		public void CacheClear_KeepsTheUser_WhoLogsInAgain_DeleteUserData_ForgetsIt()
		{
			int userId = StartNewPlayer().UserData.UserID;
			EngineHost.Reset();
			Boot();
			Tap("Title", "CacheClear");
			Tap("YesNoDialog", "OnPressYes");
			Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "Production")));
			Assert.Equal("UserID:" + userId + " ", Label("UI Root/UserID"));
			// the login sends no device key: the server answers the user's own
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => Find<MenuController>() != null && GameObject.Find("Menu/Map(Clone)") != null));
			Assert.Equal(GameServer.Users.Load(userId).UserData.DeviceKey, Find<MenuController>().UserData.DeviceKey);
			EngineHost.Reset();
			Boot();
			Tap("Title", "DeleteUserData");
			Assert.Equal("UserID:-1 ", Label("UI Root/UserID"));
			Assert.Equal(-1, PlayerPrefs.GetInt("SavedUserID", 0));
		}

		[Fact]
		public void ServerErrorDuringLogin_OpensTheErrorDialog_RetryLogsIn()
		{
			GameServer.Server.CpuBusyAnswers = 5;
			try
			{
				Boot();
				Tap("Title", "OnTapTitle");
				Assert.True(RunUntil(() => GameObject.Find("LoadingDialog") != null));
				Assert.Equal("Server Error", Label("LoadingDialog/Title"));
				Assert.Equal("Retry", Label("LoadingDialog/OKButton/Label"));
				Tap("LoadingDialog", "OnPressOK");
				Assert.True(RunUntil(() => GameObject.Find("NameInput") != null));
			}
			finally
			{
				GameServer.Server.CpuBusyAnswers = 0;
			}
		}

		[Fact]
		public void LoggedError_IsReportedOnce_AndNoahConnects()
		{
			string banner = null;
			Application.LogCallback onLog = (condition, stack, type) => { banner = condition.StartsWith("OnShowBanner:") ? condition : banner; };
			Application.logMessageReceived += onLog;
			try
			{
				Boot();
			}
			finally
			{
				Application.logMessageReceived -= onLog;
			}
			Assert.Equal("OnShowBanner:Success", banner);
			Assert.NotNull(GameObject.Find("Noah").GetComponent<NoahController>());

			int reports = GameServer.Server.ExceptionReports.Count;
			UnityEngine.Debug.LogError("broken save");
			UnityEngine.Debug.LogError("broken again");
			EngineHost.Run(1f);
			Assert.True(ExceptionHandler.IsSending);
			Assert.Equal(reports + 1, GameServer.Server.ExceptionReports.Count);
			Assert.Contains("broken save", GameServer.Server.ExceptionReports[reports]);
		}
	}
}
