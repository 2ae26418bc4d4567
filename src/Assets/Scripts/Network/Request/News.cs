/*
 * Fetches news and marks news as read for a user, both through one singleton that shares result
 * and error state. Each method fills a small nested DTO, serializes it with LitJson, for example
 * {"UserID":42,"LastReadID":7}, and posts it to its own URL.
 */
using UnityEngine;

namespace Network {
    public class News : NetworkController<News> {
        public static void Request(Data.UserData user) {
            AutoloadSingleton<News>.Instance.RequestM(user);
        }

        protected void RequestM(Data.UserData user) {
            NewsRequest request = new NewsRequest();
            request.UserID = user.UserID;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(user.UserID, Common.Define.NewsURL, json, 0f);
        }

        public static void MarkRequest(Data.UserData user, long distributeId) {
            AutoloadSingleton<News>.Instance.MarkRequestM(user, distributeId);
        }

        /// <summary>
        /// distributeId is sent under the name LastReadID.
        /// </summary>
        protected void MarkRequestM(Data.UserData user, long distributeId) {
            NewsMarkRequest request = new NewsMarkRequest();
            request.UserID = user.UserID;
            request.LastReadID = distributeId;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(user.UserID, Common.Define.NewsMarkURL, json, 0f);
        }
        
        public class NewsRequest {
            public int UserID;
        }

        public class NewsMarkRequest {
            public int UserID;
            public long LastReadID;
        }
    }
}
