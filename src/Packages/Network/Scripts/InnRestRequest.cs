/*
 * Posts the user's ID and a heal amount as JSON to the inn-rest endpoint; the amount is passed on
 * exactly as the caller gives it.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class InnRestRequest
	{
		public int UserID;
		public int HealAmount;
	}


	public class InnRest : NetworkController<InnRest>
	{
		static public void Request(UserData user, int healAmount)
		{
			Instance.RequestM(user, healAmount);
		}
		protected void RequestM(UserData user, int healAmount)
		{
			InnRestRequest req = new InnRestRequest();
			req.UserID = user.UserID;
			req.HealAmount = healAmount;
			var json = JsonMapper.ToJson(req);

			BeginRequest(user.UserID, Common.Define.InnRestURL, json);
		}
	}
}
