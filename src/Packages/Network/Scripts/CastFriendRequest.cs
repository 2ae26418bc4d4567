/*
 * Posts the user's ID and a friend ID as JSON to the cast-friend endpoint; the static Request
 * forwards to the singleton instance, which builds and sends the body.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class CastFriendRequest
	{
		public int UserID;
		public int FriendID;
	}


	public class CastFriend : NetworkController<CastFriend>
	{
		static public void Request(UserData user, int friendId)
		{
			Instance.RequestM(user, friendId);
		}
		protected void RequestM(UserData user, int friendId)
		{
			CastFriendRequest req = new CastFriendRequest();
			req.UserID = user.UserID;
			req.FriendID = friendId;
			var json = JsonMapper.ToJson(req);

			BeginRequest(user.UserID, Common.Define.CastFriendURL, json);
		}
	}
}
