using System.Reflection;

namespace Data.Local
{
	/// <summary>
	/// 端末だけに保存するデータ (ユニットの現在HP/SP、バトル中のステータス)
	/// </summary>
	public class LocalData : AwsObject<LocalData>
	{
		public LocalData() : base(null, null)
		{
			PartyData = new PartyData();
		}

		public LocalData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			PartyData = new PartyData();
		}

		public PartyData PartyData { get; set; }
	}

	public class PartyData : AwsArray<PartyData, UnitData>
	{
		public PartyData() : base(null, null)
		{
		}

		public PartyData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	/// <summary>
	/// ユニットの端末側の状態
	/// </summary>
	public class UnitData : AwsObject<UnitData>
	{
		public UnitData() : base(null, null)
		{
			InstanceID = string.Empty;
			StatusList = new StatusList();
		}

		public string InstanceID { get; set; }
		public float CurrentHP { get; set; }
		public int[] CurrentSp2 { get; set; }
		/// <summary>
		/// かかっているステータス (バフ、毒など)
		/// </summary>
		public StatusList StatusList { get; private set; }
	}

	public class StatusList : AwsArray<StatusList, StatusData>
	{
		public StatusList() : base(null, null)
		{
		}

		public StatusList(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	/// <summary>
	/// ユニットにかかっているステータス1つ (StatusFactory が作る)
	/// </summary>
	public class StatusData : AwsObject<StatusData>
	{
		public enum StatusTypes
		{
			HPUp,
			AttackUp,
			AttackDown,
			HealUp,
			HealDown,
			SpeedUp,
			SpeedDown,
			DamageCut,
			DropUp,
			Recover,
			Escape,
			Revive,
			Poison,
		}

		/// <summary>
		/// 効果の出るタイミング
		/// </summary>
		public enum PhaseType
		{
			/// <summary>かかっている間ずっと (能力値の増減)</summary>
			Always,
			/// <summary>ターン終了時 (毒、リジェネ、復活、逃走)</summary>
			TurnEnd,
		}

		public StatusData() : base(null, null)
		{
			Init();
		}

		public StatusData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			Init();
		}

		public StatusData(StatusData status) : base(null, null)
		{
			StatusType = status.StatusType;
			Value = status.Value;
			Priority = status.Priority;
			Effect = status.Effect;
			IconType = status.IconType;
			IsPassive = status.IsPassive;
			Turn = status.Turn;
			Phase = status.Phase;
		}

		public StatusTypes StatusType { get; set; }
		public float Value { get; set; }
		/// <summary>
		/// ターン終了時の処理順
		/// </summary>
		public int Priority { get; set; }
		/// <summary>
		/// 演出 (Chara.Scheduler.SchedulerType の名前、無ければ空)
		/// </summary>
		public string Effect { get; set; }
		public string IconType { get; set; }
		public bool IsPassive { get; set; }
		/// <summary>
		/// 残りターン (負は無期限)
		/// </summary>
		public int Turn { get; set; }
		public PhaseType Phase { get; set; }

		protected void Init()
		{
			Effect = string.Empty;
			IconType = string.Empty;
		}
	}
}
