/*
 * Sends a unit power-up request. The static Request gets the shared UnitPowerUp instance and
 * passes the user, target unit ID and material IDs to RequestM. RequestM packs them into a
 * UnitPowerUpRequest, serializes it with LitJson and posts it through the inherited BeginRequest.
 */
using UnityEngine;
using Data;

namespace Network
{
    public class UnitPowerUpRequest
    {
        /// <summary>
        /// UserID（URLのパス）
        /// </summary>
        public int UserID;

        /// <summary>
        /// ターゲットユニットID
        /// </summary>
        public string TargetID;

        /// <summary>
        /// 素材となるID
        /// </summary>
        public string[] SacrificeID;
    }

	/// <summary>
	/// ユニット強化
	/// </summary>
	public class UnitPowerUp : NetworkController<UnitPowerUp>
	{
		public static void Request(UserData user, string target, string[] materials)
		{
			UnitPowerUp instance = UnitPowerUp.Instance;
			
			instance.RequestM(user, target, materials);
		}
		
		protected void RequestM(UserData user, string target, string[] materials)
		{
            UnitPowerUpRequest unit = new UnitPowerUpRequest();
            unit.UserID = user.UserID;
		    unit.TargetID = target;
		    unit.SacrificeID = materials;
            string json = LitJson.JsonMapper.ToJson(unit);
		    // The request goes out with zero delay, and the user ID travels both inside the JSON
		    // body and as BeginRequest's first argument.
		    BeginRequest(user.UserID, Common.Define.UnitPowerUpURL, json, 0.0f);
		}
	}
}
