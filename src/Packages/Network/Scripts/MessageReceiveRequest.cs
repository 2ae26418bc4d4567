/*
 * Posts the user's ID and a single message ID, a long, as JSON to the message-receive endpoint
 * through the singleton controller's BeginRequest.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class MessageReceiveRequest
	{
		public int UserID;
		public long MessageID;
	}


	public class MessageReceive : NetworkController<MessageReceive>
	{
		static public void Request(UserData user, long messageId)
		{
			Instance.RequestM(user.UserID, messageId);
		}
		protected void RequestM(int userId, long messageId)
		{
			MessageReceiveRequest req = new MessageReceiveRequest();
			req.UserID = userId;
			req.MessageID = messageId;
			var json = JsonMapper.ToJson(req);

			BeginRequest(userId, Common.Define.MessageReceiveURL, json);
		}
	}
}
