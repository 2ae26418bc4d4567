/*
 * Runs the crystal shop for the Rakuten store as a chain of asynchronous callbacks. Start fetches
 * product ids from the game server and finds or creates the store manager; Update marks the
 * backend initialized once that manager is ready, letting the controller call Setup. Setup runs
 * store setup, billing initialization, SKU detail lookup and an inventory check in order, each
 * step retrying after its error dialog is dismissed. Each unconsumed purchase is sent to the
 * server, consumed, and the inventory rechecked, so pending purchases settle one at a time before
 * the list is rebuilt and the guard lifted.
 */
using UnityEngine;

using Common;
using Network;
using Data;

namespace Menu
{
	//-----------------
	public class RakutenCrystalShopImpl : CrystalShopImplement
	{
		public RakutenCrystalShopImpl(CrystalShopController controller) : base(controller)
		{
		}

		//----
		protected RakutenStoreManager		rakutenStoreManager;

		// 商品ID
		protected string[]			productIds;

		protected static string	StoreErrorMsg = "ストア情報の取得に失敗しました";

		//---
		public override void Start()
		{
			// The guard stays up through the whole setup chain and is lowered in CheckInventory
			// when no purchase remains, or by an error dialog.
			controller_.MC.ShowUIGuard(true);

			//商品一覧取得
			Network.ShopListRequest.Request(controller_.MC.UserData);
			// The handler copies each server product id, in list order, into productIds, which
			// GetDetails later queries.
			AutoloadSingleton<Network.ShopListRequest>.Instance.AttachResultEvent((sender) =>
			{
				var t = sender.result;
				var data = new ShopData();
				Data.AwsJsonSerializer.Serialize(t, data);//result
				productIds = new string[data.ProductList.items.Count];
				for (int i = 0; i < data.ProductList.items.Count; i++)
				{
					productIds[i] = data.ProductList.items[i].ProductID;
				}

				// A store manager from an earlier visit is found by tag and reused; a new one is
				// kept across scene loads with DontDestroyOnLoad.
				var storeManager = GameObject.FindGameObjectWithTag("StoreManager");
				if (storeManager == null)
				{
					storeManager = controller_.InstantiateStorePrefab();
					GameObject.DontDestroyOnLoad(storeManager);
				}
				rakutenStoreManager = storeManager.GetComponent<RakutenStoreManager>();
			});
		}

		public override void Init()
		{
		}

		public override void Update()
		{
			// Needs both the manager found in Start's server callback and its own readiness, so
			// this becomes true only after the product list has arrived.
			if (rakutenStoreManager != null && rakutenStoreManager.IsReady)
			{
				Initialized = true;
			}
		}

		public override void Setup()
		{
			SetupStore();
			// Set as soon as the asynchronous chain starts, not when it ends, so the controller
			// calls Setup only once.
			Setuped = true;
		}

		protected void ShowError(RakutenStoreManager.Result ret, System.Action callback)
		{
			// The message is the fixed store-error text, a newline, then the manager's own error
			// text.
			var msg = StoreErrorMsg + System.Environment.NewLine + ret.GetErrorMsg();
			controller_.ShowError(msg, callback);
		}

		protected void SetupStore()
		{
			rakutenStoreManager.SetUp((RakutenStoreManager.Result ret) =>
			{
				if (ret.HasError())
				{
					// Retrying on OK repeats only this step, which then continues the chain as
					// usual.
					ShowError(ret, () => { SetupStore(); });
				}
				else
				{
					InitBilling();
				}
			});
		}

		protected void InitBilling()
		{
			rakutenStoreManager.InitBilling((RakutenStoreManager.Result ret) =>
			{
				if (ret.HasError())
				{
					ShowError(ret, () => { InitBilling(); });
				}
				else
				{
					GetDetails();
				}
			});
		}

		protected void GetDetails()
		{
			rakutenStoreManager.QuerySKUDetails(
				productIds,
				(RakutenStoreManager.Result ret) =>
				{
					if (ret.HasError())
					{
						ShowError(ret, () => { GetDetails(); });
					}
					else
					{
						var skuDetails = ret as RakutenStoreManager.ResultSkuDetails;

						// The list is replaced with one item per returned SKU, using the store's
						// title and price text; sortId, panel and limit keep their defaults.
						shopItems.Clear();
						foreach (string sku in skuDetails.details.Keys)
						{
							var detail = skuDetails.details[sku];
							shopItems.Add(new ShopItem(detail.Title, detail.Price, sku));
						}

						// 在庫取得
						CheckInventory();
					}

				}
			);
		}

		protected void CheckInventory()
		{
			rakutenStoreManager.QueryInventory((RakutenStoreManager.Result ret) =>
			{
				if (ret.HasError())
				{
					// An inventory failure retries from GetDetails, which refills shopItems and
					// then checks inventory again.
					ShowError(ret, () => { GetDetails(); });
				}
				else
				{
					var inventory = ret as RakutenStoreManager.ResultInventory;
					var purchases = inventory.iabInventory.getAllPurchases();
					// Only the first purchase is committed; Consume calls CheckInventory again, so
					// each remaining purchase follows in turn.
					if (purchases.Count > 0)
					{
						var purch = purchases[0];
						CommitProduct(purch.Sku, purch.toJSON());
					}
					else
					{
						// Reached only with no pending purchase: clears the buying flag, rebuilds
						// the list and lowers the guard.
						controller_.SetBuyingFlag(0);
						controller_.Rebuild();
						controller_.MC.ShowUIGuard(false);
					}
				}
			});
		}


		//------------------------
		public override void BuyProduct(string productId)
		{
			controller_.MC.ShowUIGuard(true);

			// Set before the purchase flow so an interrupted purchase stays marked; only
			// CheckInventory clears it, when nothing is pending.
			controller_.SetBuyingFlag(1);

			rakutenStoreManager.LaunchPurchaseFlow(
				productId,
				(RakutenStoreManager.Result ret) =>
				{
					if (ret.HasError())
					{
						// A failed purchase shows the error with no retry callback.
						ShowError(ret, null);
					}
					else
					{
						var purchase = ret as RakutenStoreManager.ResultPurchase;
						CommitProduct(purchase.iabPurchase.Sku, purchase.iabPurchase.toJSON());
					}
				}
			);
		}

		protected void CommitProduct(string productId, string json)
		{
			Common.Debug.Log("Commit:" + productId);

			// The server receives the purchase JSON and returns updated login data.
			Network.ShopProductBuy.Request(controller_.MC.UserData, productId, json);

			AutoloadSingleton<Network.ShopProductBuy>.Instance.AttachResultEvent((sender) =>
			{
				UserLoginData data = new UserLoginData(null, null);
				Data.AwsJsonSerializer.Serialize(sender.result, data);
				controller_.MC.UpdateLoginData(data);

				string info = string.Empty;
				PresentItem presentItem = data.PresentItem;
				// Each present item goes on its own line of the receipt dialog.
				foreach (PresentItemData product in presentItem.Items) { info += product.ToString() + "\n"; }
				controller_.MC.ShowOKDialog("Receipt", info, "OK", null);

				// Consuming happens only after the server accepted the purchase, so a failed
				// commit leaves it in the inventory for the next check.
				Consume(productId);
			});

			AutoloadSingleton<Network.ShopProductBuy>.Instance.AttachErrorEvent((sender) =>
			{
				string msg = (NetworkController<ShopProductBuy>.ErrorMsg);
				var dialog = controller_.MC.ShowOKDialog("Error", msg, "OK", null);
				dialog.AttachOKEvent((sender2) =>
				{
					// Retriable errors resend the same product id and JSON; others stop,
					// rebuilding the list and lowering the guard.
					if (sender.IsRetriable)
					{
						// リトライ
						CommitProduct(productId, json);
					}
					else
					{
						controller_.Rebuild();
						controller_.MC.ShowUIGuard(false);
					}
				});
			});
		}

		protected void Consume(string productId)
		{
			rakutenStoreManager.Consume(productId, (RakutenStoreManager.Result ret) =>
			{
				if (ret.HasError())
				{
					ShowError(ret, null);
				}
				else
				{
					var purchase = ret as RakutenStoreManager.ResultPurchase;

					ShopItem settledItem = null;
					foreach (var item in shopItems)
					{
						// If several items share the SKU, the last match wins.
						if (item.productId == purchase.iabPurchase.Sku)
						{
							settledItem = item;
						}
					}
					if (settledItem != null)
					{
						// Price text is cut to its digits, as in the controller's sort, and sent
						// to analytics as a JPY amount.
						System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]");
						int priceValue = int.Parse(regex.Replace(settledItem.price, string.Empty));
						AnalyticsTracker.Transaction(settledItem.productId, settledItem.name, priceValue, "JPY");
					}

					// Rechecks the inventory to commit the next pending purchase or finish the
					// chain.
					CheckInventory();
				}
			});
		}
	}
}
