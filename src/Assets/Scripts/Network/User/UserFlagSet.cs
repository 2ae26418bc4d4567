/*
 * Sends a single flag value for a user. Both static Request overloads, one taking loose values and
 * one taking a UserFlagData, get the shared instance and funnel into RequestM. RequestM works from
 * a plain user ID so that either source can feed it, then serializes the body with LitJson and
 * posts it with no delay.
 */
using UnityEngine;
using Data;

namespace Network
{
    public class UserFlagSetRequest
    {
        /// <summary>
        /// UserID（URLのパス）
        /// </summary>
        public int UserID;

        /// <summary>
        /// FlagID
        /// </summary>
        public string FlagID;

        /// <summary>
        /// Value
        /// </summary>
        public int Value;
    }

    /// <summary>
    /// フラグ更新
    /// </summary>
	public class UserFlagSet : NetworkController<UserFlagSet>
	{
		public static void Request(UserData user, string flagId, int value)
		{
            UserFlagSet instance = UserFlagSet.Instance;
            instance.RequestM(user.UserID, flagId, value);

		}

        public static void Request(UserFlagData flag)
        {
            UserFlagSet instance = UserFlagSet.Instance;
            instance.RequestM(flag.UserID, flag.FlagID, flag.Value);
        }

        /// <summary>
        /// Taking the ID rather than a UserData lets the UserFlagData overload reuse this path
        /// without a user object.
        /// </summary>
        protected void RequestM(int userId, string flagId, int value)
        {
            UserFlagSetRequest userFlagSet = new UserFlagSetRequest();
            userFlagSet.UserID = userId;
            userFlagSet.FlagID = flagId;
            userFlagSet.Value = value;

            string json = LitJson.JsonMapper.ToJson(userFlagSet);
            BeginRequest(userId, Common.Define.UserFlagSetURL, json, 0.0f);
        }
	}
}
