/*
 * Posts a target unit id and an array of sacrifice ids to UnitEvolutionURL through the
 * UnitEvolution singleton. The serialized JSON is also logged between separator lines before the
 * request starts.
 */
using UnityEngine;

namespace Network
{
    public class UnitEvoRequest
    {
        public int UserID;
        public string TargetID;
        public string[] SacrificeID;
    }

	public class UnitEvolution : NetworkController<UnitEvolution>
	{
		public static void Request(Data.UserData user,string target, string[] materials){
			AutoloadSingleton<UnitEvolution>.Instance.RequestM(user,target,materials);
		}
        protected void RequestM(Data.UserData user, string target, string[] materials)
        {
            UnitEvoRequest request = new UnitEvoRequest();
            request.UserID = user.UserID;
            request.TargetID = target;
            // The materials array is sent under the name SacrificeID.
            request.SacrificeID = materials;

            string json = LitJson.JsonMapper.ToJson(request);
            Common.Debug.Log("//////////////////////////////////////////////");
            Common.Debug.Log("json = " + json);
            Common.Debug.Log("//////////////////////////////////////////////");

            BeginRequest(user.UserID, Common.Define.UnitEvolutionURL, json, 0f);
        }
	}
}
