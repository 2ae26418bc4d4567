/*
 * Looks up another user by a search ID. Request posts the caller's user ID and the search ID as
 * JSON, and GetResultObject turns the raw response into a UserFindData object for the caller.
 */
using UnityEngine;
using Data;
using LitJson;

namespace Network
{
    public class UserFindRequest
    {
        /// <summary>
        /// UserID（URLのパス）
        /// </summary>
        public int UserID;

        /// <summary>
        /// SearchID
        /// </summary>
        public string SearchID;
    }

	/// <summary>
	/// ユーザー検索
	/// </summary>
	public class UserFind : NetworkController<UserFind>
	{
        public static void Request(UserData user, string searchId)
        {
            UserFind instance = UserFind.Instance;

            instance.RequestM(user, searchId);
        }

        protected void RequestM(UserData user, string searchId)
        {
            UserFindRequest userFind = new UserFindRequest();
            userFind.UserID = user.UserID;
            userFind.SearchID = searchId;

            string json = LitJson.JsonMapper.ToJson(userFind);
            BeginRequest(user.UserID, Common.Define.UserFindURL, json, 0.0f);
        }

		/// <summary>
		/// Builds a blank UserFindData with null arguments and fills it from base.GetResult()
		/// through AwsJsonSerializer.Serialize. The object comes back typed as object, so callers
		/// must cast it.
		/// </summary>
		public override object GetResultObject()
		{
			UserFindData user = new UserFindData(null, null);
			AwsJsonSerializer.Serialize(base.GetResult(), user);
			return user;
		}
	}
}
