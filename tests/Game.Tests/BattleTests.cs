using Battle;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The battle (issue 13): from an encounter on the field to its result, driven as the Player drives it.
	public class BattleTests : PlayerTests
	{
		// A new player "Hero" on the Menu map steps onto the nearest field enemy: the encounter loads the Battle scene.
		protected static BattleController MeetEnemy()
		{
			StartInMenu();
			Assert.True(RunUntil(() => LoadingController.IsDone && !Find<Field.FieldManager>().Paused && Find<Field.EnemyController>() != null));
			Find<Field.PlayerController>().transform.position = Find<Field.EnemyController>().transform.position;
			Assert.True(RunUntil(() => Find<BattleController>() != null && Find<BattleController>().CurrentPhase != BattleController.Phase.Loading));
			return Find<BattleController>();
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
	}
}
