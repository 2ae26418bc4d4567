using System.Collections.Generic;
using System.Reflection;

namespace Data
{
	/// <summary>
	/// ユーザーフラグ (デモ既読、達成状況、エリア出現条件など)
	/// </summary>
	public class UserFlag : AwsArray<UserFlag, UserFlagData>
	{
		/// <summary>
		/// フラグの立て方
		/// </summary>
		public enum FlagType
		{
			/// <summary>サーバーに送り、サーバーの値に入るまでは端末で立てた値を Restore で戻す</summary>
			Strict,
			/// <summary>サーバーに送るだけ (次のログインからはサーバーの値)</summary>
			Server,
		}

		/// <summary>
		/// Strict で立てたフラグ. ログインのたびにサーバーのデータで置き換わるので覚えておく
		/// </summary>
		protected static Dictionary<string, int> strictFlags = new Dictionary<string, int>();

		public UserFlag(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		/// <summary>
		/// フラグを取得する. 無ければnull
		/// </summary>
		public UserFlagData GetFlag(string flagId)
		{
			foreach (UserFlagData flag in items)
			{
				if (flag.FlagID == flagId)
				{
					return flag;
				}
			}
			return null;
		}

		/// <summary>
		/// フラグを取得する. 無ければ defaultValue のフラグ
		/// </summary>
		public UserFlagData GetFlag(string flagId, int defaultValue)
		{
			UserFlagData flag = GetFlag(flagId);
			if (flag == null)
			{
				flag = new UserFlagData(GetUserID(), flagId, defaultValue);
			}
			return flag;
		}

		/// <summary>
		/// フラグの値. 無ければ0
		/// </summary>
		public int GetFlagValue(string flagId)
		{
			return GetFlag(flagId, 0).GetValue();
		}

		/// <summary>
		/// フラグを立ててサーバーに送る
		/// </summary>
		public void SetFlag(string flagId, int value, FlagType type)
		{
			UserFlagData flag = Put(flagId, value);

			if (type == FlagType.Strict)
			{
				strictFlags[flagId] = value;
			}

			Network.UserFlagSet.Request(flag);
		}

		/// <summary>
		/// Strict で立てたフラグのうち、サーバーから届いたデータにまだ無いものを立て直す
		/// </summary>
		public void Restore()
		{
			List<string> confirmed = new List<string>();
			foreach (KeyValuePair<string, int> pair in strictFlags)
			{
				UserFlagData flag = GetFlag(pair.Key);
				if (flag != null && flag.Value == pair.Value)
				{
					confirmed.Add(pair.Key);
				}
				else
				{
					Put(pair.Key, pair.Value);
				}
			}

			foreach (string flagId in confirmed)
			{
				strictFlags.Remove(flagId);
			}
		}

		protected UserFlagData Put(string flagId, int value)
		{
			UserFlagData flag = GetFlag(flagId);
			if (flag == null)
			{
				flag = new UserFlagData(GetUserID(), flagId, value);
				items.Add(flag);
			}
			flag.Value = value;
			return flag;
		}

		protected int GetUserID()
		{
			UserLoginData loginData = parent as UserLoginData;
			if (loginData != null && loginData.UserData != null)
			{
				return loginData.UserData.UserID;
			}
			return items.Count > 0 ? items[0].UserID : 0;
		}
	}

	public class UserFlagData : AwsObject<UserFlagData>
	{
		public UserFlagData() : base(null, null)
		{
			FlagID = string.Empty;
		}

		public UserFlagData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			FlagID = string.Empty;
		}

		public UserFlagData(int userId, string flagId, int value) : base(null, null)
		{
			UserID = userId;
			FlagID = flagId;
			Value = value;
		}

		public string FlagID { get; private set; }
		public int UserID { get; private set; }
		public int Value { get; set; }

		public int GetValue()
		{
			return Value;
		}

		/// <summary>
		/// フラグが value に達しているか
		/// </summary>
		public bool Check(int value)
		{
			return Value >= value;
		}
	}
}
