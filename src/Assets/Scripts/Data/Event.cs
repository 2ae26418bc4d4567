using System.Reflection;

namespace Data
{
	/// <summary>
	/// 開催中のイベント
	/// </summary>
	public class Events : AwsArray<Events, EventData>
	{
		public Events(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		/// <summary>
		/// カテゴリ ("Dungeon", "VS") に通知を出すイベントがあるか
		/// </summary>
		public bool HasNotify(string category)
		{
			foreach (EventData data in items)
			{
				if (data.Category == category && data.Notification != 0)
				{
					return true;
				}
			}
			return false;
		}
	}

	public class EventData : AwsObject<EventData>
	{
		public EventData() : base(null, null)
		{
		}

		public EventData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public string Name { get; private set; }
		public string Category { get; private set; }
		public string EventDesc { get; private set; }
		public string MapAreaID { get; private set; }
		public int Notification { get; private set; }
	}
}
