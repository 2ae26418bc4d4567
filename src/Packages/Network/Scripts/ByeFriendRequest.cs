/*
 * Posts a JSON body holding only the user's ID to the bye-friend endpoint through the shared
 * singleton's request pipeline.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class ByeFriendRequest
	{
		public int UserID;
	}


	public class ByeFriend : NetworkController<ByeFriend>
	{
		static public void Request(UserData user)
		{
			Instance.RequestM(user);
		}
		protected void RequestM(UserData user)
		{
			ByeFriendRequest req = new ByeFriendRequest();
			req.UserID = user.UserID;
			var json = JsonMapper.ToJson(req);

			BeginRequest(user.UserID, Common.Define.ByeFriendURL, json);
		}
	}
}
