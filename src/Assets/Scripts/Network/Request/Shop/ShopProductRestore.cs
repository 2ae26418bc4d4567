/*
 * Posts a restore request carrying the user id, product id, balance and a payment code. The code
 * is Util.Digest.GetRequestHash of the user id followed by the product id, with the balance
 * followed by the key as the second argument. For example, user 42, product "p1", balance 100 and
 * key "k" give the arguments "42p1" and "100k".
 */
using System.Text;
using System.Security.Cryptography;

namespace Network
{
    public class ShopProductRestoreRequest
    {
        public int UserID;
        public string ProductID;
        public int CurrentBalance;
        public string PaymentCode;
    }

    public class ShopProductRestore : NetworkController<ShopProductRestore>
    {
        public static void Request(Data.UserData user, string productId, int balance, string key)
        {
            AutoloadSingleton<ShopProductRestore>.Instance.RequestM(user.UserID, productId, balance, key);
        }

        protected void RequestM(int userId, string productId, int balance, string key)
        {
            string hasheInput = string.Format("{0}{1}", userId, productId);
            string hasheKey = string.Format("{0}{1}", balance, key);

            string hashe = Util.Digest.GetRequestHash(hasheInput, hasheKey);

            ShopProductRestoreRequest request = new ShopProductRestoreRequest();

            request.UserID = userId;
            request.ProductID = productId;
            request.CurrentBalance = balance;
            request.PaymentCode = hashe;

            string json = LitJson.JsonMapper.ToJson(request);

            BeginRequest(userId, Common.Define.ShopProductRestoreURL, json, 0f);
        }

        /// <summary>
        /// Computes HMAC-SHA256 of the UTF-8 input with the UTF-8 key as its key, and returns it as
        /// lowercase hex with the dashes removed, which is 64 characters.
        /// </summary>
        protected string CalcHash(string input, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(input);
            byte[] keyData = Encoding.UTF8.GetBytes(key);
            HMACSHA256 sha = new HMACSHA256(keyData);
            byte[] hash = sha.ComputeHash(data);

            sha.Clear();
            return System.BitConverter.ToString(hash).ToLower().Replace("-", string.Empty);
        }
    }
}
