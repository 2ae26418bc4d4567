/*
 * Sends a unit sale request. The static Request gets the shared UnitSell instance, and RequestM
 * packs the user ID and target IDs into JSON and posts it with no delay.
 */
using UnityEngine;
using Data;

namespace Network
{
    public class UnitSellRequest
    {
        /// <summary>
        /// UserID（URLのパス）
        /// </summary>
        public int UserID;

        /// <summary>
        /// ターゲットユニットID
        /// </summary>
        public string[] TargetID;
    }

	/// <summary>
	/// ユニット売却
	/// </summary>
	public class UnitSell : NetworkController<UnitSell>
	{
        public static void Request(UserData user, string[] target)
        {
            UnitSell instance = UnitSell.Instance;
			
            instance.RequestM(user, target);
        }
		
        protected void RequestM(UserData user, string[] target)
        {
            UnitSellRequest unit = new UnitSellRequest();
            unit.UserID = user.UserID;
		    // The whole array goes in one body, so several units can be sold in a single call.
		    unit.TargetID = target;
            string json = LitJson.JsonMapper.ToJson(unit);
		    BeginRequest(user.UserID, Common.Define.UnitSellURL, json, 0.0f);
		}
	}
}
