/*
 * Reports a finished versus battle to the server. Request stores the caller's UserLoginData in
 * OldLoginData before sending. RequestM then posts the user ID, the enemy ID, the win flag as 1 or
 * 0 and the event key, with isRunning raised. When the result arrives, OnResult clears isRunning,
 * deletes the local battle data file and allows the level switch.
 */
using UnityEngine;
using System.IO;
using LitJson;
using Network;
using Data;

namespace Network
{
	public class VsBattleResult : NetworkController<VsBattleResult>
	{
        public static UserLoginData OldLoginData{get; private set;}
        public static UserLoginData NewLoginData{get; private set;}

        public class VsBattleResultData
        {
            /// <summary>
            /// UserID（URLのパス）
            /// </summary>
            public int UserID;

            /// <summary>
            /// EnemyID（URLのパス）
            /// </summary>
            public int EnemyID;

            /// <summary>
            /// 勝敗（0＝敗、1＝勝）
            /// </summary>
            public int Win;

            /// <summary>
            /// イベントスケジュールキー（正直見なくなるはず…
            /// </summary>
            public string EventScheduleID;
        }
        protected bool isRunning = false;
        public static bool IsRunning{
            get { return Instance.isRunning; }
        }

		public VsBattleResult ()
		{}

		public static void Request(UserLoginData data, int enemyId, bool win, string eventSchKey, string debugFixDate = "")
		{
            // Holds the login data as it stood when the result was sent. The reference itself is
            // stored, not a copy.
            OldLoginData = data;

            VsBattleResult instance = VsBattleResult.Instance;
            instance.RequestM(data.UserData, enemyId, win, eventSchKey, debugFixDate);
		}

        protected void RequestM(UserData data, int enemyId, bool win, string eventSchKey, string fixDate)
        {
            VsBattleResultData vsBttleReslut = new VsBattleResultData();
            vsBttleReslut.UserID = data.UserID;
            vsBttleReslut.EnemyID = enemyId;
            // true is sent as 1 and false as 0.
            vsBttleReslut.Win = win ? 1 : 0;
            vsBttleReslut.EventScheduleID = eventSchKey;

            string json = LitJson.JsonMapper.ToJson(vsBttleReslut);
            this.isRunning = true;
            BeginRequest(data.UserID, Common.Define.VsResultRequestURL, json, 0.0f);
        }

        protected override void OnResult(string result)
        {
            base.OnResult(result);

            this.isRunning = false;

            // File.Delete raises no error when the file does not exist, so a missing battle data
            // file is not a failure here.
            System.IO.File.Delete(Common.Define.BattleDataPathCrypto);

            LoadingController.AllowSwitchLevel();
        }
    }
}
