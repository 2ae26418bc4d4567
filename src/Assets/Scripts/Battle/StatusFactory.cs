using System;
using System.Globalization;
using Table;
using StatusData = Data.Local.StatusData;

namespace Battle
{
	/// <summary>
	/// アクション・リーダースキル・VSイベントのボーナスからステータス (バフ/デバフ/継続効果) を作る。
	/// 種類ごとの Priority, Effect, IconType, Phase は StatusData テーブル (キー: 種類名) から。
	/// Value: 能力の増減・DamageCut・DropUp は %、Recover と Poison は1ターンの回復量/ダメージ、Escape は確率 (0-1)
	/// </summary>
	public static class StatusFactory
	{
		// アクションの EffectParam: [0]=種類 [1]=a(%) [2]=b(固定値) [3]=ターン数 (なければ戦闘中ずっと)
		public static StatusData Create(Data.ActionData action, Chara.UnitController unit)
		{
			string[] param = action.EffectParam;
			float a = GetParam(param, 1);
			float b = GetParam(param, 2);
			int turn = param.Length > 3 ? int.Parse(param[3]) : -1;
			return Create(param[0], CalcValue(param[0], a, b, unit), turn);
		}

		// リーダースキル: EffectType=種類、EffectParam="a" または "(a,b)"。戦闘中ずっと
		public static StatusData Create(LeaderSkill leaderSkill, Chara.UnitController unit)
		{
			string[] param = leaderSkill.GetEffectParam().Split("(),: ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			string type = leaderSkill.GetEffectType();
			return Create(type, CalcValue(type, GetParam(param, 0), GetParam(param, 1), unit), -1);
		}

		// VSイベントのボーナス "Tag:Human:AttackUp:20" を区切ったもの。種類名がなければnull
		public static StatusData Create(string[] tokens)
		{
			for (int i = 0; i < tokens.Length; i++)
			{
				if (Enum.IsDefined(typeof(StatusData.StatusTypes), tokens[i]))
				{
					return Create(tokens[i], GetParam(tokens, i + 1), -1);
				}
			}
			return null;
		}

		static StatusData Create(string type, float value, int turn)
		{
			Table.StatusData master = TableManager.GetStatusData(type);
			if (master == null)
			{
				Common.Debug.LogErrorFormat("StatusData [{0}] is not found.", type);
				return null;
			}
			StatusData status = new StatusData();
			status.StatusType = (StatusData.StatusTypes)Enum.Parse(typeof(StatusData.StatusTypes), type);
			status.Priority = master.GetPriority();
			status.Effect = master.GetEffect();
			status.IconType = master.GetIconType();
			status.Phase = (StatusData.PhaseType)Enum.Parse(typeof(StatusData.PhaseType), master.GetPhase());
			status.Value = (status.StatusType == StatusData.StatusTypes.Escape) ? value / 100f : value;
			status.Turn = turn;
			return status;
		}

		// 回復は使い手の回復力の a% + b、毒は使い手の攻撃力の a% + b、ほかは a + b (%)
		static float CalcValue(string type, float a, float b, Chara.UnitController unit)
		{
			if (type == StatusData.StatusTypes.Recover.ToString())
			{
				return unit.Heal * a / 100f + b;
			}
			if (type == StatusData.StatusTypes.Poison.ToString())
			{
				return unit.Attack * a / 100f + b;
			}
			return a + b;
		}

		static float GetParam(string[] param, int index)
		{
			if (index < param.Length)
			{
				return float.Parse(param[index], CultureInfo.InvariantCulture);
			}
			return 0f;
		}
	}
}
