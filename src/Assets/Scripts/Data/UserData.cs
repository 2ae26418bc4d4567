using System.Reflection;

namespace Data
{
	/// <summary>
	/// ユーザー情報 (リクエストにはこのままLitJsonで送る)
	/// </summary>
	public class UserData : AwsObject<UserData>
	{
		/// <summary>
		/// ログイン時にリセットするエリアの内容 (デバッグ、ボス経験値0)
		/// </summary>
		public enum AreaReset
		{
			None,
			Enemy,
			All,
		}

		public UserData() : base(null, null)
		{
			Init();
		}

		public UserData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			Init();
		}

		public int UserID { get; set; }
		public string UserName { get; set; }
		public int UserLevel { get; set; }
		public int UserExp { get; private set; }
		public double Stamina { get; set; }
		public int StaminaMax { get; private set; }
		public long StaminaUpdateTime { get; set; }
		public int BattleStamina { get; set; }
		public long BSUpdateTime { get; private set; }
		public long Gold { get; private set; }
		public int CrystalTotal { get; private set; }
		public int FriendPoint { get; private set; }
		public int UnitBox { get; private set; }
		public int UnitCost { get; private set; }
		public long CreatedAt { get; private set; }
		public string MapAreaID { get; private set; }
		public string FieldPos { get; set; }
		public string CurrentFormation { get; set; }
		public string SearchID { get; private set; }
		public string DeviceKey { get; set; }
		public string DebugFixDate { get; set; }
		public string StoreDomain { get; set; }
		public string VersionName { get; set; }
		public AreaReset ResetArea { get; set; }

		/// <summary>
		/// 助っ人に呼んでいる冒険者
		/// </summary>
		public Friend FriendData { get; private set; }
		/// <summary>
		/// 助っ人と一緒に戦える残り回数
		/// </summary>
		public int FriendCount { get; private set; }
		/// <summary>
		/// 助っ人のユーザーID
		/// </summary>
		public int FriendID { get; private set; }
		public int FriendMax { get; private set; }
		public int FriendNum { get; private set; }

		public Events Events { get; private set; }
		public Products Products { get; private set; }

		protected void Init()
		{
			UserName = string.Empty;
			MapAreaID = string.Empty;
			FieldPos = string.Empty;
			CurrentFormation = string.Empty;
			SearchID = string.Empty;
			DeviceKey = string.Empty;
			DebugFixDate = string.Empty;
			StoreDomain = string.Empty;
			VersionName = string.Empty;
			Events = new Events(null, null);
		}

		/// <summary>
		/// リクエストに載せる前に、サーバーから届くだけの表示用の情報 (助っ人、期間限定の商品) を外す.
		/// どちらも参照側でnullを確かめている
		/// </summary>
		public void CleanUp()
		{
			FriendData = null;
			Products = null;
		}

		/// <summary>
		/// 助っ人を呼んでいるか
		/// </summary>
		public bool HasFriend()
		{
			return FriendID != 0 && FriendData != null;
		}
	}

	/// <summary>
	/// 新規ユーザー作成の確認 (旧ログイン)
	/// </summary>
	public class UserTaskData
	{
		public int UserID;
		public string TaskID;
	}
}
