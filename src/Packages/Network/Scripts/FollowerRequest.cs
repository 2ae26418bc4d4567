/*
 * Posts a JSON body holding only the user's ID to the follower endpoint through the singleton's
 * BeginRequest.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class FollowerRequest
	{
		public int UserID;
	}


	public class Follower : NetworkController<Follower>
	{
		static public void Request(UserData user)
		{
			Instance.RequestM(user);
		}
		protected void RequestM(UserData user)
		{
			FollowerRequest req = new FollowerRequest();
			req.UserID = user.UserID;
			var json = JsonMapper.ToJson(req);

			BeginRequest(user.UserID, Common.Define.FollowerURL, json);
		}
	}
}
