/*
 * Asks the server for versus data for one user, sending only the user ID. isRunning is raised just
 * before BeginRequest and cleared in OnResult after the base handling, so the static IsRunning
 * shows whether a request is still waiting for its result.
 */
using UnityEngine;
using LitJson;
using Network;
using Data;

namespace Network
{
	public class VsDataRequest : NetworkController<VsDataRequest>
	{
        public class VsDataRequestData
        {
            /// <summary>
            /// UserID（URLのパス）
            /// </summary>
            public int UserID;
        }
        protected bool isRunning = false;
        public static bool IsRunning{
            get { return Instance.isRunning; }
        }

		public VsDataRequest ()
		{}
		
		public static void Request(UserData data, string inDate = "")
		{
            VsDataRequest instance = VsDataRequest.Instance;
            instance.RequestM(data, inDate);
		}

        protected void RequestM(UserData data, string inDate = "")
        {
            VsDataRequestData vsBttleReslut = new VsDataRequestData();
            vsBttleReslut.UserID = data.UserID;

            string json = LitJson.JsonMapper.ToJson(vsBttleReslut);
            this.isRunning = true;
            BeginRequest(data.UserID, Common.Define.VsDataRequestURL, json, 0.0f);
        }

        protected override void OnResult(string result)
        {
            base.OnResult(result);

            // Only the flag is cleared. No level switch is allowed here, unlike the battle request
            // and result controllers.
            this.isRunning = false;
        }
    }
}
