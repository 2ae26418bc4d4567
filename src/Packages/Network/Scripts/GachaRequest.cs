/*
 * Requests a gacha draw: the user ID, the table name (sent as TableID) and the draw count are
 * serialized to JSON and posted through the singleton's BeginRequest.
 */
using UnityEngine;
using LitJson;
using Data;

namespace Network
{
	public class GachaRequestData
	{
		public int UserID;
		public string TableID;
		public int DrawNum;
	}

	public class GachaRequest : NetworkController<GachaRequest>
	{
		static public void Request(UserData user, string tableName, int count)
		{
			Instance.RequestM(user, tableName, count);
		}
		protected void RequestM(UserData user, string tableName, int count)
		{
			var req = new GachaRequestData();
			req.UserID = user.UserID;
			req.TableID = tableName;
			req.DrawNum = count;

			var json = JsonMapper.ToJson(req);
			BeginRequest(user.UserID, Common.Define.GachaRequestURL, json);
		}
	}
}
