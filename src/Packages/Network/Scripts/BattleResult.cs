/*
 * Posts a finished battle's result as JSON, and IsRunning is true while that request is
 * outstanding. On the reply it clears the flag, deletes the encrypted local battle data file and
 * lets the loading screen switch levels.
 */
using UnityEngine;
using LitJson;
using Data;
using System.IO;

namespace Network
{
	public class BattleResult : NetworkController<BattleResult>
	{
		protected bool	isRunning = false;
		static public bool IsRunning
		{
			get { return	Instance.isRunning; }
		}

		static public void Request(BattleResultRequest data)
		{
			Instance.RequestM(data);
		}
		protected void RequestM(BattleResultRequest data)
		{
			var json = JsonMapper.ToJson(data);

			isRunning = true;
			BeginRequest(data.UserID, Common.Define.BattleResultURL, json);
		}

		protected override void OnResult(string result)
		{
			base.OnResult(result);
			isRunning = false;
			File.Delete(Common.Define.BattleDataPathCrypto);
			LoadingController.AllowSwitchLevel();
		}
	}
}
