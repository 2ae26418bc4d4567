using System.Reflection;

namespace Data
{
	/// <summary>
	/// 冒険者 (フォロー/フォロワー/助っ人の相手)
	/// </summary>
	public class Friend : AwsObject<Friend>
	{
		public Friend() : base(null, null)
		{
		}

		public Friend(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public int UserID { get; private set; }
		public int FriendID { get; private set; }
		public string UserName { get; private set; }
		public int UserLevel { get; private set; }
		/// <summary>
		/// 自分がフォローしている (1)
		/// </summary>
		public int IsFollowing { get; private set; }
		/// <summary>
		/// 相互フォロー (1)
		/// </summary>
		public int IsMutual { get; private set; }
		/// <summary>
		/// 最終ログイン時刻 (UnixTime ミリ秒)
		/// </summary>
		public long LastLoginAt { get; private set; }
		public UnitData LeaderUnit { get; private set; }

		public string GetLastLoginAsString()
		{
			return new Util.JSTimeSpan(LastLoginAt).GetSuiteStirng();
		}

		/// <summary>
		/// フォロワー一覧の相手として扱う: 相手は自分をフォローしているので、自分もフォローしていれば相互
		/// </summary>
		public void AsFollower()
		{
			IsMutual = IsFollowing;
		}
	}

	public class FriendData : AwsArray<FriendData, Friend>
	{
		public FriendData() : base(null, null)
		{
		}

		public FriendData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	/// <summary>
	/// ID検索の結果
	/// </summary>
	public class UserFindData : AwsObject<UserFindData>
	{
		public UserFindData() : base(null, null)
		{
		}

		public UserFindData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public UserData FriendUserData { get; private set; }
		public Friend FriendData { get; private set; }
	}
}
