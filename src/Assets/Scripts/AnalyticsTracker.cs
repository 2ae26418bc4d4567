using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アクセス解析 (Google Analytics) の窓口。解析サービスはこのビルドにないので、
/// 送るはずの画面・イベント・計測時間・購入を Common.Debug.Log に出す。計測 (PerfCounter) は実時間で行う
/// </summary>
public class AnalyticsTracker : AutoloadSingleton<AnalyticsTracker>
{
	protected const string PushIDKey = "AnalyticsPushID";

	protected int userID;
	protected Dictionary<string, float> perfCounters = new Dictionary<string, float>();

	protected void Send(string hit)
	{
		Common.Debug.Log(string.Format("[Analytics] uid:{0} {1}", userID, hit));
	}

	public static void SetUserID(int userId)
	{
		AutoloadSingleton<AnalyticsTracker>.Instance.userID = userId;
	}

	public static void TrackAppview(string screen)
	{
		AutoloadSingleton<AnalyticsTracker>.Instance.Send(string.Format("appview {0}", screen));
	}

	public static void TrackEvent(string category, string action, string label, int value)
	{
		AutoloadSingleton<AnalyticsTracker>.Instance.Send(string.Format("event {0}/{1}/{2} {3}", category, action, label, value));
	}

	// 計測開始 (同じ名前なら最初から測り直す)
	public static void StartPerfCounter(string name)
	{
		AutoloadSingleton<AnalyticsTracker>.Instance.perfCounters[name] = Time.realtimeSinceStartup;
	}

	// 計測終了: 開始からのミリ秒。開始していなければ 0
	public static long EndPerfCounter(string name)
	{
		Dictionary<string, float> counters = AutoloadSingleton<AnalyticsTracker>.Instance.perfCounters;
		float start;
		if (!counters.TryGetValue(name, out start))
		{
			return 0L;
		}
		counters.Remove(name);
		return (long)((Time.realtimeSinceStartup - start) * 1000f);
	}

	public static void Timing(string category, long ms, string name, string label = "")
	{
		AutoloadSingleton<AnalyticsTracker>.Instance.Send(string.Format("timing {0}/{1}/{2} {3}ms", category, name, label, ms));
	}

	public static void Transaction(string id, string name, decimal price, string currency)
	{
		AutoloadSingleton<AnalyticsTracker>.Instance.Send(string.Format("transaction {0} {1} {2} {3}", id, name, price, currency));
	}

	// ゲーム固有のイベント
	public static void Area2Clear()
	{
		TrackEvent("Progress", "Area2Clear", string.Empty, 1);
	}

	public static void TutorialComplete()
	{
		TrackEvent("Progress", "TutorialComplete", string.Empty, 1);
	}

	public static void UserRank(int rank)
	{
		TrackEvent("UserRank", rank.ToString(), string.Empty, rank);
	}

	public static void VSRank(string rankName)
	{
		TrackEvent("VSRank", rankName, string.Empty, 1);
	}

	// プッシュ通知の登録 (一度だけ)
	public static bool HasPushID()
	{
		return PlayerPrefs.HasKey(PushIDKey);
	}

	public static void SetPushID(int id)
	{
		PlayerPrefs.SetInt(PushIDKey, id);
		PlayerPrefs.Save();
		AutoloadSingleton<AnalyticsTracker>.Instance.Send(string.Format("pushid {0}", id));
	}
}
