/*
 * Posts the user's id and the friend's id, for example {"UserID":42,"FriendID":7}, to UnfollowURL
 * through the base request flow and its error dialogs.
 */
using UnityEngine;

namespace Network
{
    public class UnfollowRequest
    {
        public int UserID;
        public int FriendID;
    }

	public class Unfollow : NetworkController<Unfollow>
	{
		public static void Request(Data.UserData user,int friendID){
			AutoloadSingleton<Unfollow>.Instance.RequestM(user,friendID);
		}
        protected void RequestM(Data.UserData user, int friendID)
        {
            UnfollowRequest req = new UnfollowRequest();
            req.UserID = user.UserID;
            req.FriendID = friendID;

            string json = LitJson.JsonMapper.ToJson(req);

            BeginRequest(user.UserID, Common.Define.UnfollowURL, json, 0f);
        }
	}
}
