using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Battle;
using Data;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	// The battle (issue 13): from an encounter on the field to its result, driven as the Player drives it.
	public class BattleTests : PlayerTests, IDisposable
	{
		protected string metEnemy;

		// A battle leaves the Menu before its next start confirms the name demo's "Strict" flag, which the game keeps in
		// a static list to put on the next login: forget it, as a new process would, so that later tests start afresh.
		void IDisposable.Dispose()
		{
			typeof(UserFlag).GetField("strictFlags", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Dictionary<string, int>());
			Dispose();
		}

		// A new player "Hero" on the Menu map steps onto a field enemy: the encounter loads the Battle scene.
		protected BattleController MeetEnemy(bool boss = false)
		{
			StartInMenu();
			return EnterBattle(boss);
		}

		// On the Menu map: steps onto a field enemy. With `boss`, the server's field enemies are the Goblin King's band
		// (FieldData P0109), too strong for a new party.
		protected BattleController EnterBattle(bool boss)
		{
			Assert.True(RunUntil(() => LoadingController.IsDone && !Find<Field.FieldManager>().Paused && Find<Field.EnemyController>() != null));
			if (boss)
			{
				UserLoginData user = StoredUser();
				foreach (FieldEnemyData stored in user.FieldEnemy.Items)
				{
					Aws.Set(stored, "PatternID", "P0109");
				}
				Users.Save(user);
			}
			Field.EnemyController enemy = Find<Field.EnemyController>();
			metEnemy = enemy.EnemyData.InstanceID;
			Find<Field.PlayerController>().transform.position = enemy.transform.position;
			Assert.True(RunUntil(() => Find<BattleController>() != null && Find<BattleController>().CurrentPhase != BattleController.Phase.Loading));
			return Find<BattleController>();
		}

		protected static UserLoginData StoredUser()
		{
			return Users.Load(Users.Ids()[0]);
		}

		protected static List<string> StoredEnemies()
		{
			List<string> ids = new List<string>();
			foreach (FieldEnemyData enemy in StoredUser().FieldEnemy.Items)
			{
				ids.Add(enemy.InstanceID);
			}
			return ids;
		}

		[Fact]
		public void Encounter_PlaysTheTurns_UntilTheEnemiesFall()
		{
			BattleController battle = MeetEnemy();
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.Win, 300f), battle.CurrentPhase.ToString());
			Assert.Empty(battle.GetUnits(AreaType.Enemy));
			Assert.NotEmpty(battle.GetUnits(AreaType.Player));
			Assert.Equal(1, PlayerPrefs.GetInt("AutoBattleMode"));
		}

		[Fact]
		public void Win_SendsTheResult_ShowsGoldAndRankUp_ThenTheMenuWithoutTheEnemy()
		{
			MeetEnemy();
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Assert.True(RunUntil(() => GameObject.Find("BattleResultUI(Clone)/OKDialog") != null, 300f));
			Assert.Equal("RANK UP!", Label("BattleResultUI(Clone)/OKDialog/Title"));
			while (GameObject.Find("BattleResultUI(Clone)/OKDialog") != null)
			{
				Tap("BattleResultUI(Clone)/OKDialog", "OnPressOK");
				EngineHost.Run(3f);
			}
			UserLoginData user = StoredUser();
			Assert.True(user.UserData.UserLevel > 1);
			Assert.Equal((user.UserData.Gold - 2000) + " G", Label("BattleResultUI(Clone)/Gold"));
			Assert.DoesNotContain(metEnemy, StoredEnemies());

			Tap("BattleResultUI(Clone)", "OnPressOK");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			Assert.Null(Find<BattleController>());
			Assert.DoesNotContain(metEnemy, new List<Field.EnemyController>(Object.FindObjectsOfType<Field.EnemyController>()).ConvertAll(e => e.EnemyData.InstanceID));
		}
	
		// The boss's band beats the party; the continue is offered (10 crystals): No.
		protected BattleController LoseToTheBoss()
		{
			BattleController battle = MeetEnemy(true);
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.Continue, 300f), battle.CurrentPhase.ToString());
			Assert.Equal("Continue?", Label("BattleUI(Clone)/YesNoDialog/Title"));
			return battle;
		}

		[Fact]
		public void Lose_PostsTheGameOver_DeletesTheSave_BackToTheMenu()
		{
			LoseToTheBoss();
			Assert.True(File.Exists(Common.Define.BattleDataPathCrypto));
			Assert.Equal(metEnemy, Users.LoadAccount(Users.Ids()[0]).BattleEnemy);
			Tap("BattleUI(Clone)/YesNoDialog", "OnPressNo");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			Assert.False(File.Exists(Common.Define.BattleDataPathCrypto));
			Assert.Equal(string.Empty, Users.LoadAccount(Users.Ids()[0]).BattleEnemy);
			Assert.Equal(10, StoredUser().UserData.CrystalTotal);
		}

		[Fact]
		public void Quit_FromTheMenu_EndsTheBattle_BackToTheMenu()
		{
			BattleController battle = MeetEnemy();
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.Action));
			Tap("BattleUI(Clone)", "ToggleMenu");
			Assert.True(battle.IsPaused);
			Tap("BattleUI(Clone)", "OnPushQuit");
			Assert.Equal(BattleController.Phase.Exiting, battle.CurrentPhase);
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			Assert.False(File.Exists(Common.Define.BattleDataPathCrypto));
		}

		[Fact]
		public void Continue_Paid_RevivesTheParty_AndTakesTheCrystals()
		{
			BattleController battle = LoseToTheBoss();
			Assert.Empty(battle.GetUnits(AreaType.Player));
			Tap("BattleUI(Clone)/YesNoDialog", "OnPressYes");
			Assert.True(RunUntil(() => battle.CurrentPhase != BattleController.Phase.Continue));
			Assert.Equal(3, battle.GetUnits(AreaType.Player).Count);
			Assert.Equal(0, StoredUser().UserData.CrystalTotal);
		}

		[Fact]
		public void Continue_NotOffered_WithTooFewCrystals()
		{
			StartInMenu();
			Assert.True(RunUntil(() => !Find<Field.FieldManager>().Paused));
			EngineHost.Run(2f);
			UserLoginData user = StoredUser();
			Aws.Set(user.UserData, "CrystalTotal", 5);
			Users.Save(user);
			EngineHost.Reset();
			Boot();
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
			BattleController battle = EnterBattle(true);
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			bool offered = false;
			Assert.True(RunUntil(() => (offered |= battle.CurrentPhase == BattleController.Phase.Continue) || battle.CurrentPhase == BattleController.Phase.Exiting, 300f));
			Assert.False(offered);
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
		}

		[Fact]
		public void Continue_RefusedByTheServer_EndsInTheDefeat()
		{
			BattleController battle = LoseToTheBoss();
			UserLoginData user = StoredUser();
			Aws.Set(user.UserData, "CrystalTotal", 0);		// spent on another device meanwhile
			Users.Save(user);
			Tap("BattleUI(Clone)/YesNoDialog", "OnPressYes");
			Assert.True(RunUntil(() => GameObject.Find("BattleUI(Clone)/OKDialog") != null));
			Assert.Equal("Faild.", Label("BattleUI(Clone)/OKDialog/Title"));
			Tap("BattleUI(Clone)/OKDialog", "OnPressOK");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null));
		}
	
		[Fact]
		public void Resume_AfterTheAppWasKilled_RestoresTheSavedBattle_AndPlaysItToItsEnd()
		{
			BattleController battle = MeetEnemy();
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.NextTurn, 300f));
			EngineHost.Run(0.5f);
			BattleInternalData saved = new BattleInternalData();
			saved.LoadWithDecrypt(Common.Define.BattleDataPathCrypto, Users.Ids()[0].ToString());
			Assert.Equal(BattleController.Phase.NextTurn, saved.savedPhase);

			// the app is killed in the middle of the battle and started again; the login goes on with "ContinueBattle"
			// (the flag that the title's login set when a battle was saved: that line is not in this source)
			EngineHost.Reset();
			Boot();
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => "FirstLogin".Equals(LoadingController.GetTransferData())));
			LoadingController.SetTransferData("ContinueBattle");
			Assert.True(RunUntil(() => Find<BattleController>() != null && Find<BattleController>().GetUnits(AreaType.Player).Count > 0));
			battle = Find<BattleController>();
			Assert.Equal(saved.playerFormation, battle.FormationController.GetUnitFormationStr(AreaType.Player));
			Assert.Equal(saved.enemyFormation, battle.FormationController.GetUnitFormationStr(AreaType.Enemy));
			Assert.True(RunUntil(() => Find<BattleResultUIController>() != null, 300f));
		}
	
		[Fact]
		public void DemoBattle_IsDrivenByItsScript_AndSetsItsFlag()
		{
			StartInMenu();
			Assert.True(RunUntil(() => !Find<Field.FieldManager>().Paused));
			Tap("Menu", "BeginDemoBattle", "demo0001_1");
			Assert.True(RunUntil(() => Find<BattleController>() != null && Find<BattleController>().CurrentPhase == BattleController.Phase.Action));
			BattleController battle = Find<BattleController>();
			Assert.False(battle.uiController.autoModeButton.gameObject.activeSelf);		// show|AutoButton|false
			Assert.False(battle.uiController.menuButton.isEnabled);					// disable|MenuButton
			Assert.True(battle.IsPlayerInvincible);									// invincible|Player|true

			// skillMax filled the SP: a tap on the first unit's cell reserves its skill, which shows the skill-name banner
			Chara.UnitController ignis = battle.GetUnits(AreaType.Player)[0];
			Assert.Equal(ignis.Data.SkillPoint2[0], Math.Min(ignis.LocalData.CurrentSp2[0], ignis.Data.SkillPoint2[0]));
			Tap("PlayerStatus/Grid/UnitStatusCell(Clone)#1", "OnClick");
			Assert.True(battle.IsSkillReserved(ignis, 0));
			Assert.True(RunUntil(() => GameObject.Find("SkillNamePanel(Clone)") != null));
			Assert.StartsWith(Table.TableManager.GetUnitData(ignis.Data.UnitID).SkillName, Label("SkillNamePanel(Clone)/Label"));

			// wait|TurnEnd, then exit: back to the Menu, the demo's flag set on the server
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null, 60f));
			Assert.True(RunUntil(() => StoredUser().UserFlag.GetFlagValue("DemoFlag_demo0001_1") == 1));
		}
	}
}
