using System.Reflection;

namespace Data
{
	/// <summary>
	/// 対戦 (VS) のユーザー情報 (/vs)
	/// </summary>
	public class VsData : AwsObject<VsData>
	{
		public VsData() : base(null, null)
		{
		}

		public VsData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public string RankName { get; private set; }
		public int Ranking { get; private set; }
		public int TeamPower { get; private set; }
		public int RankPoint { get; private set; }
		public int BattlePoint { get; private set; }
		public string BunnerURL { get; private set; }
		public string CurrentFormation { get; private set; }
		/// <summary>
		/// 挑まれて得たBP (表示したら0にする)
		/// </summary>
		public int ReceiveBp { get; set; }
		/// <summary>
		/// 前週のボーナス (表示したら0にする)
		/// </summary>
		public int ResidualBonus { get; set; }
		public int BattleStamina { get; set; }
		public long BSUpdateTime { get; set; }
		public int BSMax { get; private set; }
		public int HasEventRewards { get; private set; }
		public int EventSpurtFlag { get; private set; }
		public string LastEventID { get; private set; }
		public VsEventList Events { get; private set; }
		public VsParticipatedEvents ParticipatedEvents { get; private set; }
		public VsShopList ShopList { get; private set; }
	}

	/// <summary>
	/// 開催中のVSイベント
	/// </summary>
	public class VsEventData : AwsObject<VsEventData>
	{
		public VsEventData() : base(null, null)
		{
		}

		public VsEventData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public string EventID { get; private set; }
		public string EventScheduleID { get; private set; }
		public string EventRewardID { get; private set; }
		/// <summary>
		/// バトル背景 (BattleBGType の名前)
		/// </summary>
		public string BattleBG { get; private set; }
		public string BunnerURL { get; private set; }
		public string Desc { get; private set; }
		/// <summary>
		/// 参加ユニットへのステータスボーナス
		/// </summary>
		public string StatusBonus { get; private set; }
	}

	/// <summary>
	/// 参加したVSイベントの成績
	/// </summary>
	public class VsParticipatedEvent : AwsObject<VsParticipatedEvent>
	{
		public VsParticipatedEvent() : base(null, null)
		{
		}

		public VsParticipatedEvent(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public string EventID { get; private set; }
		public string VSEventSettings { get; private set; }
		public string Status { get; private set; }
		public int Point { get; private set; }
		public int Ranking { get; private set; }
	}

	/// <summary>
	/// BPショップの商品
	/// </summary>
	public class VsShopData : AwsObject<VsShopData>
	{
		public VsShopData() : base(null, null)
		{
		}

		public VsShopData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public string Name { get; private set; }
		public string Desc { get; private set; }
		/// <summary>
		/// "type:id"
		/// </summary>
		public string Item { get; private set; }
		public string ItemID { get; private set; }
		public string Group { get; private set; }
		public int BattlePoint { get; private set; }
		public int Amount { get; private set; }
	}

	/// <summary>
	/// 対戦の結果 (/vs/result, /vs/reward/event)
	/// </summary>
	public class VsResult : AwsObject<VsResult>
	{
		public VsResult() : base(null, null)
		{
		}

		public VsResult(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public int RPGot { get; private set; }
		public int BPGot { get; private set; }
		public int EPGot { get; private set; }
		public int Ranking { get; private set; }
		public int RankPoint { get; private set; }
	}

	/// <summary>
	/// 対戦相手
	/// </summary>
	public class Opponent : AwsObject<Opponent>
	{
		public Opponent() : base(null, null)
		{
		}

		public Opponent(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public int UserID { get; private set; }
		public string UserName { get; private set; }
		public string ReferenceID { get; private set; }
		/// <summary>
		/// 最後に戦った時刻 (UnixTime ミリ秒)
		/// </summary>
		public long LastBattleAt { get; private set; }
		public UnitData LeaderUnit { get; private set; }
		public OpponentVsData VsData { get; private set; }
	}

	public class OpponentVsData : AwsObject<OpponentVsData>
	{
		public OpponentVsData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public string RankName { get; private set; }
		public int TeamPower { get; private set; }
	}

	/// <summary>
	/// マッチングの結果 (/vs/matching)
	/// </summary>
	public class MatchingData : AwsObject<MatchingData>
	{
		public MatchingData() : base(null, null)
		{
		}

		public MatchingData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public OpponentList Opponents { get; private set; }
	}
}
