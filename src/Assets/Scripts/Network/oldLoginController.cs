/*
 * Runs the older login-style calls on top of oldNetworkController. Login, MoveArea, SetUserLevel
 * and SetAreaBossExp each clean up the UserData, post the whole object as JSON in a "UserData"
 * form field and raise isRunning. OnResult then reads the reply's prefix. A new-user reply starts
 * polling the creation check with the user and task IDs, an "S00:" reply stores the payload and
 * ends the run, and anything else is queued for the error dialog.
 */
using System;
using UnityEngine;
using Data;
using LitJson;
using Common;

namespace Network
{
	public class oldLoginController : oldNetworkController<oldLoginController>
	{
		/// <summary>
		/// Parsed from the first new-user reply and reused for every later check, so repeated
		/// replies resend the same IDs.
		/// </summary>
		private UserTaskData userTaskData;
		
		protected bool isRunning = false;
		public static bool IsRunning{
			get{ return oldLoginController.Instance.isRunning; }
		}
		
		public static void Login (UserData data)
		{
			oldLoginController instance = oldLoginController.Instance;
			
			instance.LoginM(data);
		}
		
		protected void LoginM(UserData data)
		{
			// CleanUp runs before serialization so the JSON reflects the cleaned object.
			data.CleanUp();
			string json = LitJson.JsonMapper.ToJson(data);
			isRunning = true;
			BeginRequest(Common.Define.oldLoginURL, "UserData", json, 0);
		}
		
		public static void MoveArea(UserData data)
		{
			oldLoginController instance = oldLoginController.Instance;
			
			instance.MoveAreaM(data);
		}
		
		protected void MoveAreaM(UserData data)
		{
			data.CleanUp();
			string json = LitJson.JsonMapper.ToJson(data);
			isRunning = true;
			BeginRequest(Common.Define.MoveAreaURL, "UserData", json, 0);
		}

		public static void SetUserLevel(UserData data) {
			oldLoginController instance = oldLoginController.Instance;

			instance.SetUserLevelM(data);
		}

		protected void SetUserLevelM(UserData data) {
			data.CleanUp();
			string json = LitJson.JsonMapper.ToJson(data);
			isRunning = true;
			BeginRequest(Common.Define.SetUserLevelURL, "UserData", json, 0);
		}

		public static void SetAreaBossExp(UserData data) {
			oldLoginController instance = oldLoginController.Instance;

			instance.SetAreaBossExpM(data);
		}

		protected void SetAreaBossExpM(UserData data) {
			data.CleanUp();
			string json = LitJson.JsonMapper.ToJson(data);
			isRunning = true;
			BeginRequest(Common.Define.SetAreaBossExpURL, "UserData", json, 0);
		}

		protected override void OnResult (string result)
		{
			Common.Debug.Log(result);
			
			// 新規ユーザーだった
			if(result.StartsWith("P2001")) {
				if(userTaskData == null) {
					// UserID,TaskIDの文字列を生成
					// P2001:UserID,TaskID
					string[] strings = result.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					string[] id_string = strings[1].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					userTaskData = new UserTaskData();
					userTaskData.UserID = int.Parse(id_string[0]);
					userTaskData.TaskID = id_string[1];
				}
				
				string json = LitJson.JsonMapper.ToJson(userTaskData);
				
				WWWForm form = new WWWForm();
				form.AddField(typeof(UserTaskData).ToString(), json);
				// The one-second delay spaces out the repeated creation checks.
				BeginRequest(Common.Define.CheckNewUserCreatedURL, "UserTaskData", json, 1);
			}
			else if(result.StartsWith("S00:")) {

				EndRequestCoroutine();

                oldLoadingController.AllowSwitchLevel();

                // Cutting the four-character "S00:" prefix leaves only the payload in Result.
                SetResult(result.Substring(4));
				
				isRunning = false;
			}
			// エラーがあったので、とりあえず終了
			else {
				// isRunning is cleared only on the success branch, so it stays true on this path.
				this.openErrorDialog = true;
				this.errorMessage = result;
			}
		}
	}
}
