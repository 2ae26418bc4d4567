/*
 * Posts the user id, product id and receipt to ShopProductBuyURL. When no receipt is given it
 * defaults to an empty string, which is still sent, as "Receipt":"", rather than left out.
 */
namespace Network
{
    public class ShopProductBuyRequest
    {
        public int UserID;
        public string ProductID;
        public string Receipt;
    }

    public class ShopProductBuy : NetworkController<ShopProductBuy>
    {
        public static void Request(Data.UserData user, string productId, string receipt="")
        {
            AutoloadSingleton<ShopProductBuy>.Instance.RequestM(user.UserID, productId, receipt);
        }

        protected void RequestM(int userId, string productId, string receipt)
        {
            ShopProductBuyRequest request = new ShopProductBuyRequest();

            request.UserID = userId;
            request.ProductID = productId;
            request.Receipt = receipt;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(userId, Common.Define.ShopProductBuyURL, json, 0f);
        }
    }
}
