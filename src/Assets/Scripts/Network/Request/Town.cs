using UnityEngine;

namespace Network {
    /// <summary>
    /// Town storage list, sell and take requests all run through the single Town singleton, so they
    /// share one result, error message and pending-dialog state.
    /// </summary>
    public class Town : NetworkController<Town> {
        public static void TownStorageList(Data.UserData user) {
            AutoloadSingleton<Town>.Instance.TownStorageListM(user);
        }

        protected void TownStorageListM(Data.UserData user) {
            TownStorageListRequest request = new TownStorageListRequest();
            request.UserID = user.UserID;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(user.UserID, Common.Define.TownStorageListURL, json, 0f);
        }

        public static void TownStorageSell(Data.UserData user, string[] instanceIds, bool isAll) {
            AutoloadSingleton<Town>.Instance.TownStorageSellM(user, instanceIds, isAll);
        }

        /// <summary>
        /// isAll is sent as SellAll 1 or 0 together with the ids as given. For example, false with
        /// ids a and b gives {"UserID":42,"SellAll":0,"InstanceIDs":["a","b"]}.
        /// </summary>
        protected void TownStorageSellM(Data.UserData user, string[] instanceIds, bool isAll) {
            TownStorageSellRequest request = new TownStorageSellRequest();
            request.UserID = user.UserID;
            request.SellAll = isAll ? 1 : 0;
            request.InstanceIDs = instanceIds;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(user.UserID, Common.Define.TownStorageSellURL, json, 0f);
        }

        public static void TownStorageTake(Data.UserData user, string[] instanceIds, bool isAll) {
            AutoloadSingleton<Town>.Instance.TownStorageTakeM(user, instanceIds, isAll);
        }

        /// <summary>
        /// Same shape as the sell request, with the flag sent as TakeAll.
        /// </summary>
        protected void TownStorageTakeM(Data.UserData user, string[] instanceIds, bool isAll) {
            TownStorageTakeRequest request = new TownStorageTakeRequest();
            request.UserID = user.UserID;
            request.TakeAll = isAll ? 1 : 0;
            request.InstanceIDs = instanceIds;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(user.UserID, Common.Define.TownStorageTakeURL, json, 0f);
        }

        /// <summary>
        /// Nested DTOs whose public fields LitJson writes under the same names.
        /// </summary>
        public class TownStorageListRequest {
            public int UserID;
        }

        public class TownStorageSellRequest {
            public int UserID;
            public int SellAll;
            public string[] InstanceIDs;
        }

        public class TownStorageTakeRequest {
            public int UserID;
            public int TakeAll;
            public string[] InstanceIDs;
        }
    }

    
}
