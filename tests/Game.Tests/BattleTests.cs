using System;
using System.Collections.Generic;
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
		protected BattleController MeetEnemy()
		{
			StartInMenu();
			Assert.True(RunUntil(() => LoadingController.IsDone && !Find<Field.FieldManager>().Paused && Find<Field.EnemyController>() != null));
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
	}
}
