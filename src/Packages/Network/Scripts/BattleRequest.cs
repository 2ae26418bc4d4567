/*
 * Starts a battle, or a battle demo, on the server and lets the level switch only after two
 * events: the server reply (OnResult) and the save step, which calls OnCompleteSave. Each of the
 * two sets its own flag and checks the other, so whichever arrives second calls
 * LoadingController.AllowSwitchLevel, in either order. The demo path marks the save as already
 * done, so its reply alone allows the switch.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class BattleRequest : NetworkController<BattleRequest>
	{
		static public void Request(UserData data, string enemyPartyInsID, string demoName = "")
		{
			Instance.RequestM(data, enemyPartyInsID, demoName);
		}

		static public void RequestDemo(UserData data, string demoName)
		{
			Instance.RequestDemoM(data, demoName);
		}

		protected bool completeRequest = false;
		protected bool completeSave = false;

		protected void RequestM(UserData data, string enemyPartyInsID, string demoName)
		{
			var req = new BattleRequestData();
			req.UserID					= data.UserID;
			req.UserPos					= data.FieldPos;
			req.UserStamina				= data.Stamina;
			req.StaminaUpdateTime		= data.StaminaUpdateTime;
			req.FormationPageID			= data.CurrentFormation;
			req.MapAreaID				= data.MapAreaID;
			req.EnemyPartyInsID			= enemyPartyInsID;
			req.DemoScriptName			= demoName;
			req.DeviceKey				= data.DeviceKey;

			var json = JsonMapper.ToJson(req);
			BeginRequest(data.UserID, Common.Define.BattleRequestURL, json);

			// Both flags start false, so a normal battle waits for both the reply and
			// OnCompleteSave.
			completeRequest = false;
			completeSave = false;
		}

		protected void RequestDemoM(UserData data, string demoName)
		{
			var req = new BattleRequestData();
			req.UserID = data.UserID;
			req.DemoScriptName = demoName;

			var json = JsonMapper.ToJson(req);
			BeginRequest(data.UserID, Common.Define.BattleDemoRequestURL, json);

			completeRequest = false;
			// A demo has no save step, so the reply alone decides.
			completeSave = true;
		}

		protected override void OnResult(string result)
		{
			base.OnResult(result);

			if (completeSave)
			{
				LoadingController.AllowSwitchLevel();
			}

			completeRequest = true;
		}
		public void OnCompleteSave()
		{
			if (completeRequest)
			{
				LoadingController.AllowSwitchLevel();
			}

			completeSave = true;
		}
	}
}
