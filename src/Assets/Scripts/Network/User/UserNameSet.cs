/*
 * Updates the user's name on the server. Request posts the user ID and new name as JSON, and
 * GetResultObject extracts the updated user record from the response.
 */
using UnityEngine;
using Data;

namespace Network
{
    public class UserNameSetRequest
    {
        /// <summary>
        /// UserID（URLのパス）
        /// </summary>
        public int UserID;

        /// <summary>
        /// UserName
        /// </summary>
        public string UserName;
    }

	/// <summary>
	/// ユーザー名更新
	/// </summary>
	public class UserNameSet : NetworkController<UserNameSet>
	{
		public static void Request(UserData user, string name)
		{
            UserNameSet instance = UserNameSet.Instance;

            instance.RequestM(user, name);
		}

        protected void RequestM(UserData user, string name)
        {
            UserNameSetRequest userNameSet = new UserNameSetRequest();
            userNameSet.UserID = user.UserID;
            userNameSet.UserName = name;

            string json = LitJson.JsonMapper.ToJson(userNameSet);
            BeginRequest(user.UserID, Common.Define.UserNameSetURL, json, 0.0f);
        }

		/// <summary>
		/// The response is parsed as a full UserLoginData, filled from base.GetResult() by
		/// AwsJsonSerializer.Serialize. Only its UserData part is returned, so callers get the user
		/// record rather than the login wrapper.
		/// </summary>
		public override object GetResultObject()
		{
			UserLoginData user = new UserLoginData(null, null);
			AwsJsonSerializer.Serialize(base.GetResult(), user);
			return user.UserData;
		}
	}
}
