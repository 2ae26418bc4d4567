/*
 * Posts the user's id, serialized from ShopListRequestData as {"UserID":42}, to ShopListURL
 * through the base request flow and its error dialogs.
 */
using UnityEngine;

namespace Network
{
    public class ShopListRequestData
    {
        public int UserID;
    }

	public class ShopListRequest : NetworkController<ShopListRequest>
	{
		public static void Request(Data.UserData user){
			AutoloadSingleton<ShopListRequest>.Instance.RequestM(user.UserID);
		}

        protected void RequestM(int userId)
        {
            ShopListRequestData data = new ShopListRequestData();
            data.UserID = userId;

            string json = LitJson.JsonMapper.ToJson(data);

            BeginRequest(userId, Common.Define.ShopListURL, json, 0f);
        }
	}
}
