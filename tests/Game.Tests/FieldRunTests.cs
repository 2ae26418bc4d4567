using System;
using Data;
using Menu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The field: walking, stamina, encounters, area change and the town, driven by touches and taps.
	public class FieldRunTests : PlayerTests
	{
		// A new player on the field, once the start sequence (login bonus, achievement notice ...) has given it back.
		static MenuController StartOnField()
		{
			return StartOnMap();
		}

		// The header's stamina (its label's name holds a '/', so it is no path).
		static string StaminaLabel()
		{
			foreach (UILabel label in GameObject.Find("Header(Clone)").GetComponentsInChildren<UILabel>())
			{
				if (label.name == "label:current-stamina({0}/{1})")
				{
					return label.text;
				}
			}
			return null;
		}

		// The hero's place in the user data saved on the device.
		static string SavedFieldPos()
		{
			UserLoginData saved = new UserLoginData();
			saved.LoadWithDecrypt(Saved("userData.dat"), Common.Define.UserDataCryptKey);
			return saved.UserData.FieldPos;
		}

		[Fact]
		public void Walking_TapGoesAroundTheWall_DragWalksStaminaFallsAndComesBack_DoubleTapZooms()
		{
			MenuController menu = StartOnField();
			Field.FieldManager field = Find<Field.FieldManager>();
			Transform hero = field.player.transform;
			Vector3 start = hero.position;

			Touch(320f, 700f);		// a tap beyond the wall north of the start
			for (float t = 0f; t < 3f; t += EngineHost.FrameTime)
			{
				EngineHost.Step();
				Assert.False(field.IsHitMapMask(hero.position));
			}
			Vector3 end = hero.position;
			Assert.True(end.z > 1.6f, "not beyond the wall: " + end);
			Assert.Contains(true, Array.ConvertAll(new float[] { 0.25f, 0.5f, 0.75f }, k => field.IsHitMapMask(Vector3.Lerp(start, end, k))));
			Assert.Equal(field.GetImagePos(end).ToString(), menu.UserData.FieldPos);
			double stamina = menu.UserData.Stamina;
			Assert.True(stamina < 20);
			Assert.Equal(Mathf.CeilToInt((float)stamina) + "/20", StaminaLabel());

			Vector3 wall = OnScreen(field.GetMapPos(new Vector2(1024f, 1200f)));		// a tap on the wall: no way there
			Touch(wall.x, wall.y);
			EngineHost.Run(1f);
			Assert.Equal(end, hero.position);
			Assert.Equal(stamina, menu.UserData.Stamina);

			menu.UserData.StaminaUpdateTime -= 20000;		// 20 s of the device's clock
			EngineHost.Step();
			Assert.Equal(stamina + 1, menu.UserData.Stamina, 3);

			Drag(0f, 100f, 4f);		// the virtual pad: up, held
			Assert.True(hero.position.z > end.z + 5f, end + " " + hero.position);
			Assert.Equal(0, menu.UserData.Stamina);
			Assert.Equal(1, PlayerPrefs.GetInt("StaminaZero"));

			Touch(320f, 568f);		// a double tap: the camera zooms out
			Touch(320f, 568f);
			EngineHost.Run(0.3f);
			Assert.Equal(1, PlayerPrefs.GetInt("Field_CameraMode_Zoom"));
			Assert.Equal(1f, field.cameraZoomRate);
		}

		[Fact]
		public void Walking_TheStaminaTutorialsTapBox_IsNotMetOnTheField()
		{
			StartOnField();
			int thrown = 0;
			Application.LogCallback onLog = (condition, stack, type) => { thrown += type == LogType.Exception ? 1 : 0; };
			Application.logMessageReceived += onLog;
			for (int i = 0; i < 4; i++)
			{
				Drag(0f, i % 2 == 0 ? -100f : 100f, 2f);		// the pad: down and up over the start, where the story player's box lies
			}
			Application.logMessageReceived -= onLog;
			Assert.NotNull(GameObject.Find("StoryPlayer(Clone)/colider"));
			Assert.Equal(0, thrown);
		}

		// Where a point of the field shows on the screen (the field camera).
		static Vector3 OnScreen(Vector3 world)
		{
			return Camera.main.WorldToScreenPoint(world);
		}

		[Fact]
		public void Encounter_WalkingIntoAnEnemy_StoresTheBattle_AndLoadsTheBattleScene()
		{
			MenuController menu = StartOnField();
			Field.EnemyController enemy = null;
			foreach (Field.EnemyController e in UnityEngine.Object.FindObjectsOfType<Field.EnemyController>())
			{
				if (e.EnemyData.PatternID == "P0102")
				{
					enemy = e;
				}
			}
			Vector3 point = OnScreen(enemy.transform.position);
			Touch(point.x, point.y);
			Assert.True(RunUntil(() => LoadingController.GetTransferData() is BattleFieldData, 5f));

			BattleFieldData battle = (BattleFieldData)LoadingController.GetTransferData();
			Assert.Equal(enemy.EnemyData.InstanceID, battle.enemyData.InstanceID);
			Assert.Same(menu.LoginData, battle.loginData);
			Assert.Equal(enemy.EnemyData.InstanceID, GameServer.Users.LoadAccount(menu.UserData.UserID).BattleEnemy);
			string fieldPos = menu.UserData.FieldPos;
			Assert.True(RunUntil(() => SavedFieldPos() == fieldPos, 1f));
			Assert.True(RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Battle"));
		}

		[Fact]
		public void Dungeon_AsksForItsStamina_YesEntersTheBattle()
		{
			MenuController menu = StartOnField();
			int userId = menu.UserData.UserID;
			UserLoginData stored = GameServer.Users.Load(userId);		// area 1 cleared: on to 1-2 and its old well
			stored.UserFlag.items.Add(new UserFlagData(userId, "FieldClearMap1", 1));
			stored.UserFlag.items.Add(new UserFlagData(userId, "DemoFlag_rating0102", 1));		// 1-2's rating story seen before
			GameServer.Users.Save(stored);
			menu = GoToTown(menu);
			OpenMoveMap();
			Tap("MoveMap(Clone)/Grid/ListButtonItem(Clone)#2", "OnClick");
			Assert.True(RunUntil(() => menu == null && GameObject.Find("Menu/Map(Clone)") != null && LoadingController.IsDone));
			menu = Find<MenuController>();
			Field.EnemyController well = null;
			foreach (Field.EnemyController e in UnityEngine.Object.FindObjectsOfType<Field.EnemyController>())
			{
				if (e.EnemyData.PatternID == "P0204")
				{
					well = e;
				}
			}

			Player.Press(320f, 568f);		// the pad, east to the well
			EngineHost.Run(0.1f);
			Player.Press(420f, 568f);
			Assert.True(RunUntil(() => GameObject.Find("YesNoDialog(Clone)") != null, 5f));
			Player.Release();
			Assert.Equal("Old Well：A dungeon under the old well. スタミナ5で入りますか？", Label("YesNoDialog(Clone)/Message"));
			Assert.True(Find<Field.FieldManager>().Paused);

			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => LoadingController.GetTransferData() is BattleFieldData, 5f));
			Assert.Equal(well.EnemyData.InstanceID, ((BattleFieldData)LoadingController.GetTransferData()).enemyData.InstanceID);
			Assert.Equal(well.EnemyData.InstanceID, GameServer.Users.LoadAccount(userId).BattleEnemy);
		}

		[Fact]
		public void Warp_YesMovesTheArea_TheMenuReloadsThere()
		{
			MenuController menu = StartOnField();
			int userId = menu.UserData.UserID;
			Player.Press(320f, 568f);		// the pad, down to the south gate
			EngineHost.Run(0.1f);
			Player.Press(320f, 468f);
			Assert.True(RunUntil(() => GameObject.Find("YesNoDialog(Clone)") != null, 5f));
			Player.Release();
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => menu == null && GameObject.Find("Menu/Map(Clone)") != null));
			MenuController moved = Find<MenuController>();
			Assert.Single(UnityEngine.Object.FindObjectsOfType<MenuController>());
			Assert.True(moved.FieldMoved);
			Assert.True(RunUntil(() => LoadingController.IsDone));
			Assert.Equal("(1024,1800)", GameServer.Users.Load(userId).UserData.FieldPos);
			Assert.Equal("1-1", GameServer.Users.Load(userId).UserData.MapAreaID);
			Field.FieldManager field = moved.GetComponentInChildren<Field.FieldManager>();
			Assert.Equal(field.GetMapPos(new Vector2(1024f, 1800f)), field.player.transform.position);
		}

		// A drag of the virtual pad by (dx, dy) pixels from the screen's centre, held for some seconds.
		static void Drag(float dx, float dy, float seconds)
		{
			Player.Press(320f, 568f);
			EngineHost.Run(0.1f);
			Player.Press(320f + dx, 568f + dy);
			EngineHost.Run(seconds);
			Player.Release();
		}

		// Footer -> Move -> "go to town": the Menu reloads with the hero at the area's town.
		static MenuController GoToTown(MenuController menu)
		{
			Tap("Footer(Clone)", "OnPressMove");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Move(Clone)") != null));
			Tap("Move(Clone)", "OnPressMoveTown");
			Assert.True(RunUntil(() => menu == null && GameObject.Find("Menu/Map(Clone)") != null && LoadingController.IsDone));
			return Find<MenuController>();
		}

		[Fact]
		public void Town_GoToTown_EnterIt_TheInnHealsForGold()
		{
			MenuController menu = StartOnField();
			Drag(-100f, 100f, 6f);		// north-west until the stamina is gone and the walk hurts the party
			Assert.Equal(0, menu.UserData.Stamina);
			menu = GoToTown(menu);
			Field.FieldManager field = Find<Field.FieldManager>();
			Assert.Equal(field.GetMapPos(new Vector2(1024f, 1100f)), field.player.transform.position);

			Drag(0f, -100f, 0.3f);		// off the town's entrance (entered while loading) and back on
			Drag(0f, 100f, 0.3f);
			Assert.True(RunUntil(() => GameObject.Find("Menu/Town(Clone)") != null, 3f));
			Assert.NotEqual(Demo.StoryPlayer.State.Stopped, Demo.StoryPlayer.GetState());		// the guide script

			int damage = menu.userDataController.GetPartyDamage();
			long gold = menu.UserData.Gold;
			Assert.True(damage > 0);
			Tap("Town(Clone)", "OnPressRest");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => menu.UserData.Gold == gold - damage));
			Assert.Equal(0, menu.userDataController.GetPartyDamage());
			Assert.Equal(gold - damage, GameServer.Users.Load(menu.UserData.UserID).UserData.Gold);
		}

		// Footer -> Move -> MoveMap.
		static void OpenMoveMap()
		{
			Tap("Footer(Clone)", "OnPressMove");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Move(Clone)") != null));
			Tap("Move(Clone)", "OnPressMoveMap");
			Assert.True(RunUntil(() => Player.Find("MoveMap(Clone)/Grid/ListButtonItem(Clone)") != null));
		}

		[Fact]
		public void MoveMap_ListsTheOpenAreas_ATapMovesThere()
		{
			MenuController menu = StartOnField();
			int userId = menu.UserData.UserID;
			OpenMoveMap();
			Assert.Equal("緑の平原", Label("MoveMap(Clone)/Grid/ListButtonItem(Clone)/Label"));
			Assert.Null(Player.Find("MoveMap(Clone)/Grid/ListButtonItem(Clone)#2"));		// 1-2 opens once area 1 is cleared

			UserLoginData stored = GameServer.Users.Load(userId);		// the boss of area 1 beaten
			stored.UserFlag.items.Add(new UserFlagData(userId, "FieldClearMap1", 1));
			GameServer.Users.Save(stored);
			Tap("MoveMap(Clone)/Grid/ListButtonItem(Clone)", "OnClick");
			Assert.True(RunUntil(() => menu == null && GameObject.Find("Menu/Map(Clone)") != null && LoadingController.IsDone));
			menu = Find<MenuController>();
			OpenMoveMap();
			Assert.Equal("ゴブリンの森", Player.Find("MoveMap(Clone)/Grid/ListButtonItem(Clone)#2").GetComponent<ListButtonItemController>().label.text);
			Tap("MoveMap(Clone)/Grid/ListButtonItem(Clone)#2", "OnClick");
			Assert.True(RunUntil(() => menu == null && GameObject.Find("Menu/Map(Clone)") != null && LoadingController.IsDone));

			Assert.Equal("1-2", Find<MenuController>().UserData.MapAreaID);
			Assert.True(Find<MenuController>().FieldMoved);
			Assert.Equal("1-2", GameServer.Users.Load(userId).UserData.MapAreaID);
		}

		[Fact]
		public void Town_Inn_IsRefusedWithoutTheGold()
		{
			MenuController menu = StartOnField();
			Drag(-100f, 100f, 6f);
			UserLoginData stored = GameServer.Users.Load(menu.UserData.UserID);		// a poor player
			GameServer.Aws.Set(stored.UserData, "Gold", 10L);
			GameServer.Users.Save(stored);
			menu = GoToTown(menu);
			Drag(0f, -100f, 0.3f);
			Drag(0f, 100f, 0.3f);
			Assert.True(RunUntil(() => GameObject.Find("Menu/Town(Clone)") != null, 3f));
			int damage = menu.userDataController.GetPartyDamage();

			Tap("Town(Clone)", "OnPressRest");
			Assert.Equal("宿泊には" + damage + "G必要です。", Label("OKDialog(Clone)/Message"));
			Assert.Null(GameObject.Find("YesNoDialog(Clone)"));
			Assert.Equal(10, menu.UserData.Gold);
			Assert.Equal(damage, menu.userDataController.GetPartyDamage());
		}

		// From the start, a tap on the town's entrance (just north of it) opens Panel Town.
		static void EnterTown()
		{
			Transform town = Find<Field.FieldManager>().transform.Find("TownEntrance(Clone)");
			Vector3 point = OnScreen(town.position);
			Touch(point.x, point.y);
			Assert.True(RunUntil(() => GameObject.Find("Menu/Town(Clone)") != null, 5f));
		}

		[Fact]
		public void Town_Hire_IsRefusedWithoutFriendPoints_ThenHiresForThem()
		{
			MenuController menu = StartOnField();
			int userId = menu.UserData.UserID;
			EnterTown();
			Tap("Town(Clone)", "OnPressGacha");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal("Server error", Label("OKDialog(Clone)/Title"));
			int units = GameServer.Users.Load(userId).UserParty.items.Count;
			Tap("OKDialog(Clone)", "OnPressOK");

			UserLoginData stored = GameServer.Users.Load(userId);		// friends lent the leader: 100 friend points
			GameServer.Aws.Set(stored.UserData, "FriendPoint", 100);
			GameServer.Users.Save(stored);
			Tap("Town(Clone)", "OnPressGacha");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("OKDialog(Clone)") != null));
			Assert.Equal("Success!", Label("OKDialog(Clone)/Title"));
			stored = GameServer.Users.Load(userId);
			Assert.Equal(0, stored.UserData.FriendPoint);
			Assert.Equal(units + 1, stored.UserParty.items.Count);
			Assert.Equal(units + 1, menu.LoginData.UserParty.Items.Count);
		}

		[Fact]
		public void Town_Church_OpensOnceTheAreaIsCleared_AndResetsIt()
		{
			MenuController menu = StartOnField();
			int userId = menu.UserData.UserID;
			EnterTown();
			Assert.False(Player.Find("Town(Clone)/ChurchButton").GetComponent<UIButton>().isEnabled);
			Tap("Town(Clone)", "PopMenu");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Town(Clone)") == null));

			UserLoginData stored = GameServer.Users.Load(userId);		// area 1 cleared, its boss exp grown
			stored.UserFlag.items.Add(new UserFlagData(userId, "FieldClearMap1", 1));
			GameServer.Aws.Set(stored.UserField, "BossExp", 6000);
			GameServer.Users.Save(stored);
			menu = GoToTown(menu);
			Assert.Equal(6000, menu.LoginData.UserField.BossExp);
			Drag(0f, -100f, 0.3f);
			Drag(0f, 100f, 0.3f);
			Assert.True(RunUntil(() => GameObject.Find("Menu/Town(Clone)") != null, 3f));
			Assert.True(Player.Find("Town(Clone)/ChurchButton").GetComponent<UIButton>().isEnabled);

			Tap("Town(Clone)", "OnPressChurch");
			Assert.True(RunUntil(() => Player.Find("Church(Clone)/Grid/SetExpButton(Clone)") != null));
			Tap("Church(Clone)/Grid/SetExpButton(Clone)", "OnPressExpButton");
			Assert.True(RunUntil(() => menu == null && GameObject.Find("Menu/Map(Clone)") != null && LoadingController.IsDone));
			Assert.Equal(0, Find<MenuController>().LoginData.UserField.BossExp);
			Assert.Equal(0, GameServer.Users.Load(userId).UserField.BossExp);
		}

		[Fact]
		public void TownStorage_Lists_TakeNeedsRoom_SellsOneAfterAnother()
		{
			MenuController menu = StartOnField();
			int userId = menu.UserData.UserID;
			UserLoginData stored = GameServer.Users.Load(userId);		// a full unit box: two new units went to the storage
			GameServer.Account account = GameServer.Users.LoadAccount(userId);
			GameServer.Aws.Set(stored.UserData, "UnitBox", stored.UserParty.items.Count);
			GameServer.Rules.AddUnit(stored, account, "U0101", 1);
			GameServer.Rules.AddUnit(stored, account, "U0201", 1);
			GameServer.Users.Save(stored);
			GameServer.Users.SaveAccount(account);
			menu = GoToTown(menu);
			Drag(0f, -100f, 0.3f);
			Drag(0f, 100f, 0.3f);
			Assert.True(RunUntil(() => GameObject.Find("Menu/Town(Clone)") != null, 3f));
			Tap("Town(Clone)", "OnPressTownStorage");
			Assert.True(RunUntil(() => Player.Find("TownStorage(Clone)/Scroll/Grid/ListUnitIcon0001") != null));

			Tap("TownStorage(Clone)", "OnTapSelect");
			Tap("TownStorage(Clone)", "OnTapTake");
			Assert.Equal("ユニットボックスがいっぱいです。", Label("OKDialog(Clone)/Message"));
			Tap("OKDialog(Clone)", "OnPressOK");

			// one row, then the other in the same visit: the second sell sends only the unit left
			Tap("TownStorage(Clone)", "OnTapSelect");		// all were selected: none now
			EngineHost.Run(1f);
			for (int left = 1; left >= 0; left--)
			{
				long gold = menu.UserData.Gold;
				Tap("TownStorage(Clone)/Scroll/Grid/ListUnitIcon0000/iconButton", "OnClick");
				Tap("TownStorage(Clone)", "OnTapSell");
				Tap("YesNoDialog(Clone)", "OnPressYes");
				Assert.True(RunUntil(() => menu.UserData.Gold > gold));
				Assert.Equal(string.Format("{0}Gで売却しました。", menu.UserData.Gold - gold), Label("OKDialog(Clone)/Message"));
				Tap("OKDialog(Clone)", "OnPressOK");
				EngineHost.Run(1f);		// the list again
				stored = GameServer.Users.Load(userId);
				Assert.Equal(left, stored.TownUnitStorage.items.Count);
				Assert.Equal(stored.UserData.Gold, menu.UserData.Gold);
			}
		}

		[Fact]
		public void EventList_ADungeonEventMovesToItsArea()
		{
			MenuController menu = StartOnField();
			int userId = menu.UserData.UserID;
			UserLoginData stored = GameServer.Users.Load(userId);		// area 1 cleared; a dungeon event runs in 1-2
			stored.UserFlag.items.Add(new UserFlagData(userId, "FieldClearMap1", 1));
			Events events = GameServer.Aws.Child<Events>(stored.UserData, "Events");
			EventData dungeon = new EventData();
			GameServer.Aws.Set(dungeon, "Name", "Goblin Woods Festival");
			GameServer.Aws.Set(dungeon, "Category", "Dungeon");
			GameServer.Aws.Set(dungeon, "EventDesc", "Goblins gather in the woods.");
			GameServer.Aws.Set(dungeon, "MapAreaID", "1-2");
			GameServer.Aws.Set(dungeon, "Notification", 1);
			events.items.Add(dungeon);
			GameServer.Users.Save(stored);
			menu = GoToTown(menu);

			Tap("Footer(Clone)", "OnPressMove");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Move(Clone)") != null));
			Assert.True(Player.Find("Move(Clone)/EventNotification").activeSelf);
			Tap("Move(Clone)", "OnPressEvents");
			Assert.True(RunUntil(() => Player.Find("EventList(Clone)/Table/ListEventItem(Clone)") != null));
			Assert.Equal("Goblin Woods Festival", Label("EventList(Clone)/Table/ListEventItem(Clone)/Name"));
			Tap("EventList(Clone)/Table/ListEventItem(Clone)", "OnPressItem");
			Tap("YesNoDialog(Clone)", "OnPressYes");
			Assert.True(RunUntil(() => menu == null && GameObject.Find("Menu/Map(Clone)") != null && LoadingController.IsDone));
			Assert.Equal("1-2", Find<MenuController>().UserData.MapAreaID);
			Assert.Equal("1-2", GameServer.Users.Load(userId).UserData.MapAreaID);
		}

		[Fact]
		public void MapHud_PartyHp_AreaProgress_SpeedAndAuto()
		{
			MenuController menu = StartOnField();
			int formed = menu.userDataController.PartyUnits.FindAll(unit => unit.formationPos >= 0).Count;
			Assert.Equal(formed, menu.GetComponentInChildren<FieldMapUIController>(true).GetComponentsInChildren<UnitIconController>().Length);
			Assert.Equal("100%", Label("Map(Clone)/label:hp({0}%)"));
			Assert.Equal("0%", Label("Map(Clone)/label:area-progress({0}%)"));

			Tap("Map(Clone)", "SetBattleSpeed2");
			Assert.Equal(2, PlayerPrefs.GetInt("BattleSpeedMode"));
			Assert.False(Player.Find("Map(Clone)/BattleAutoButton").GetComponent<UIToggleSpriteOverride>().Value);		// a new install battles by hand
			Tap("Map(Clone)", "ToggleAutoMode");
			Assert.Equal(1, PlayerPrefs.GetInt("AutoBattleMode"));
			Tap("Map(Clone)", "ToggleAutoMode");
			Assert.Equal(0, PlayerPrefs.GetInt("AutoBattleMode"));

			Drag(-100f, 100f, 6f);		// walking without stamina hurts the party
			Assert.NotEqual("100%", Label("Map(Clone)/label:hp({0}%)"));

			UserLoginData stored = GameServer.Users.Load(menu.UserData.UserID);		// half way to the area's first boss
			GameServer.Aws.Set(stored.UserField, "BossExp", 2500);
			GameServer.Users.Save(stored);
			menu = GoToTown(menu);
			Assert.Equal("50%", Label("Map(Clone)/label:area-progress({0}%)"));
			Assert.NotNull(Player.Find("Map(Clone)/BossGauge/MidBoss1"));		// one boss on the way (segments 5000, 10000)
			Assert.Null(Player.Find("Map(Clone)/BossGauge/MidBoss2"));
		}
	}
}
