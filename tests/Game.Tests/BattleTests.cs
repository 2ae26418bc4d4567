using System;
using System.Collections.Generic;
using System.IO;
using Battle;
using Data;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	// The battle: from an encounter on the field to its result, driven as the Player drives it.
	public class BattleTests : PlayerTests
	{
		protected string metEnemy;

		// A new player "Hero" on the Menu map walks into a field enemy: the encounter loads the Battle scene. With a `pattern`,
		// the server's field enemies are that band of FieldData (P0109: the Goblin King's, too strong for a new party), which
		// "Hero" meets after logging in again.
		protected BattleController MeetEnemy(string pattern = null)
		{
			if (pattern == null)
			{
				StartOnMap();
			}
			else
			{
				ReturnWith((user, account) => Band(user, pattern));
			}
			return EnterBattle();
		}

		protected static void Band(UserLoginData user, string pattern)
		{
			foreach (FieldEnemyData stored in user.FieldEnemy.Items)
			{
				Aws.Set(stored, "PatternID", pattern);
			}
		}

		// On the Menu map: taps a field enemy, the hero walks into it.
		protected BattleController EnterBattle()
		{
			Assert.True(RunUntil(() => LoadingController.IsDone && !Find<Field.FieldManager>().Paused && Find<Field.EnemyController>() != null));
			Field.EnemyController enemy = Find<Field.EnemyController>();
			metEnemy = enemy.EnemyData.InstanceID;
			Vector3 point = Camera.main.WorldToScreenPoint(enemy.transform.position);		// a tap on it: the hero walks into it
			Player.Press(point.x, point.y);
			EngineHost.Run(0.1f);
			Player.Release();
			Assert.True(RunUntil(() => Find<BattleController>() != null && Find<BattleController>().CurrentPhase != BattleController.Phase.Loading));
			return Find<BattleController>();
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
			Assert.Equal(3, battle.GetUnits(AreaType.Player).Count);
			Assert.Equal(2, battle.GetUnits(AreaType.Enemy).Count);
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.Action));

			// step mode: each action waits (up to 8 s) with the time bar until a tap
			Tap("BattleUI(Clone)", "OnPushSpeed");
			Tap("SpeedMenu/Step", "OnClick");
			Assert.True(RunUntil(() => GameObject.Find("BattleUI(Clone)/TimeBar") != null));
			Assert.Equal("TAP", Label("BattleUI(Clone)/TimeBar/Wait"));
			Tap("BattleUI(Clone)", "StepActionPlay");
			Assert.Null(GameObject.Find("BattleUI(Clone)/TimeBar"));

			// the turn ends (post statuses, the next-turn banner): the player turns the camera and stays
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.EndTurn, 120f));
			Tap("BattleUI(Clone)", "SwitchCamera");
			Assert.Equal((int)BattleController.CameraMode.Reverse, PlayerPrefs.GetInt("BattleCameraMode"));
			Tap("BattleUI(Clone)", "OnPushStay");
			Assert.Equal(BattleController.Phase.FormationChange, battle.CurrentPhase);

			// combo mode: its first use explains it (the battle waits for OK); the combo banner counts the side's hits
			Tap("BattleUI(Clone)", "OnPushCombo");
			Assert.True(battle.IsPaused);
			Assert.Equal("Information", Label("BattleUI(Clone)/OKDialog/Title"));
			Tap("BattleUI(Clone)/OKDialog", "OnPressOK");
			Assert.False(battle.IsPaused);
			Assert.True(battle.uiController.IsComboMode);
			Assert.True(RunUntil(() => GameObject.Find("BattleUI(Clone)/PlayerCombo") != null, 60f));
			Assert.StartsWith("x1.", Label("BattleUI(Clone)/PlayerCombo/Bonus"));

			// 3x speed and auto mode, to the end
			Tap("BattleUI(Clone)", "OnPushSpeed");
			Tap("SpeedMenu/Speed3", "OnClick");
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.Win, 300f), battle.CurrentPhase.ToString());
			Assert.Empty(battle.GetUnits(AreaType.Enemy));
			Assert.NotEmpty(battle.GetUnits(AreaType.Player));
			Assert.Equal(3f, PlayerPrefs.GetFloat("BattleSpeed"));
			Assert.Equal(1, PlayerPrefs.GetInt("AutoBattleMode"));
		}

		[Fact]
		public void Win_SendsTheResult_ShowsGoldAndRankUp_ThenTheMenuWithoutTheEnemy_AlsoAfterARestart()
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

			// the next start keeps the others where they stood: the hero, on the encounter's spot, meets none at once
			List<string> others = StoredEnemies();
			LoginAgain();
			EngineHost.Run(5f);
			Assert.Null(Find<BattleController>());
			Assert.Equal(others, StoredEnemies());
		}
	
		// The boss's band beats the party; the continue is offered (10 crystals): No.
		protected BattleController LoseToTheBoss()
		{
			BattleController battle = MeetEnemy("P0109");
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
			ReturnWith((user, account) =>
			{
				Aws.Set(user.UserData, "CrystalTotal", 5);
				Band(user, "P0109");
			});
			BattleController battle = EnterBattle();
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
	
		// The battle's save (written by AsyncDataWriter on its own thread): null while it is not there or half written.
		protected static BattleInternalData SavedBattle()
		{
			try
			{
				BattleInternalData saved = new BattleInternalData();
				saved.LoadWithDecrypt(Common.Define.BattleDataPathCrypto, Users.Ids()[0].ToString());
				return saved;
			}
			catch (Exception)
			{
				return null;
			}
		}

		[Fact]
		public void Resume_AfterTheAppWasKilled_RestoresTheSavedBattle_AndPlaysItToItsEnd()
		{
			BattleController battle = MeetEnemy();
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.NextTurn, 300f));
			BattleInternalData saved = null;
			Assert.True(RunUntil(() => (saved = SavedBattle()) != null && saved.savedPhase == BattleController.Phase.NextTurn));

			// the app is killed in the middle of the battle and started again: the title's login goes back to the battle
			EngineHost.Reset();
			Boot();
			Tap("Title", "OnTapTitle");
			Assert.True(RunUntil(() => Find<BattleController>() != null && Find<BattleController>().GetUnits(AreaType.Player).Count > 0));
			battle = Find<BattleController>();
			// the enemies left keep the HP of the saved turn
			Assert.Equal(saved.enemyData.PartyData.items.FindAll(u => u.CurrentHP > 0).ConvertAll(u => u.CurrentHP), new List<Chara.UnitController>(battle.GetUnits(AreaType.Enemy)).ConvertAll(u => u.LocalData.CurrentHP));
			Assert.Equal(saved.playerFormation, battle.FormationController.GetUnitFormationStr(AreaType.Player));
			Assert.Equal(saved.enemyFormation, battle.FormationController.GetUnitFormationStr(AreaType.Enemy));
			Assert.True(RunUntil(() => Find<BattleResultUIController>() != null, 300f));
		}
	
		[Fact]
		public void DemoBattle_IsDrivenByItsScript_AndSetsItsFlag()
		{
			StartOnMap();
			Assert.True(RunUntil(() => !Find<Field.FieldManager>().Paused));
			Tap("Menu", "BeginDemoBattle", "demo0001_1");
			Assert.True(RunUntil(() => Find<BattleController>() != null && Demo.StoryPlayer.GetState() == Demo.StoryPlayer.State.Waiting));
			BattleController battle = Find<BattleController>();
			Assert.False(battle.uiController.autoModeButton.gameObject.activeSelf);		// show|AutoButton|false
			Assert.True(battle.IsPlayerInvincible);									// invincible|Player|true
			Assert.Equal(BattleController.Phase.Loading, battle.CurrentPhase);			// the battle waits while the story plays

			// wait|TurnEnd: the battle plays a turn; then the story goes on, and exit leaves for the Menu
			Tap("StoryPlayer(Clone)", "OnTap");
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.EndTurn && Demo.StoryPlayer.GetState() == Demo.StoryPlayer.State.Waiting, 120f));
			Assert.Equal("[3F2410FF]よく戦いました。道が開けました。[FFFFFF00][-]", Label("StoryPlayer(Clone)/Default(Clone)/Window/Frame/Text/Label"));	// the second text alone
			Tap("StoryPlayer(Clone)", "OnTap");
			Assert.True(RunUntil(() => GameObject.Find("Menu/Map(Clone)") != null, 60f));
			Assert.True(RunUntil(() => StoredUser().UserFlag.GetFlagValue("DemoFlag_demo0001_1") == 1));
		}

		[Fact]
		public void Skill_WhenTheSpIsFull_ATapOnTheCellReservesIt_AndShowsItsName()
		{
			BattleController battle = MeetEnemy();
			battle.IsEnemyInvincible = true;
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Chara.UnitController alan = Unit(battle, "U0101");		// the first cell; 30 SP, +1 at every action of the turn
			Assert.True(RunUntil(() => alan.LocalData.CurrentSp2[0] >= alan.Data.SkillPoint2[0] && battle.CurrentPhase == BattleController.Phase.EndTurn, 300f));
			Assert.NotNull(GameObject.Find("PlayerStatus/Grid/UnitStatusCell(Clone)/Sp/Ready"));
			Tap("PlayerStatus/Grid/UnitStatusCell(Clone)#1", "OnClick");
			Assert.True(battle.IsSkillReserved(alan, 0));
			Assert.True(RunUntil(() => GameObject.Find("SkillNamePanel(Clone)") != null, 60f));
			Assert.StartsWith(Table.TableManager.GetUnitData("U0101").SkillName, Label("SkillNamePanel(Clone)/Label"));
			Assert.Equal(0, alan.LocalData.CurrentSp2[0]);
		}

		// ##### The rules the battle rests on, on the units of a battle just begun (its Intro: nothing has acted yet) #####

		protected static Chara.UnitController Unit(BattleController battle, string unitId)
		{
			foreach (AreaType area in new AreaType[] { AreaType.Player, AreaType.Enemy })
			{
				foreach (Chara.UnitController unit in battle.GetUnits(area))
				{
					if (unit.Data.UnitID == unitId)
					{
						return unit;
					}
				}
			}
			return null;
		}

		protected static string[] Labels(string path)
		{
			List<string> texts = new List<string>();
			for (int i = 1; Player.Find(path + "#" + i) != null; i++)
			{
				texts.Add(Player.Find(path + "#" + i).GetComponentInChildren<UILabel>().text);
			}
			return texts.ToArray();
		}

		[Fact]
		public void Rule_ElementFactors_AndFixedDamage()
		{
			BattleController battle = MeetEnemy();
			Chara.UnitController alan = Unit(battle, "U0101");		// Fire
			Chara.UnitController marina = Unit(battle, "U0201");	// Water
			Chara.UnitController lucia = Unit(battle, "U0401");		// Light
			Chara.UnitController goblin = Unit(battle, "E0101");	// Wood
			alan.BeginAction(alan.GetActionData(0, ActionData.ActionPhaseType.Active));		// Slash x1.0
			marina.BeginAction(marina.GetActionData(0, ActionData.ActionPhaseType.Active));	// Slash x1.0
			lucia.BeginAction(lucia.GetActionData(0, ActionData.ActionPhaseType.Active));	// Stone Throw: 30 fixed

			// Fire beats Wood x1.5, Wood beats Water x0.75; the attack varies by 5%; without a damage cut a hit is not cut
			Assert.True(StatusCalculator.IsStrongElement(alan, goblin));
			Assert.InRange(StatusCalculator.CalcDamage(alan, goblin), (int)(alan.Attack * 0.95f * 1.5f) - 1, (int)(alan.Attack * 1.05f * 1.5f));
			Assert.True(StatusCalculator.IsWeakElement(marina, goblin));
			Assert.InRange(StatusCalculator.CalcDamage(marina, goblin), (int)(marina.Attack * 0.95f * 0.75f) - 1, (int)(marina.Attack * 1.05f * 0.75f));
			Assert.Equal(30, StatusCalculator.CalcDamage(lucia, goblin));
		}

		[Fact]
		public void Rule_TargetsFollowTheActionArea()
		{
			BattleController battle = MeetEnemy();
			Chara.UnitController alan = Unit(battle, "U0101");
			Chara.UnitController lucia = Unit(battle, "U0401");
			FormationController formation = battle.FormationController;

			Chara.UnitController[] single = formation.GetTargets(alan, alan.GetActionData(0, ActionData.ActionPhaseType.Active));	// Single (0,1)
			Assert.Single(single);
			Assert.Equal(-1, single[0].areaId);
			Assert.Equal(0f, formation.GetUnitGridPos(single[0]).y);
			Chara.UnitController[] line = formation.GetTargets(alan, alan.GetActionData(1, ActionData.ActionPhaseType.Active));		// LineF (0): the front row
			Assert.Equal(formation.GetUnitsAtLine(AreaType.Enemy, 0).Length, line.Length);
			Chara.UnitController[] party = formation.GetTargets(lucia, lucia.GetActionData(2, ActionData.ActionPhaseType.Active));	// Heal: All of the party
			Assert.Equal(3, party.Length);
			Assert.All(party, u => Assert.Equal(1, u.areaId));
		}

		[Fact]
		public void Rule_PoisonAndRecover_AtTheTurnEnd()
		{
			BattleController battle = MeetEnemy();
			battle.IsEnemyInvincible = true;
			Chara.UnitController alan = Unit(battle, "U0101");
			Chara.UnitController marina = Unit(battle, "U0201");
			marina.AddStatus(StatusFactory.Create(new string[] { "Poison", "25" }));
			alan.AddStatus(StatusFactory.Create(new string[] { "Recover", "40" }));
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.PostStatus, 120f));
			Assert.True(RunUntil(() => GameObject.Find("TxEffectHeal(Clone)") != null));		// Recover (priority 1) first
			int recovered = int.Parse(Labels("UIEffectRoot/TxEffectHeal(Clone)")[0]);
			Assert.InRange(recovered, (int)((40 + alan.Heal) / 2 * 0.95f) - 1, (int)((40 + alan.Heal) / 2 * 1.05f) + 1);
			Assert.True(RunUntil(() => GameObject.Find("TxEffectDamagePoison(Clone)") != null));	// then Poison (2)
			Assert.Equal(new string[] { "25" }, Labels("UIEffectRoot/TxEffectDamagePoison(Clone)"));
		}

		[Fact]
		public void Rule_ReviveBringsTheFallenBack_AtTheNextTurnEnd()
		{
			BattleController battle = MeetEnemy();
			battle.IsEnemyInvincible = true;
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Chara.UnitController lucia = Unit(battle, "U0401");
			lucia.AddStatus(StatusFactory.Create(new string[] { "Revive", "1" }));
			lucia.AddStatus(StatusFactory.Create(new string[] { "Poison", "9999" }));
			Assert.True(RunUntil(() => !battle.GetUnits(AreaType.Player).Contains(lucia), 120f));		// the poison fells her: to the cemetery
			Assert.Equal(BattleController.Phase.PostStatus, battle.CurrentPhase);
			Assert.True(RunUntil(() => battle.GetUnits(AreaType.Player).Contains(lucia), 120f));		// the next turn end: back
			Assert.Equal(1, lucia.CurrentHP);
			Assert.Empty(lucia.GetStatusIcons());
		}

		[Fact]
		public void Rule_AGuardTakesPartOfTheHit()
		{
			BattleController battle = MeetEnemy();
			battle.IsEnemyInvincible = true;
			battle.IsPlayerInvincible = true;
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Chara.UnitController alan = Unit(battle, "U0101");	// Guard (front row): 50% to step in, halves the hit
			Assert.True(RunUntil(() => alan.GetActiveSchedulerType() == Chara.Scheduler.SchedulerType.Protect, 300f));
			int hp = alan.CurrentHP;
			Assert.Contains(battle.GetUnits(AreaType.Player), u => u.Protector.unit == alan);
			Assert.True(RunUntil(() => alan.CurrentHP < hp));
		}

		[Fact]
		public void Rule_DropUpScalesTheDropLottery()
		{
			// a goblin's lottery (of 100): a unit 10, its drop group G0101 60, nothing the other 30; DropUp +50% scales them
			// to 15 and 90: every goblin felled drops something
			BattleController battle = MeetEnemy();
			foreach (Chara.UnitController unit in battle.GetUnits(AreaType.Player))
			{
				unit.AddStatus(StatusFactory.Create(new string[] { "DropUp", "50" }));
			}
			Assert.Equal(1.5f, StatusCalculator.CalcDropUpRate(Unit(battle, "U0101")));
			Tap("BattleUI(Clone)", "ToggleAutoMode");
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.Win, 300f));
			// the HUD's counters: units (shown by the "Material" label: UIController's crossed names), items and materials, gold (50 a drop)
			int drops = int.Parse(Label("BattleUI(Clone)/Drops/Material")) + int.Parse(Label("BattleUI(Clone)/Drops/Tresure")) + int.Parse(Label("BattleUI(Clone)/Drops/Coin")) / 50;
			Assert.Equal(2, drops);
		}

		[Fact]
		public void Rule_RotationMovesTheRowsForward()
		{
			BattleController battle = MeetEnemy("P0102");		// slimes in the front and the middle row
			battle.IsEnemyInvincible = true;
			FormationController formation = battle.FormationController;
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.EndTurn, 120f));
			Chara.UnitController[] front = formation.GetUnitsAtLine(AreaType.Enemy, 0);
			Chara.UnitController[] middle = formation.GetUnitsAtLine(AreaType.Enemy, 1);
			Assert.Single(front);
			Assert.Single(middle);

			// the middle row comes to the front; the front goes back (the empty last row closes up to the middle)
			formation.UpdateFormation(AreaType.Enemy, 1);
			Assert.Equal(middle, formation.GetUnitsAtLine(AreaType.Enemy, 0));
			Assert.Equal(front, formation.GetUnitsAtLine(AreaType.Enemy, 1));

			// the player's rotation (auto-rotate on, then the turn's end): a party in one row stays in front
			string party = formation.GetUnitFormationStr(AreaType.Player);
			Tap("BattleUI(Clone)", "OnPushRotate");
			Assert.True(battle.IsAutoRotate);
			Tap("BattleUI(Clone)", "OnPushStay");
			Assert.Equal(BattleController.Phase.FormationChange, battle.CurrentPhase);
			Assert.Equal(party, formation.GetUnitFormationStr(AreaType.Player));
		}

		[Fact]
		public void Rule_AnActionThatNeverEnds_TimesOutAfter30s()
		{
			BattleController battle = MeetEnemy();
			Assert.True(RunUntil(() => battle.CurrentPhase == BattleController.Phase.Action));
			foreach (AreaType area in new AreaType[] { AreaType.Player, AreaType.Enemy })
			{
				foreach (Chara.UnitController unit in battle.GetUnits(area))
				{
					unit.PauseScheduler();		// a stuck action script: no more messages
				}
			}
			EngineHost.Run(28f);
			Assert.Equal(BattleController.Phase.Action, battle.CurrentPhase);
			Assert.True(RunUntil(() => battle.CurrentPhase != BattleController.Phase.Action, 3f));
			Assert.Equal(BattleController.Phase.PostStatus, battle.CurrentPhase);
		}
	}
}
