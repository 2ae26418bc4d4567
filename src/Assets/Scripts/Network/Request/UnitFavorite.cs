/*
 * Posts the target unit id and the favourite flag to UnitFavoriteURL. isFavorite is an int passed
 * through unchanged, for example {"UserID":42,"TargetID":"u1","IsFavorite":1}.
 */
using UnityEngine;

namespace Network
{
    public class UnitFavoriteRequest
    {
        public int UserID;
        public string TargetID;
        public int IsFavorite;
    }

	public class UnitFavorite : NetworkController<UnitFavorite>
	{
		public static void Request(Data.UserData user,string target, int isFavorite){
			AutoloadSingleton<UnitFavorite>.Instance.RequestM(user,target,isFavorite);
		}
        protected void RequestM(Data.UserData user, string target, int isFavorite)
        {
            UnitFavoriteRequest request = new UnitFavoriteRequest();
            request.UserID = user.UserID;
            request.TargetID = target;
            request.IsFavorite = isFavorite;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(user.UserID, Common.Define.UnitFavoriteURL, json, 0f);
        }
	}
}
