/*
 * Sends an account transfer request from a transfer key alone, so BeginRequest always receives -1
 * as the user ID. Outside the Testing environment, the body's UserID is derived from the key
 * through GetUserID and Suffle. Errors go through the base handler, and the dialog flag is reset
 * afterwards.
 */
using UnityEngine;
using Data;
using LitJson;
using Common;

namespace Network
{
    public class UserTransferRequest
    {
        /// <summary>
        /// UserID（URLのパス）
        /// </summary>
        public int UserID;
		
		/// <summary>
		/// UserKey
		/// </summary>
		public string UserKey;
    }

	/// <summary>
	/// ユーザー引き継ぎ
	/// </summary>
	public class UserTransfer : NetworkController<UserTransfer>
	{
		public static void Request(string userKey)
		{
            UserTransfer instance = UserTransfer.Instance;

            instance.RequestM(userKey);
		}

		protected void RequestM(string userKey)
		{
            UserTransferRequest userTransfer = new UserTransferRequest();
            if(Common.Define.Environment == Common.Define.EnvironmentType.Testing) {
                userTransfer.UserID = -1;
            }
            else {
                userTransfer.UserID = this.GetUserID(userKey);
            }
			userTransfer.UserKey = userKey;
			string json = LitJson.JsonMapper.ToJson(userTransfer);
			BeginRequest(-1, Common.Define.UserTransferURL, json, 0.0f);
		}
		
		protected int GetUserID(string key)
		{
			// Hyphens are removed and the first seven remaining characters kept, so the key must
			// hold at least seven non-hyphen characters or Substring throws. Those characters are
			// read as a base-36 number.
			string stripKey = key.Replace("-", string.Empty).Substring(0, 7);
			
			ulong value = RadixConvert.ToUInt64(stripKey, 36);
			return Suffle(value.ToString());
		}
		
		protected int Suffle(string str)
		{
			// 12桁-2桁
			str = str.Substring(2) + str.Substring(0, 2);
			
			ulong value = ulong.Parse(str);
			return Mathf.Abs((int)(10000000000 - value));
		}

		protected override void OnError(string error, string text)
		{
			base.OnError(error, text);
			
			// Leaves openErrorDialog false whatever the base handler set.
			openErrorDialog = false;
		}
	}
}
