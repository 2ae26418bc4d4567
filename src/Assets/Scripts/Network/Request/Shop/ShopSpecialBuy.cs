/*
 * Posts the user id, product id and receipt to ShopSpecialBuyURL. When no receipt is given it
 * defaults to an empty string, which is still sent as "Receipt":"".
 */
namespace Network
{
    public class ShopSpecialBuyRequest
    {
        public int UserID;
        public string ProductID;
        public string Receipt;
    }

    public class ShopSpecialBuy : NetworkController<ShopSpecialBuy>
    {
        public static void Request(Data.UserData user, string productId, string receipt = "")
        {
            AutoloadSingleton<ShopSpecialBuy>.Instance.RequestM(user.UserID, productId, receipt);
        }

        protected void RequestM(int userId, string productId, string receipt)
        {
            ShopSpecialBuyRequest request = new ShopSpecialBuyRequest();

            request.UserID = userId;
            request.ProductID = productId;
            request.Receipt = receipt;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(userId, Common.Define.ShopSpecialBuyURL, json, 0f);
        }
    }
}
