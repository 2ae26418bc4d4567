/*
 * Posts a JSON body holding only the user's ID to the receive-all-messages endpoint; the static
 * Request passes RequestM just the ID from the UserData.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class MessageReceiveAllRequest
	{
		public int UserID;
	}


	public class MessageReceiveAll : NetworkController<MessageReceiveAll>
	{
		static public void Request(UserData user)
		{
			Instance.RequestM(user.UserID);
		}
		protected void RequestM(int userId)
		{
			MessageReceiveAllRequest req = new MessageReceiveAllRequest();
			req.UserID = userId;
			var json = JsonMapper.ToJson(req);

			BeginRequest(userId, Common.Define.MessageReceiveAllURL, json);
		}
	}
}
