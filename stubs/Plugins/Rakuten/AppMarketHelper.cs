// Stand-in for the Rakuten app market IAB plug-in (AppMarketHelper, its callback, Iab* results): no payment is ever taken and the licence check always refuses.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public interface AppMarketHelperCallback
{
	void OnAppMarketSetupFinished();
	void OnAppMarketError(string action, string message);
	void OnInitBIllingFinished(IabResult result);
	void OnIabQuerySkuDetailsFinished(IabResult result, Dictionary<string, IabSkuDetails> skuDetailsDictionary);
	void OnInitLicenseFinished();
	void OnLicenseCheckFinished(bool isSucceed, bool isLicensed);
	void OnIabQueryInventoryFinished(IabResult result, IabInventory inventory);
	void OnIabPurchaseFinished(IabResult result, IabPurchase purchase);
	void OnIabSubscriptionPurchaseFinished(IabResult result, IabPurchase purchase);
	void OnIabConsumeFinished(IabResult result, IabPurchase purchase);
	void OnIabError(string action, string message);
}

public class IabResult
{
	public int Response { get; private set; }
	public string Message { get; private set; }

	public IabResult(int response, string message)
	{
		Response = response;
		Message = message;
	}

	public bool IsFailure()
	{
		return Response != 0;
	}

	public override string ToString()
	{
		return "IabResult: " + Message + " (response: " + Response + ")";
	}
}

public class IabSkuDetails
{
	public string Title;
	public string Price;
}

public class IabPurchase
{
	public string OrderId;
	public string Sku;
	public string DeveloperPayload;

	public string toJSON()
	{
		return JsonSerializer.Serialize(new Dictionary<string, string> { { "orderId", OrderId }, { "productId", Sku }, { "developerPayload", DeveloperPayload } });
	}
}

public class IabInventory
{
	readonly List<IabPurchase> purchases;

	public IabInventory(List<IabPurchase> purchases)
	{
		this.purchases = purchases;
	}

	public List<IabPurchase> getAllPurchases()
	{
		return new List<IabPurchase>(purchases);
	}
}

public class AppMarketHelper : MonoBehaviour
{
	// テスト用: true のときだけ購入が支払い済みになる (既定は false = キャンセル). ゲームもホストも設定しない.
	public static bool TestPurchasePaid = false;

	// 支払い済みで未消費の購入 (マーケットの在庫).
	static readonly List<IabPurchase> owned = new List<IabPurchase>();
	static int orderCount;

	AppMarketHelperCallback callback;

	static readonly IabResult ok = new IabResult(0, "OK");

	// マーケットの応答は次のフレームで届ける.
	void Later(System.Action answer)
	{
		StartCoroutine(Run(answer));
	}

	static IEnumerator Run(System.Action answer)
	{
		yield return null;
		answer();
	}

	public void SetUp(AppMarketHelperCallback callback, string base64PublicKey)
	{
		this.callback = callback;
		Later(() => callback.OnAppMarketSetupFinished());
	}

	public void InitBilling()
	{
		Later(() => callback.OnInitBIllingFinished(ok));
	}

	public void InitLicense(string policy)
	{
		Later(() => callback.OnInitLicenseFinished());
	}

	// 楽天マーケットに登録された商品はない: 詳細は空.
	public void QuerySkuDetails(string[] skus)
	{
		Later(() => callback.OnIabQuerySkuDetailsFinished(ok, new Dictionary<string, IabSkuDetails>()));
	}

	public void QueryInventory()
	{
		Later(() => callback.OnIabQueryInventoryFinished(ok, new IabInventory(owned)));
	}

	public void LaunchPurchaseFlow(string sku, string payload)
	{
		Later(() => callback.OnIabPurchaseFinished(Purchase(sku, payload, out IabPurchase purchase), purchase));
	}

	public void LaunchSubscriptionPurchaseFlow(string sku, string payload)
	{
		Later(() => callback.OnIabSubscriptionPurchaseFinished(Purchase(sku, payload, out IabPurchase purchase), purchase));
	}

	static IabResult Purchase(string sku, string payload, out IabPurchase purchase)
	{
		purchase = null;
		if (!TestPurchasePaid)
		{
			return new IabResult(-1005, "User canceled.");
		}
		orderCount++;
		purchase = new IabPurchase { OrderId = "TEST." + orderCount, Sku = sku, DeveloperPayload = payload };
		owned.Add(purchase);
		return ok;
	}

	public void Consume(string sku)
	{
		IabPurchase purchase = owned.Find(p => p.Sku == sku);
		owned.Remove(purchase);
		Later(() => callback.OnIabConsumeFinished(purchase != null ? ok : new IabResult(8, "Item not owned."), purchase));
	}

	// ライセンス確認は常に拒否 (未ライセンス).
	public void CheckLicense()
	{
		Later(() => callback.OnLicenseCheckFinished(true, false));
	}
}
