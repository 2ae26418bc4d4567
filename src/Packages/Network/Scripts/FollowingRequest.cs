/*
 * Posts a JSON body holding only the user's ID to the following endpoint through the singleton
 * controller's BeginRequest.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class FollowingRequest
	{
		public int UserID;
	}


	public class Following : NetworkController<Following>
	{
		static public void Request(UserData user)
		{
			Instance.RequestM(user);
		}
		protected void RequestM(UserData user)
		{
			FollowingRequest req = new FollowingRequest();
			req.UserID = user.UserID;
			var json = JsonMapper.ToJson(req);

			BeginRequest(user.UserID, Common.Define.FollowingURL, json);
		}
	}
}
