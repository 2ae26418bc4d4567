using System.Reflection;

namespace Data
{
	/// <summary>
	/// バトル背景. 値は加算読み込みするシーン名
	/// </summary>
	public enum BattleBGType
	{
		None,
		Boss,
		BossLit,
		StepLand00,
		StepLand01,
		StepLand02,
		StepLand03,
		StepLand04,
		StepLand05,
		StepLand06,
		StepLand07,
		StepLand08,
		StepLand09,
		StepLand10,
		StepLand11,
		StepLand12,
		StepLand13,
		StepLand14,
		StepLand15,
		StepLand16,
	}

	public enum BattleModeType
	{
		Normal,
		Pvp,
		PvpEve,
	}

	/// <summary>
	/// 現在のエリアの状態
	/// </summary>
	public class UserField : AwsObject<UserField>
	{
		public UserField(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		/// <summary>
		/// エリアのボス経験値 (敵を倒すと貯まる)
		/// </summary>
		public int BossExp { get; private set; }
	}

	/// <summary>
	/// フィールドに出ている敵シンボル
	/// </summary>
	public class FieldEnemy : AwsArray<FieldEnemy, FieldEnemyData>
	{
		public FieldEnemy(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	public class FieldEnemyData : AwsObject<FieldEnemyData>
	{
		public FieldEnemyData() : base(null, null)
		{
			Init();
		}

		public FieldEnemyData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			Init();
		}

		public string InstanceID { get; private set; }
		/// <summary>
		/// 敵パターン (末尾 "ex" は強化版)
		/// </summary>
		public string PatternID { get; private set; }
		/// <summary>
		/// 位置 "(x,y)"
		/// </summary>
		public string Pos { get; private set; }
		/// <summary>
		/// シンボルの見た目の上書き "name color diff"
		/// </summary>
		public string SymbolOverride { get; private set; }
		public string LeaderUnitID { get; private set; }
		public string GraphicPath { get; private set; }
		public float UnitScale { get; private set; }
		/// <summary>
		/// 出現を止めるボス経験値 (-1: なし, 10000: 光るボス)
		/// </summary>
		public int ExpStop { get; private set; }
		public int BossExp { get; private set; }
		public int Consume { get; private set; }

		protected void Init()
		{
			InstanceID = string.Empty;
			PatternID = string.Empty;
			Pos = string.Empty;
			SymbolOverride = string.Empty;
			LeaderUnitID = string.Empty;
			GraphicPath = string.Empty;
			UnitScale = 1.0f;
			ExpStop = -1;
		}
	}

	/// <summary>
	/// ボス経験値を直接設定するリクエスト
	/// </summary>
	public class BossExpRequest : AwsObject<BossExpRequest>
	{
		public BossExpRequest(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public int UserID { get; set; }
		public int BossExp { get; set; }
		/// <summary>
		/// 出現数の上限に達した敵
		/// </summary>
		public KillCount[] KillCounts { get; set; }
	}

	public class KillCount
	{
		public string PatternID;
		public int Count;
	}
}
