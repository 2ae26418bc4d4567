/*
 * Posts the user's ID and the ID of the friend to follow as JSON to the follow endpoint, through
 * the singleton's shared BeginRequest.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class FollowRequest
	{
		public int UserID;
		public int FriendID;
	}


	public class Follow : NetworkController<Follow>
	{
		static public void Request(UserData user, int friendId)
		{
			Instance.RequestM(user, friendId);
		}
		protected void RequestM(UserData user, int friendId)
		{
			FollowRequest req = new FollowRequest();
			req.UserID = user.UserID;
			req.FriendID = friendId;
			var json = JsonMapper.ToJson(req);

			BeginRequest(user.UserID, Common.Define.FollowURL, json);
		}
	}
}
