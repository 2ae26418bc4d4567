/*
 * Posts a JSON body holding only the user's ID to the book endpoint; both public overloads end up
 * in RequestM with an integer ID.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class BookRequest
	{
		public int UserID;
	}


	public class Book : NetworkController<Book>
	{
		static public void Request(UserData user)
		{
			Instance.RequestM(user.UserID);
		}
		static public void Request(int userId)
		{
			Instance.RequestM(userId);
		}
		protected void RequestM(int userId)
		{
			BookRequest req = new BookRequest();
			req.UserID = userId;
			var json = JsonMapper.ToJson(req);

			BeginRequest(userId, Common.Define.BookURL, json);
		}
	}
}
