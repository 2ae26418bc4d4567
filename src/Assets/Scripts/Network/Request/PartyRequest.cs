/*
 * Posts the user's id, serialized from PartyRequestData as {"UserID":42}, to PartyRequestURL
 * through the base request flow and its error dialogs.
 */
using UnityEngine;

namespace Network
{
    public class PartyRequestData
    {
        public int UserID;
    }

	public class PartyRequest : NetworkController<PartyRequest>
	{
		public static void Request(Data.UserData user){
			AutoloadSingleton<PartyRequest>.Instance.RequestM(user);
		}
        protected void RequestM(Data.UserData user)
        {
            PartyRequestData party = new PartyRequestData();
            party.UserID = user.UserID;

            string json = LitJson.JsonMapper.ToJson(party);

            BeginRequest(user.UserID, Common.Define.PartyRequestURL, json, 0f);
        }
	}
}
