using System.Reflection;

namespace Data
{
	/// <summary>
	/// プレゼントボックスのメッセージ
	/// </summary>
	public class UserMessage : AwsArray<UserMessage, UserMessageData>
	{
		public UserMessage() : base(null, null)
		{
		}

		public UserMessage(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	public class UserMessageData : AwsObject<UserMessageData>
	{
		public UserMessageData() : base(null, null)
		{
		}

		public UserMessageData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public long MessageID { get; private set; }
		public string Title { get; private set; }
		public string Content { get; private set; }
		/// <summary>
		/// 添付のプレゼント "(Type:Value),(Type:Value)"
		/// </summary>
		public string Attachment { get; private set; }
		/// <summary>
		/// 送信時刻 (UnixTime ミリ秒)
		/// </summary>
		public long SendDate { get; private set; }
		public int Read { get; private set; }
		public int Received { get; private set; }
	}

	/// <summary>
	/// 今回のログインで受け取るログインボーナス
	/// </summary>
	public class LoginBonus : AwsArray<LoginBonus, LoginBonusData>
	{
		public LoginBonus(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	public class LoginBonusData : AwsObject<LoginBonusData>
	{
		public LoginBonusData() : base(null, null)
		{
		}

		public LoginBonusData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public string Name { get; private set; }
		/// <summary>
		/// 通算ログイン日数
		/// </summary>
		public int LoginCount { get; private set; }
	}

	/// <summary>
	/// お知らせ一覧
	/// </summary>
	public class News : AwsArray<News, NewsData>
	{
		public News(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	public class NewsData : AwsObject<NewsData>
	{
		public NewsData() : base(null, null)
		{
		}

		public NewsData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		/// <summary>
		/// 配信ID (新しいものほど大きい)
		/// </summary>
		public long DistributeID { get; private set; }
		public string Title { get; private set; }
		public string Content { get; private set; }
		/// <summary>
		/// 画像のURL
		/// </summary>
		public string Image { get; private set; }
		/// <summary>
		/// 配信日時 (UnixTime ミリ秒)
		/// </summary>
		public long PublishDate { get; private set; }

		public string GetPublishDate()
		{
			return Util.Time.GetDateFromUnixTime(PublishDate).ToString("yyyy/MM/dd");
		}
	}
}
