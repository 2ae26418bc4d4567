using System.Reflection;

namespace Data
{
	/// <summary>
	/// ログインやユーザー操作の結果としてサーバーから届くユーザーの全データ.
	/// 端末には暗号化して保存する.
	/// </summary>
	public class UserLoginData : AwsObject<UserLoginData>
	{
		public UserLoginData() : base(null, null)
		{
		}

		public UserLoginData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public UserData UserData { get; set; }
		public UserParty UserParty { get; private set; }
		/// <summary>
		/// ガチャで引いたユニット
		/// </summary>
		public UserParty CastUnitData { get; private set; }
		public UserFormation UserFormation { get; private set; }
		public UserField UserField { get; private set; }
		public UserMaterial UserMaterial { get; private set; }
		public UserItem UserItem { get; set; }
		public FieldEnemy FieldEnemy { get; private set; }
		public UserFlag UserFlag { get; private set; }
		public LoginBonus LoginBonus { get; private set; }
		public News News { get; private set; }
		public UserMessage UserMessage { get; set; }
		public PresentItem PresentItem { get; private set; }
		public TownStorage TownUnitStorage { get; set; }
		public UserUnitBook UserUnitBook { get; private set; }
		public VsData VsData { get; private set; }
		public EnvironmentData EnvironmentData { get; private set; }
		public TableVersion TableVersion { get; private set; }

		/// <summary>
		/// スタミナを買ったときの結果. Merge でサーバーのスタミナを取り込む
		/// </summary>
		public bool IsStaminaUpdate { get; set; }

		/// <summary>
		/// 保存時に型名のスコープ ("Data.UserLoginData": {...}) を付けない.
		/// 別のオブジェクトの中に書くときは false にすること
		/// </summary>
		public bool SkipBeginToken { get; set; }

		public override string GetBeginToken()
		{
			return SkipBeginToken ? string.Empty : base.GetBeginToken();
		}

		public override string GetEndToken()
		{
			return SkipBeginToken ? string.Empty : base.GetEndToken();
		}

		/// <summary>
		/// サーバーから届いた部分 (nullでないもの) を取り込む
		/// </summary>
		public void Merge(UserLoginData data)
		{
			if (data.UserData != null)
			{
				if (UserData != null)
				{
					// スタミナは端末で減らしているので、スタミナを買ったとき以外は端末の値を残す
					if (!data.IsStaminaUpdate)
					{
						data.UserData.Stamina = UserData.Stamina;
						data.UserData.StaminaUpdateTime = UserData.StaminaUpdateTime;
					}
					// デバッグ用の日付は端末にしかない
					data.UserData.DebugFixDate = UserData.DebugFixDate;
				}
				UserData = data.UserData;
			}
			if (data.UserParty != null) UserParty = data.UserParty;
			if (data.CastUnitData != null) CastUnitData = data.CastUnitData;
			if (data.UserFormation != null) UserFormation = data.UserFormation;
			if (data.UserField != null) UserField = data.UserField;
			if (data.UserMaterial != null) UserMaterial = data.UserMaterial;
			if (data.UserItem != null) UserItem = data.UserItem;
			if (data.FieldEnemy != null) FieldEnemy = data.FieldEnemy;
			if (data.UserFlag != null) UserFlag = data.UserFlag;
			if (data.LoginBonus != null) LoginBonus = data.LoginBonus;
			if (data.News != null) News = data.News;
			if (data.UserMessage != null) UserMessage = data.UserMessage;
			if (data.PresentItem != null) PresentItem = data.PresentItem;
			if (data.TownUnitStorage != null) TownUnitStorage = data.TownUnitStorage;
			if (data.UserUnitBook != null) UserUnitBook = data.UserUnitBook;
			if (data.VsData != null) VsData = data.VsData;
			if (data.EnvironmentData != null) EnvironmentData = data.EnvironmentData;
			if (data.TableVersion != null) TableVersion = data.TableVersion;
		}
	}

	public class EnvironmentData : AwsObject<EnvironmentData>
	{
		public EnvironmentData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			Asset = string.Empty;
		}

		/// <summary>
		/// アセットサーバーのパス
		/// </summary>
		public string Asset { get; private set; }
	}

	/// <summary>
	/// サーバーのマスターテーブルの更新時刻
	/// </summary>
	public class TableVersion : AwsArray<TableVersion, TableVersionData>
	{
		public TableVersion(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	public class TableVersionData : AwsObject<TableVersionData>
	{
		public TableVersionData() : base(null, null)
		{
		}

		public string TableID { get; private set; }
		public long Timestamp { get; private set; }
	}
}
