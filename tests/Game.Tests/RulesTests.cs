using Table;
using Xunit;
using LocalStatus = Data.Local.StatusData;

namespace Game.Tests
{
	public class RulesTests : FreshEngine
	{
		static Data.UnitData Unit(string unitId, int lv, int exp = 0)
		{
			Data.UnitData unit = new Data.UnitData();
			unit.SetProperty("UnitID", unitId);
			unit.SetProperty("UnitLv", lv.ToString());
			unit.SetProperty("UnitExp", exp.ToString());
			return unit;
		}

		[Fact]
		public void UnitFormulasFollowTheMasterRows()
		{
			// U0301 Gord: LevelMax 40, LevelLimit 50, HP 500-1600, Attack 130-420, Heal 40-130, Speed 40-65,
			// ExpTotal 50000, SellPrice 150, Rarity 3 (Synthe 20), Wood, evolves to U0302
			UnitData gord = TableManager.GetUnitData("U0301");
			Assert.Equal(787, Chara.Util.CalcUnitHp(gord, 11, 5));		// 500 + 1100*10/39 (282) + 5
			Assert.Equal(204, Chara.Util.CalcUnitAttack(gord, 11, 0));	// 130 + 290*10/39 (74)
			Assert.Equal(63, Chara.Util.CalcUnitHeal(gord, 11, 0));		// 40 + 90*10/39 (23)
			Assert.Equal(46, Chara.Util.CalcUnitSpeed(gord, 11, 0));	// 40 + 25*10/39 (6)
			Assert.Equal(1600, Chara.Util.CalcUnitHp(gord, 40, 0));

			Assert.Equal(0, Chara.Util.CalcExpFromLv(gord, 1));
			Assert.Equal(3287, Chara.Util.CalcExpFromLv(gord, 11));		// 50000*10*10/(39*39)
			Assert.Equal(50000, Chara.Util.CalcExpFromLv(gord, 40));
			Assert.Equal(11, Chara.Util.GetNextLevel(gord, Unit("U0301", 1), 3287));	// Lv12 needs 50000*121/1521 = 3977
			Assert.Equal(10, Chara.Util.GetNextLevel(gord, Unit("U0301", 1), 3286));
			Assert.Equal(40, Chara.Util.GetNextLevel(gord, Unit("U0301", 39, 48000), 999999));	// stops at LevelMax + LvExt 0

			// material Lv3 Alan (Fire, 200 + 40/Lv) 280; Lv5 Goblin (Wood, 100 + 20/Lv) 180, same element x1.5 = 270
			Assert.Equal(280, Chara.Util.GetSynthExp(Unit("U0101", 3), TableManager.GetUnitData("U0101"), gord));
			Assert.Equal(270, Chara.Util.GetSynthExp(Unit("E0101", 5), TableManager.GetUnitData("E0101"), gord));
			Assert.Equal(440, Chara.Util.GetSynthGold(gord, 11, 2));	// Synthe 20 * Lv11 * 2 materials
			Assert.Equal(1650, Chara.Util.GetSellPrice(Unit("U0301", 11)));	// 150 * Lv11

			Assert.Equal(10, Chara.Util.GetCalcCharaLimitBreakMax(gord));	// 50 - 40
			Chara.CalcCharaEvo first = Chara.Util.GetCalcCharaEvoMax(gord);
			Chara.CalcCharaEvo evolved = Chara.Util.GetCalcCharaEvoMax(TableManager.GetUnitData("U0302"));
			Assert.Equal(new[] { 0, 1, 1, 1 }, new[] { first.count, first.max, evolved.count, evolved.max });
		}

		[Fact]
		public void LotteryDrawsByWeight()
		{
			UnityEngine.Random.InitState(5);
			// BattleController.CalcDrops: Lottery(100) with a 10% unit drop mostly draws nothing
			Util.Lottery<string> drop = new Util.Lottery<string>(100);
			drop.AddItem("Unit", 10);
			int units = 0;
			int none = 0;
			for (int i = 0; i < 1000; i++)
			{
				string d = drop.Draw();
				units += d == "Unit" ? 1 : 0;
				none += d == null ? 1 : 0;
			}
			Assert.Equal(1000, units + none);
			Assert.InRange(units, 60, 140);

			// a drop group: Lottery(0) always picks one, by the weights (1:3)
			Util.Lottery<string> group = new Util.Lottery<string>(0);
			group.AddItem("G1", 1);
			group.AddItem("G3", 3);
			int g1 = 0;
			int g3 = 0;
			for (int i = 0; i < 1000; i++)
			{
				string d = group.Draw();
				g1 += d == "G1" ? 1 : 0;
				g3 += d == "G3" ? 1 : 0;
			}
			Assert.Equal(1000, g1 + g3);
			Assert.InRange(g3, 680, 820);
		}

		[Fact]
		public void StatusFromAnActionRow()
		{
			// A0007 Battle Cry: EffectParam (AttackUp,10,0), no turn count: a + b, for the whole battle
			Data.ActionData cry = new Data.ActionData();
			cry.SetProperty("EffectParam", "(AttackUp,10,0)");
			LocalStatus up = Battle.StatusFactory.Create(cry, null);
			Assert.Equal(LocalStatus.StatusTypes.AttackUp, up.StatusType);
			Assert.Equal(new object[] { 10f, -1, LocalStatus.PhaseType.Always, "attack-up" }, new object[] { up.Value, up.Turn, up.Phase, up.IconType });

			// A0008 Poison Dart: (Poison,30,0,3): 30% of the user's attack (200) + 0 each turn end, 3 turns
			Data.ActionData dart = new Data.ActionData();
			dart.SetProperty("EffectParam", "(Poison,30,0,3)");
			Data.UnitDetail detail = new Data.UnitDetail();
			detail.SetProperty("UnitAttack", "200");
			detail.SetProperty("UnitHP", "1000");
			Data.Local.UnitData local = new Data.Local.UnitData();
			local.CurrentHP = 1000;
			Chara.UnitController user = new UnityEngine.GameObject("user").AddComponent<Chara.UnitController>();
			user.SetData(detail, local, 10);
			LocalStatus poison = Battle.StatusFactory.Create(dart, user);
			Assert.Equal(LocalStatus.StatusTypes.Poison, poison.StatusType);
			Assert.Equal(new object[] { 60f, 3, LocalStatus.PhaseType.TurnEnd, 2 }, new object[] { poison.Value, poison.Turn, poison.Phase, poison.Priority });
		}

		[Fact]
		public void MasterDecimals_ReadAlikeOnADecimalCommaDevice()
		{
			// 1-3 Dark Highlands: Stamina 1.5 a step, also on a device whose locale writes 1,5
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Assert.Equal(1.5f, TableManager.GetAreaData("1-3").Stamina);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
