/*
 * Posts the user id, product id and current balance to ShopProductPrepareURL, for example
 * {"UserID":42,"ProductID":"p1","CurrentBalance":100}, through the base request flow.
 */
namespace Network
{
    public class ShopProductPrepareRequest
    {
        public int UserID;
        public string ProductID;
        public int CurrentBalance;
    }

    public class ShopProductPrepare : NetworkController<ShopProductPrepare>
    {
        public static void Request(Data.UserData user, string productId, int balance)
        {
            AutoloadSingleton<ShopProductPrepare>.Instance.RequestM(user.UserID, productId, balance);
        }

        protected void RequestM(int userId, string productId, int balance)
        {
            ShopProductPrepareRequest request = new ShopProductPrepareRequest();

            request.UserID = userId;
            request.ProductID = productId;
            request.CurrentBalance = balance;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(userId, Common.Define.ShopProductPrepareURL, json, 0f);
        }
    }
}
