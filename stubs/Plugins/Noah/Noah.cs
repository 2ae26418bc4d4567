// Stand-in for the Noah ad SDK (NoahUnity.Noah, NoahHandler): calls are accepted, nothing is shown, answers come on a later frame as from a reachable ad service with no offers or rewards.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NoahUnity
{
	public class Noah
	{
		public enum ResultState { UNCONNECT, FAILURE, SUCCESS, COMMITOVER, OK, CLOSE, CHANGE }
		public enum BannerSize { SC_320_50, SC_600_100 }
		public enum Orientation { PORTRAIT }

		static Noah instance;
		public static Noah Instance { get { return instance ?? (instance = new Noah()); } }

		public Action<Hashtable> connectCallback;

		bool connected;
		readonly HashSet<string> committed = new HashSet<string>();

		public static ResultState ConvertResultState(int result)
		{
			return Enum.IsDefined(typeof(ResultState), result) ? (ResultState)result : ResultState.FAILURE;
		}

		// 結果は次のフレームで { "result": コード [, "action_id"] } として返す.
		void Answer(Action<Hashtable> callback, ResultState result, string actionId = null)
		{
			NoahHandler.Runner.StartCoroutine(Run(callback, result, actionId));
		}

		static IEnumerator Run(Action<Hashtable> callback, ResultState result, string actionId)
		{
			yield return null;
			Hashtable hash = new Hashtable();
			hash["result"] = (int)result;
			if (actionId != null)
			{
				hash["action_id"] = actionId;
			}
			if (callback != null)
			{
				callback(hash);
			}
		}

		ResultState Connected(ResultState result)
		{
			return connected ? result : ResultState.UNCONNECT;
		}

		public void Connect(string consumerKey, string secretKey, string actionId, Action<Hashtable> callback)
		{
			connected = true;
			Answer(callback ?? connectCallback, ResultState.SUCCESS);
		}

		// 同じアクションの成果は一度だけ送られる.
		public void Commit(string actionId, Action<Hashtable> callback)
		{
			Answer(callback, !connected ? ResultState.UNCONNECT : committed.Add(actionId) ? ResultState.SUCCESS : ResultState.COMMITOVER, actionId);
		}

		public void SetGUID(string guid, Action<Hashtable> callback)
		{
			Answer(callback, Connected(ResultState.SUCCESS));
		}

		public int GetRewardNum()
		{
			return 0;
		}

		public bool GetDebugMode()
		{
			return false;
		}

		public bool GetOfferFlag()
		{
			return false;
		}

		public void ShowBannerView(BannerSize size, int left, int top, Action<Hashtable> callback)
		{
			Answer(callback, Connected(ResultState.SUCCESS));
		}

		public void CloseBanner()
		{
		}

		public void SetOfferWebViewOrientation(Orientation orientation)
		{
		}

		public void OfferGlobalOrientation(string guid, Action<Hashtable> callback)
		{
			Answer(callback, Connected(ResultState.SUCCESS));
		}

		public void ShowRewardView(int left, int top, Action<Hashtable> callback)
		{
			Answer(callback, Connected(ResultState.SUCCESS));
		}

		public void Delete(Action<Hashtable> callback)
		{
			committed.Clear();
			Answer(callback, Connected(ResultState.SUCCESS));
		}
	}

	public class NoahHandler : MonoBehaviour
	{
		public static string consumer_key = string.Empty;
		public static string secret_key = string.Empty;
		public static string action_id = string.Empty;

		static NoahHandler runner;

		internal static NoahHandler Runner
		{
			get
			{
				if (runner == null)
				{
					runner = new GameObject("NoahHandler").AddComponent<NoahHandler>();
				}
				return runner;
			}
		}

		void Awake()
		{
			runner = this;
		}

		// 起動時に広告サービスへ接続する.
		void Start()
		{
			Noah.Instance.Connect(consumer_key, secret_key, action_id, null);
		}
	}
}
