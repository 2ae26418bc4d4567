/*
 * Sends an achievement-receive request: the user's ID and the achievement table entry's type and
 * value go into one JSON body, posted through the shared NetworkController request path.
 */
using UnityEngine;
using LitJson;
using Data;
using Table;


namespace Network
{
	/// <summary>
	/// LitJson writes these public field names as the JSON keys, so renaming a field changes the
	/// request body.
	/// </summary>
	public class AchieveReceiveRequest
	{
		public int UserID;
		public string Type;
		public int Value;
	}


	public class Achieve : NetworkController<Achieve>
	{
		static public void ReceiveRequest(UserData user, AchieveTable achieveInfo)
		{
			Instance.ReceiveRequestM(user,  achieveInfo);
		}
		protected void ReceiveRequestM(UserData user, AchieveTable achieveInfo)
		{
			var data = new AchieveReceiveRequest();
			data.UserID = user.UserID;
			data.Type = achieveInfo.Type;
			data.Value = achieveInfo.Value;

			var req = JsonMapper.ToJson(data);
			BeginRequest(user.UserID, Common.Define.AchiveReceiveURL, req);
		}
	}
}
