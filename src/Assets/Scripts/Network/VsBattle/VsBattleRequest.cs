/*
 * Starts a versus battle on the server. The older Request overload takes only an enemy ID and
 * sends empty reference and event keys. The newer one takes an Opponent, an event key and a
 * stamina flag. Both reach RequestM, which builds VsBattleRequestData, raises isRunning and posts
 * the body. OnResult clears isRunning and then lets LoadingController switch levels, so IsRunning
 * reads true from send until a result arrives.
 */
using UnityEngine;
using Network;
using Data;

namespace Network
{
	public class VsBattleRequest : NetworkController<VsBattleRequest>
	{
        public class VsBattleRequestData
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
            /// ReferenceID（URLのパス）
            /// </summary>
            public string ReferenceID;

            /// <summary>
            /// イベントスケジュールキー（正直見なくなるはず…
            /// </summary>
            public string EventScheduleID;

            /// <summary>
            /// イベント専用スタミナで戦闘するかフラグ
            /// </summary>
            public int EventAllStaminaFlag;
        }

        /// <summary>
        /// Read through the static IsRunning, which goes via Instance and so always refers to the
        /// one shared controller.
        /// </summary>
        protected bool isRunning = false;
        public static bool IsRunning{
            get { return Instance.isRunning; }
        }

		public VsBattleRequest ()
		{}
		
		// 旧バトル対戦
		public static void Request(UserData data, int enemyId)
		{
			VsBattleRequest instance = VsBattleRequest.Instance;

            // Empty reference and event keys plus a false stamina flag mark the older call.
            instance.RequestM(data, enemyId, string.Empty, string.Empty, string.Empty, false);
		}
		
		// 新バトル対戦
		public static void Request(UserData data, Opponent od, string eventSchKey, string debugFixDate = "", bool staminaFlag = false)
		{
			VsBattleRequest instance = VsBattleRequest.Instance;

            // The opponent supplies both the enemy ID and its reference ID.
            instance.RequestM(data, od.UserID, od.ReferenceID, eventSchKey, debugFixDate, staminaFlag);
		}
		
        protected void RequestM(UserData data, int enemyId, string refId, string eveSchKey, string debugFixDate, bool staminaFlag)
        {
            // The bool becomes an int for the body, 1 for true and 0 for false.
            int effStaminaFlag = 0;
            if(staminaFlag == true) effStaminaFlag = 1;
            
            VsBattleRequestData vsBttleRequestData = new VsBattleRequestData();
            vsBttleRequestData.UserID = data.UserID;
            vsBttleRequestData.EnemyID = enemyId;
            vsBttleRequestData.ReferenceID = refId;
            vsBttleRequestData.EventScheduleID = eveSchKey;
            vsBttleRequestData.EventAllStaminaFlag = effStaminaFlag;
			
            string json = LitJson.JsonMapper.ToJson(vsBttleRequestData);
            // Raised before BeginRequest so IsRunning is already true while the request is in
            // flight.
            this.isRunning = true;
            BeginRequest(data.UserID, Common.Define.VsBattleRequestURL, json, 0.0f);
        }
		
		protected override void OnResult(string result)
		{
			base.OnResult (result);

            this.isRunning = false;

			// The level switch is allowed only after the result is handled and the flag is
			// cleared.
			LoadingController.AllowSwitchLevel();
		}
	}
}
