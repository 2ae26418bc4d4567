/*
 * Posts the user's id, serialized from SearchAdventurerRequest as {"UserID":42}, to
 * SearchAdventurerURL through the base request flow, so the reply appears as this type's Result.
 */
using UnityEngine;

namespace Network
{
    public class SearchAdventurerRequest
    {
        public int UserID;
    }

	public class SearchAdventurer : NetworkController<SearchAdventurer>
	{
		public static void Request(Data.UserData user){
			AutoloadSingleton<SearchAdventurer>.Instance.RequestM(user);
		}

        protected void RequestM(Data.UserData user)
        {
            SearchAdventurerRequest request = new SearchAdventurerRequest();
            request.UserID = user.UserID;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(user.UserID, Common.Define.SearchAdventurerURL, json, 0f);
        }
	}
}
