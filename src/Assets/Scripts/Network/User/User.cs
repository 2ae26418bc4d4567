/*
 * Groups four user-account requests on one shared User singleton: stamina restore, serial-code
 * redemption, introducer-key registration and backup-key retrieval. Each static method gets the
 * instance and calls its protected counterpart. That counterpart fills a nested request class from
 * UserData and any given code, turns it into JSON with LitJson and posts it with no delay to its
 * own URL from Common.Define.
 */
using UnityEngine;
using Data;

namespace Network
{
	public class User : NetworkController<User>
	{
		/// <summary>
		/// Body for the stamina restore call. Every field is copied straight from the caller's
		/// UserData, so the server receives the client's current stamina value and its update time
		/// as they stand.
		/// </summary>
		public class UserRestoreRequset
		{
			public int UserID;
			public double Stamina;
			public long StaminaUpdateTime;
		}
		
		public static void UserRestoreRequest(UserData user)
		{
			User instance = User.Instance;
			
			instance.UserRestoreRequestM(user);
		}
		
		protected void UserRestoreRequestM(UserData user)
		{
			UserRestoreRequset resotre = new UserRestoreRequset();
			resotre.UserID = user.UserID;
			resotre.Stamina = user.Stamina;
			resotre.StaminaUpdateTime = user.StaminaUpdateTime;
			
			string json = LitJson.JsonMapper.ToJson(resotre);
			BeginRequest(user.UserID, Common.Define.UserRestoreURL, json, 0.0f);
		}

        // リダイム
        public class SerialCodeRequestData
        {
            /// <summary>
            /// UserID（URLのパス）
            /// </summary>
            public int UserID;

            /// <summary>
            /// CouponID
            /// </summary>
            public string CouponID;
        }

        public static void SerialCodeRequest(UserData user, string code)
        {
            User instance = User.Instance;

            instance.SerialCodeRequestM(user, code);
        }

        protected void SerialCodeRequestM(UserData user, string code)
        {
            SerialCodeRequestData serialCode = new SerialCodeRequestData();
            serialCode.UserID = user.UserID;
            // The code is sent exactly as the caller passed it. No trimming or format check is
            // done before it is serialized.
            serialCode.CouponID = code;

            string json = LitJson.JsonMapper.ToJson(serialCode);
            BeginRequest(user.UserID, Common.Define.SerialCodeRestoreURL, json, 0.0f);
        }

        // 紹介キー登録
        public class InviteCodeRequestData
        {
            /// <summary>
            /// UserID（URLのパス）
            /// </summary>
            public int UserID;

            /// <summary>
            /// IntroducerID
            /// </summary>
            public string IntroducerID;
        }

        public static void InviteCodeRequest(UserData user, string code)
        {
            User instance = User.Instance;

            instance.InviteCodeRequestM(user, code);
        }

        protected void InviteCodeRequestM(UserData user, string code)
        {
            InviteCodeRequestData inviteCode = new InviteCodeRequestData();
            inviteCode.UserID = user.UserID;
            // The key the caller entered goes out under the IntroducerID field name.
            inviteCode.IntroducerID = code;

            string json = LitJson.JsonMapper.ToJson(inviteCode);
            BeginRequest(user.UserID, Common.Define.InviteCodeRestoreURL, json, 0.0f);
        }

        // バックアップキー取得
        public class BackupKeyRequestData
        {
            /// <summary>
            /// UserID（URLのパス）
            /// </summary>
            public int UserID;
        }

        public static void BackupKeyRequest(UserData user)
        {
            User instance = User.Instance;

            instance.BackupKeyRequestM(user);
        }

        protected void BackupKeyRequestM(UserData user)
        {
            BackupKeyRequestData backupKey = new BackupKeyRequestData();
            // The body for this call carries nothing but the user ID.
            backupKey.UserID = user.UserID;

            string json = LitJson.JsonMapper.ToJson(backupKey);
            BeginRequest(user.UserID, Common.Define.UserBackupURL, json, 0.0f);
        }
	}
}
