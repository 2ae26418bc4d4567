using System;
using System.Collections.Generic;
using System.Globalization;
using Data;
using Demo;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The story player, the menu demos and tutorials, the debug overlay and the sound test.
	public class StoryTests : PlayerTests
	{
		// MenuController's own condition check, asked without starting a menu.
		class ConditionProbe : MenuController
		{
			public bool Holds(UserLoginData data, string conditions)
			{
				return CheckDemoConditionsStr(data, null, conditions);
			}
		}

		static int Flag(MenuController menu, string name)
		{
			return menu.LoginData.UserFlag.GetFlagValue(name);
		}

		// A new player on the map, its first demos played and the start sequence (login bonus, notice ...) over.
		static MenuController OnTheMap()
		{
			MenuController menu = StartOnMap();
			Assert.Equal(1, Flag(menu, "DemoFlag_tutorial0101"));
			return menu;
		}

		// The Menu scene was loaded again (a new menu on its map).
		static bool Reloaded(MenuController before)
		{
			MenuController now = Find<MenuController>();
			return before == null && now != null && GameObject.Find("Menu/Map(Clone)") != null;
		}

		static string StoryText()
		{
			return Label("StoryPlayer(Clone)/Default(Clone)/Window/Frame/Text/Label");
		}

		[Fact]
		public void NewPlayer_TheNameEntryDemo_ThenTheMapGuide_EachEndsWithItsFlag()
		{
			MenuController menu = StartInMenu();
			Assert.True(RunUntil(() => Flag(menu, "DemoFlag_demo0001_2") == 1 && Flag(menu, "DemoFlag_tutorial0101") == 1));
			Assert.Equal(StoryPlayer.State.Stopped, StoryPlayer.GetState());
			Assert.Equal(MenuController.UIPanelType.Map, menu.CurrentType);
			Assert.Equal("Hero", GameServer.Users.Load(menu.UserData.UserID).UserData.UserName);
		}

		[Fact]
		public void Tutorial_PlaysOnTheStage_TapsGoOn_TheFocusResumes_TheEndSetsItsFlag()
		{
			MenuController menu = OnTheMap();
			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI", "PlayTutorial0102");
			Assert.True(RunUntil(() => StoryPlayer.GetState() == StoryPlayer.State.Waiting));
			Assert.Contains(Table.TableManager.GetLocalizeString("Demo_tutorial0102_01").Trim(), StoryText());
			Tap("StoryPlayer(Clone)", "OnTap");
			// the inline [wait] holds the text until the next tap
			Assert.True(RunUntil(() => StoryText().Contains("[FC4D36FF]") && StoryText().EndsWith("[FFFFFF00][-]")));
			EngineHost.Run(0.2f);
			Tap("StoryPlayer(Clone)", "OnTap");
			Assert.True(RunUntil(() => StoryPlayer.GetState() == StoryPlayer.State.Waiting));
			Tap("StoryPlayer(Clone)", "OnTap");
			Assert.True(RunUntil(() => GameObject.Find("Focus_move(Clone)") != null));
			Assert.Equal(StoryPlayer.State.Paused, StoryPlayer.GetState());
			Tap("Focus_move(Clone)", "OnPressFocus");
			Assert.True(RunUntil(() => Flag(menu, "DemoFlag_tutorial0102") == 1));
			Assert.Null(GameObject.Find("Focus_move(Clone)"));
			Assert.Equal(StoryPlayer.State.Stopped, StoryPlayer.GetState());
		}

		// Taps the story on until it stops (each @wait waits for one).
		static int TapThrough()
		{
			int taps = 0;
			while (RunUntil(() => StoryPlayer.GetState() == StoryPlayer.State.Waiting || StoryPlayer.GetState() == StoryPlayer.State.Stopped)
				&& StoryPlayer.GetState() == StoryPlayer.State.Waiting && taps < 20)
			{
				Tap("StoryPlayer(Clone)", "OnTap");
				taps++;
			}
			return taps;
		}

		[Fact]
		public void PowerUp_FirstVisit_PlaysItsTutorial_Once()
		{
			OnTheMap();
			Tap("Footer(Clone)", "OnPressParty");
			Assert.True(RunUntil(() => GameObject.Find("Party(Clone)") != null));
			Tap("Party(Clone)", "OnPressPowerUp");
			Assert.True(RunUntil(() => GameObject.Find("List(Clone)") != null));
			EngineHost.Run(1f);
			Tap("ListUnitIcon0000", "OnClick");
			Assert.True(RunUntil(() => GameObject.Find("PowerUp(Clone)/Tutorial") != null && StoryPlayer.GetState() == StoryPlayer.State.Waiting));
			Assert.True(GameObject.Find("PowerUp(Clone)/Tutorial/FocusStatus") != null);
			Assert.Equal(1, PlayerPrefs.GetInt("tutorialPow", 0));
			Assert.Equal(4, TapThrough());
			Assert.Null(GameObject.Find("PowerUp(Clone)/Tutorial"));
			Assert.NotNull(GameObject.Find("PowerUp(Clone)"));
		}

		[Fact]
		public void Evolution_FirstVisit_PlaysItsTutorial_Once()
		{
			// "Hero" returns owning a unit that can evolve and its materials (what the party's hiring and drops give)
			ReturnWith((user, account) => GameServer.Rules.Grant(user, account, "(Unit:U0301:40,Unit:U0901:20,Material:M0001:2,Material:M0002:1)"));
			Tap("Footer(Clone)", "OnPressParty");
			Assert.True(RunUntil(() => GameObject.Find("Party(Clone)") != null));
			Tap("Party(Clone)", "OnPressEvolution");
			Assert.True(RunUntil(() => GameObject.Find("List(Clone)") != null));
			EngineHost.Run(1f);
			Tap("ListUnitIcon0004", "OnClick");
			Assert.True(RunUntil(() => GameObject.Find("EvolutionConfirm(Clone)/Tutorial") != null && StoryPlayer.GetState() == StoryPlayer.State.Waiting));
			Assert.NotNull(GameObject.Find("EvolutionConfirm(Clone)/Tutorial/FocusBefore"));
			Assert.Equal(1, PlayerPrefs.GetInt("tutorialEvo", 0));
			Assert.Equal(4, TapThrough());
			Assert.Null(GameObject.Find("EvolutionConfirm(Clone)/Tutorial"));
			Assert.NotNull(GameObject.Find("EvolutionConfirm(Clone)"));
		}

		[Fact]
		public void Script_SetGotoPoint_JumpOverLines_CallsReachTheCaller_AndItsEnd()
		{
			OnTheMap();
			List<string> calls = new List<string>();
			bool ended = false;
			StoryPlayer.PlayWithTextAsset(new TextAsset(
				"// a comment\n" +
				"@set name:seen\n" +
				"@goto name:Skip if:seen\n" +
				"@call send:skipped\n" +
				"@point name:Skip\n" +
				"@call send:reached|1\n" +
				"@set name:seen value:false\n" +
				"@goto name:Skip if:seen\n" +
				"@fade show black fast\n" +
				"@fx name:Blink\n" +
				"@call send:after-fx\n" +
				"@wait\n" +
				"@call send:after-tap\n" +
				"@end\n" +
				"@call send:never\n"));
			StoryPlayer.DemoCallAction(send => { calls.Add(send); StoryPlayer.DemoResume(); });
			StoryPlayer.DemoEndAction(() => ended = true);
			Assert.True(RunUntil(() => StoryPlayer.GetState() == StoryPlayer.State.Waiting));
			Assert.Equal(new[] { "reached|1", "after-fx" }, calls);
			Assert.Equal(1f, Player.Find("StoryPlayer(Clone)/Default(Clone)/Fader/Color").GetComponent<UIWidget>().alpha);
			Tap("StoryPlayer(Clone)", "OnTap");
			Assert.True(RunUntil(() => ended));
			Assert.Equal(new[] { "reached|1", "after-fx", "after-tap" }, calls);
		}

		[Fact]
		public void DemoConditions_EachOperator_AndAllPartsMustHold()
		{
			MenuController menu = OnTheMap();
			GameObject go = new GameObject("probe");
			go.SetActive(false);
			ConditionProbe probe = go.AddComponent<ConditionProbe>();
			UserLoginData data = menu.LoginData;
			Assert.Equal(0, data.UserField.BossExp);

			Assert.True(probe.Holds(data, "BossExp,EQ,0"));
			Assert.False(probe.Holds(data, "BossExp,NE,0"));
			Assert.True(probe.Holds(data, "BossExp,LT,1"));
			Assert.False(probe.Holds(data, "BossExp,LT,0"));
			Assert.True(probe.Holds(data, "BossExp,LE,0"));
			Assert.False(probe.Holds(data, "BossExp,GT,0"));
			Assert.True(probe.Holds(data, "BossExp,GE,0"));
			Assert.False(probe.Holds(data, "BossExp,GE,1"));
			Assert.True(probe.Holds(data, "MapAreaID,EQ,1-1"));
			Assert.True(probe.Holds(data, "MapAreaID,NE,1-2"));
			Assert.True(probe.Holds(data, "UserFlag,DemoFlag_demo0001_2,GE,1"));
			Assert.True(probe.Holds(data, "UserFlag,NoSuchFlag,EQ,0"));
			Assert.True(probe.Holds(data, "TownStorage,EQ,0"));
			Assert.True(probe.Holds(data, "MapAreaID,EQ,1-1|UserFlag,DemoFlag_demo0001_2,EQ,1|BossExp,LE,0"));
			Assert.False(probe.Holds(data, "MapAreaID,EQ,1-1|BossExp,GT,0"));
			Assert.False(probe.Holds(data, "EnemyPatternID,EQ,P0101"));	// no enemy met
			Assert.False(probe.Holds(data, "Level,GE,1"));
			Assert.False(probe.Holds(data, string.Empty));

			// the table's rows: each demo once, in the table's order
			Assert.Null(menu.CheckDemoCondition(data, null, "Field"));
			data.UserFlag.SetFlag("DemoFlag_tutorial0101", 0, UserFlag.FlagType.Strict);
			Assert.Equal("tutorial0101", menu.CheckDemoCondition(data, null, "Field").DemoName);
		}

		[Fact]
		public void DebugOverlay_PausesTheField_ShowsTheUser_SetsBossExpAndLevel_ResetsTheArea()
		{
			MenuController menu = OnTheMap();
			int userId = menu.UserData.UserID;
			Tap("DebugUI", "OnPressDebugSwitch");
			Assert.True(Find<Field.FieldManager>().Paused);
			Assert.Equal("UserID:" + userId, Label("DebugUI/Menu/User/UserID"));
			Assert.Equal("0", Label("DebugUI/Menu/User/BossExp/Label"));
			Tap("DebugUI/Menu/User/BossExp", "Insert", "150");
			Tap("DebugUI", "OnPressBossExp");
			Assert.True(RunUntil(() => Reloaded(menu) && Find<MenuController>().LoginData.UserField.BossExp == 150));
			Assert.Equal(150, GameServer.Users.Load(userId).UserField.BossExp);

			menu = Find<MenuController>();
			Tap("DebugUI", "OnPressDebugSwitch");
			Assert.Equal("1", Label("DebugUI/Menu/User/UserLevel/Label"));
			Tap("DebugUI/Menu/User/UserLevel", "Insert", "5");
			Tap("DebugUI", "OnPressUserLevel");
			Assert.True(RunUntil(() => Reloaded(menu) && Find<MenuController>().UserData.UserLevel == 5));
			Assert.Equal(5, GameServer.Users.Load(userId).UserData.UserLevel);

			menu = Find<MenuController>();
			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI/Menu", "Next");
			Tap("DebugUI", "ResetArea");
			Assert.True(RunUntil(() => Reloaded(menu) && Find<MenuController>().LoginData.UserField.BossExp == 0));
			Assert.Equal(0, GameServer.Users.Load(userId).UserField.BossExp);
		}

		[Fact]
		public void DebugOverlay_DemoByName_TheFreeGachaDemo_GivesNoSecondUnit_EndsOnTheMap()
		{
			MenuController menu = OnTheMap();
			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI/Menu", "Prev");
			Tap("DebugUI/Menu", "Prev");
			Tap("DebugUI/Menu/Demo/DemoName", "Insert", "demo0001_3");
			Tap("DebugUI", "PlayDemoWithInput");
			Assert.Null(GameObject.Find("DebugUI/Menu"));
			Assert.True(RunUntil(() => menu.CurrentType == MenuController.UIPanelType.Gacha));
			// the first demos drew the free premium gacha already: no unit more, the empty cast closes, the demo ends on the map
			Assert.True(RunUntil(() => menu.CurrentType == MenuController.UIPanelType.Map && StoryPlayer.GetState() == StoryPlayer.State.Stopped));
			Assert.Equal(4, GameServer.Users.Load(menu.UserData.UserID).UserParty.Items.Count);
		}

		[Fact]
		public void DebugOverlay_WarpsToAnOpenArea_AndIsRefusedAnAreaNotOpen()
		{
			MenuController menu = OnTheMap();
			int userId = menu.UserData.UserID;
			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI/Menu", "Next");
			Tap("DebugUI", "OnPressMap11");
			Assert.True(RunUntil(() => Reloaded(menu)));
			Assert.Equal("1-1", Find<MenuController>().UserData.MapAreaID);

			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI/Menu", "Next");
			Tap("DebugUI", "OnPressMap12");
			Assert.True(RunUntil(() => GameObject.Find("LoadingDialog") != null));
			Assert.Contains("The area 1-2 is not open yet", Label("LoadingDialog/Message"));
			Assert.Equal("1-1", GameServer.Users.Load(userId).UserData.MapAreaID);
		}

		[Fact]
		public void DebugOverlay_FixedDate_TheNextDay_BringsItsLoginBonus()
		{
			MenuController menu = OnTheMap();
			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI/Menu", "Next");
			Tap("DebugUI/Menu", "Next");
			string now = Label("DebugUI/Menu/Date/FixDate/Label");		// the device's time, "yyyy/MM/dd HH:mm-1"
			DateTime next = DateTime.ParseExact(now.Substring(0, 10), "yyyy/MM/dd", CultureInfo.InvariantCulture).AddDays(1);
			Tap("DebugUI/Menu/Date/FixDate", "Insert", new string('\b', now.Length) + next.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " 09:00-1");
			Tap("DebugUI", "SetFixDate");
			Assert.True(RunUntil(() => GameObject.Find("Menu/LoginBonus(Clone)") != null));
			Assert.True(RunUntil(() => Reloaded(menu) && Find<MenuController>().CurrentType == MenuController.UIPanelType.Map));
			Assert.Equal("100", Label("Header(Clone)/label:fp({0})"));		// the second day's 100 FP
			Assert.Equal(next.ToString("yyyy-MM-dd"), GameServer.Users.LoadAccount(menu.UserData.UserID).LoginDate);
		}

		[Fact]
		public void DebugOverlay_DebugDate_IsKeptThroughTheLoginAndReload()
		{
			MenuController menu = OnTheMap();
			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI/Menu", "Next");
			Tap("DebugUI/Menu", "Next");
			string date = Label("DebugUI/Menu/Date/FixDate/Label");
			Assert.EndsWith("-1", date);
			Assert.Equal(date, Label("DebugUI/Menu/Date/VsFixDate/Label"));
			Tap("DebugUI", "SetFixDate");
			Assert.True(RunUntil(() => Reloaded(menu)));
			Assert.Equal(date, Find<MenuController>().UserData.DebugFixDate);
		}

		[Fact]
		public void DebugOverlay_FieldParameters_AndAutoMode_GoToDebugConfig()
		{
			DebugConfig config = DebugConfig.Instance;
			float speed = config.StaminaConsumeSpeed;
			long recover = config.StaminaRecoverTimeSpan;
			try
			{
				OnTheMap();
				Tap("DebugUI", "OnPressDebugSwitch");
				Tap("DebugUI/Menu", "Prev");
				Tap("DebugUI/Menu", "Prev");
				Tap("DebugUI/Menu", "Prev");
				Assert.Equal("2.00", Label("DebugUI/Menu/Field/StaminaConsumeSpeed/Label"));
				Tap("DebugUI", "OnPressAutoMode");
				Assert.Equal("Auto:ON", Label("DebugUI/Menu/Field/AutoMode/Label"));
				Tap("DebugUI", "OnPressAutoMode");
				Assert.Equal("Auto:OFF", Label("DebugUI/Menu/Field/AutoMode/Label"));
				Tap("DebugUI/Menu/Field/StaminaConsumeSpeed", "Insert", "3");
				Tap("DebugUI/Menu/Field/StaminaRecoverTime", "Insert", "30");
				Tap("DebugUI", "OnPressStaminaConsumeSpeed");
				Assert.Equal(3f, config.StaminaConsumeSpeed);
				Assert.Equal(30L, config.StaminaRecoverTimeSpan);
				Assert.Null(GameObject.Find("DebugUI/Menu"));
				Assert.False(Find<Field.FieldManager>().Paused);
			}
			finally
			{
				config.StaminaConsumeSpeed = speed;
				config.StaminaRecoverTimeSpan = recover;
				config.AutoBattleMode = false;
			}
		}

		[Fact]
		public void DebugOverlay_FirstBattle_StartsTheDemoBattle()
		{
			MenuController menu = OnTheMap();
			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI", "BeginFirstBattle");
			Assert.True(RunUntil(() => Find<Battle.BattleController>() != null));
			Assert.Null(Find<MenuController>());
		}

		[Fact]
		public void SoundTest_PlayTakesTheFieldsDelay_StopStops()
		{
			MenuController menu = OnTheMap();
			Tap("DebugUI", "OnPressDebugSwitch");
			Tap("DebugUI/Menu", "Prev");
			Sound.BGMController bgm = GameObject.Find("DebugUI/Menu/SoundTest/Field").GetComponent<Sound.BGMController>();
			bgm.delayTime = 0f;
			Tap("DebugUI/Menu/SoundTest", "OnPressPlay");
			Assert.Equal(7.679f, bgm.delayTime);
			Assert.True(RunUntil(() => bgm.loop.isPlaying, 1f));
			Tap("DebugUI/Menu/SoundTest", "OnPressStop");
			Assert.False(bgm.loop.isPlaying);
			Assert.False(bgm.intro.isPlaying);
		}
	}
}
