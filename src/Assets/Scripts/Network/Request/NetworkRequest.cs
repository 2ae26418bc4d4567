/*
 * Posts JSON supplied by the caller, unchanged, to any URL through this type's own singleton,
 * relying entirely on the base request and result handling.
 */
namespace Network {
	public class NetworkRequest : NetworkController<NetworkRequest> {

		public static void Request(int userId, string url, string json)
		{
			AutoloadSingleton<NetworkRequest>.Instance.RequestM(userId,url, json);
		}

		protected void RequestM(int userId , string url, string json)
		{
			BeginRequest(userId , url,json,0f);
		}
		
		protected override void OnResult(string result)
		{
			base.OnResult(result);
		}
	}
}
