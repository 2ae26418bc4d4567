/*
 * Runs the in-app crystal purchase flow on top of the Soomla store. Start wires the store events,
 * then either initializes the store or refreshes market item details. The refreshed items fill
 * shopItems, and CheckRemainingReceipt resumes any interrupted purchase before UpdateList merges
 * them with the server's product list. A purchase runs BuyProduct, then PrepareProduct (a server
 * call that stores a payment key), then BuySoomlaProduct, then onMarketPurchase, which writes an
 * encrypted receipt file and sends it through CommitProduct. Recovery state that lasts across
 * restarts is the receipt file plus PlayerPrefs entries for the payment key and for the balance
 * and product ID saved at purchase start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Soomla;
using Soomla.Store;
using Common;
using LitJson;

namespace Menu
{
	public class SoomlaCrystalShopImpl : CrystalShopImplement
	{
		/// <summary>
		/// Pairs a product ID with the purchase's extra store data serialized as JSON; SaveReceipt
		/// writes this pair to disk and LoadReceipt rebuilds it.
		/// </summary>
		protected class ReceiptData
		{
			public string productId;
			public string json;
		
			public ReceiptData(string p, string j)
			{
				productId = p;
				json = j;
			}
		}
		
		protected bool init = false;
		protected bool setupStore = false;
		protected bool itemsRefreshed = false;
		/// <summary>
		/// Set by the network result callbacks and by CheckBalanceAwait; Update shows the dialog
		/// with okDialogTitle and okDialogMsg on the next frame and then clears the flag, so each
		/// request shows one dialog.
		/// </summary>
		protected bool showOkDialog = false;
		protected string okDialogTitle = string.Empty;
		protected string okDialogMsg = string.Empty;
		
		/// <summary>
		/// Static path, so every instance shares one receipt file; each SaveReceipt overwrites it,
		/// so it holds at most one pending receipt.
		/// </summary>
		private static string ReceiptFilePath = Common.Define.LocalDetaFolder + "/receipt.dat";
		
		public SoomlaCrystalShopImpl(CrystalShopController controller) : base(controller)
		{
		}
		
		public override void Start()
		{
			// Plain assignment replaces any handler already set, so store events reach only this
			// instance's methods.
			StoreEvents.OnMarketPurchase = onMarketPurchase;
			StoreEvents.OnBillingSupported = onBillingSupported;
			StoreEvents.OnBillingNotSupported = onBillingNotSupported;
			StoreEvents.OnMarketPurchaseStarted = onMarketPurchaseStarted;
			StoreEvents.OnCurrencyBalanceChanged = onCurrencyBalanceChanged;
			StoreEvents.OnMarketPurchaseCancelled = onMarketPurchaseCancelled;
			StoreEvents.OnMarketPurchaseDeferred = onMarketPurchaseDeferred;
			StoreEvents.OnRestoreTransactionsStarted = onRestoreTransactionsStarted;
			StoreEvents.OnRestoreTransactionsFinished = onRestoreTransactionsFinished;
			StoreEvents.OnSoomlaStoreInitialized = onSoomlaStoreInitialized;
			StoreEvents.OnUnexpectedStoreError = onUnexpectedStoreError;
			StoreEvents.OnVerificationStarted = onVerificationStarted;
			StoreEvents.OnMarketItemsRefreshStarted = onMarketItemsRefreshStarted;
			StoreEvents.OnMarketItemsRefreshFinished = onMarketItemsRefreshFinished;
			StoreEvents.OnMarketItemsRefreshFailed = onMarketItemsRefreshFailed;
			
			// On first use, onSoomlaStoreInitialized reports completion; if the store is already
			// up, the item refresh is requested directly behind the UI guard.
			if (!SoomlaStore.Initialized) {
				SoomlaStore.Initialize(new CrystalShopAssets());
			} else {
				controller_.MC.ShowUIGuard(true);
				SoomlaStore.RefreshMarketItemsDetails();
			}
		}
		
		public override void Init()
		{
			Initialized = true;
		}
		
		public override void Update()
		{
			if (showOkDialog) {
				controller_.MC.ShowOKDialog(okDialogTitle, okDialogMsg, "OK", null);
				showOkDialog = false;
			}
		}

		public override void Setup()
		{
			Setuped = true;
		}

		/// <summary>
		/// The current crystal balance goes to the server with the prepare request; the store
		/// purchase itself starts only from PrepareProduct's success callback.
		/// </summary>
		public override void BuyProduct(string productId)
		{
			controller_.MC.ShowUIGuard(true);
			PrepareProduct(productId, StoreInventory.GetItemBalance("currency_crystal"));
		}
		
		protected void BuySoomlaProduct(string productId)
        {
			// GetVPC returns null for an ID not among the currency packs, and then no purchase is
			// started.
			VirtualCurrencyPack vpc = GetVPC(productId);
			if (vpc != null)
            {
				// The user ID string is passed as the purchase payload.
				vpc.Buy(controller_.MC.UserData.UserID.ToString());
			}
		}
		
		/// <summary>
		/// Linear search of StoreInfo.CurrencyPacks by ItemId; returns the first match or null.
		/// </summary>
		protected VirtualCurrencyPack GetVPC(string productId)
		{
			foreach (var o in StoreInfo.CurrencyPacks) {
				if (o.ItemId == productId) {
					return o;
				}
			}
			return null;
		}
		
		//
		//  Event Handlers
		//
		public virtual void onUnexpectedStoreError(int errorCode)
		{
			Common.Debug.LogError("onUnexpectedStoreError: error with code: " + errorCode);
			controller_.MC.ShowUIGuard(false);
			controller_.MC.ShowOKDialog("Error", LocalizeManager.GetLocalizeString("SysMsg_CrystalShop_Faild"), "OK", null);
		}
		
		public virtual void onMarketItemsRefreshStarted()
		{
			controller_.MC.ShowUIGuard(true);
		}
		
		public virtual void onMarketItemsRefreshFinished(List<MarketItem> items)
		{
			Common.Debug.Log("onMarketItemsRefreshFinished");
			// An empty list is handled as a failure: the dialog's OK callback raises the guard and
			// requests another refresh, and this repeats until items arrive.
			if (items.Count == 0) {
				controller_.MC.ShowUIGuard(false);
				controller_.MC.ShowOKDialog("Error", LocalizeManager.GetLocalizeString("SysMsg_CrystalShop_Faild"), "OK", obj => {
					controller_.MC.ShowUIGuard(true);
    				SoomlaStore.RefreshMarketItemsDetails();
				});
				return;
			}
			
			// Rebuilds shopItems from market data (title, price string, product ID); UpdateList
			// later filters these items and adds server fields.
			shopItems.Clear();
			foreach (var item in items) {
				shopItems.Add(new ShopItem(item.MarketTitle, item.Price.ToString(), item.ProductId));
			}
			Common.Debug.Log("onMarketItemsRefreshFinished:" + shopItems.Count.ToString());
			
			CheckRemainingReceipt();
			
			itemsRefreshed = true;
		}
		
		/// <summary>
		/// Recovery order: a saved receipt is committed again; otherwise, if a purchase was marked
		/// as in progress, balances are compared; otherwise the list is just refreshed. Example:
		/// saved balance 100 and current balance 160 give diff 60; if the saved product's pack
		/// grants 60, RestoreProduct(productId, 160, key) runs, and if it grants 50, the buying
		/// flag is cleared. Equal balances start the wait coroutine, and a lower current balance
		/// clears the flag.
		/// </summary>
		protected void CheckRemainingReceipt()
		{
			Common.Debug.Log("CheckRemainingReceipt");
			
			if (ExistsReceipt()) {
				ReceiptData receipt = LoadReceipt();
				if (receipt != null && !string.IsNullOrEmpty(receipt.productId) && !string.IsNullOrEmpty(receipt.json)) {
					controller_.MC.ShowUIGuard(true);
					CommitProduct(receipt.productId, receipt.json);
				}
			} else if (CrystalShopController.HasBuyingProduct()) {
				int saveBalance = LoadBalance();
				int currentBalance = GetCurrentBalance();
				string productId = LoadProductID();
				Common.Debug.LogFormat("Restore: SB:{0} CB:{1} PID:{2}", saveBalance, currentBalance, productId);
				if (currentBalance > saveBalance) {
					int diff = currentBalance - saveBalance;
					// Stops at the first pack whose ID matches; if no pack matches, nothing is
					// restored and the flag is left as is.
					foreach (var o in StoreInfo.CurrencyPacks) {
						if (o.ItemId == productId) {
							if (o.CurrencyAmount == diff) {
								RestoreProduct(productId, currentBalance, LoadPaymentKey());
							} else {
								Common.Debug.LogErrorFormat("Balance gap isn't same as amount of saved productID: gap:{0} productId:{1}", diff, productId);
								controller_.SetBuyingFlag(0);
							}
							break;
						}
					}			
				} else if (currentBalance == saveBalance) {
					controller_.MC.ShowUIGuard(true);
					controller_.StartCoroutine(CheckBalanceAwait());
				} else {
					controller_.SetBuyingFlag(0);
				}
			}
			 else {
				UpdateList();
			}
		}
		
		/// <summary>
		/// Waits 30 end-of-frame yields to give the balance time to change, then checks again; if
		/// the balance is still unchanged, the purchase is treated as canceled. If it changed
		/// during the wait, nothing is done here.
		/// </summary>
		protected IEnumerator CheckBalanceAwait()
		{
			for (int i = 0; i < 30; i++) {
				yield return new WaitForEndOfFrame();
			}
			int saveBalance = LoadBalance();
			int currentBalance = GetCurrentBalance();
			if (saveBalance == currentBalance) {
				controller_.MC.ShowUIGuard(false);
				// The dialog is deferred through the flag and shown by Update.
				showOkDialog = true;
				okDialogTitle = "Information";
				okDialogMsg = LocalizeManager.GetLocalizeString("SysMsg_CrystalShop_Canceled");
				controller_.SetBuyingFlag(0);
			}
		}
		
		public virtual void onMarketItemsRefreshFailed(string message)
		{
			Common.Debug.Log("onMarketItemsRefreshFailed: " + message);
			controller_.MC.ShowUIGuard(false);
			// Retry lowers nothing and requests the refresh again behind the guard; Cancel leaves
			// the guard down and no refresh pending.
			controller_.MC.ShowYesNoDialog("Error", LocalizeManager.GetLocalizeString("SysMsg_CrystalShop_Faild"), "Retry", "Cancel", obj => {
				if (obj.Result == YesNoDialogController.ResultType.Yes) {
					controller_.MC.ShowUIGuard(true);
	   				SoomlaStore.RefreshMarketItemsDetails();
				}
			});
		}
		
		/// <summary>
		/// The receipt is written to disk before the server commit, so if the commit does not
		/// finish, CheckRemainingReceipt finds the file on the next refresh and commits it again.
		/// The payment key is read only on the restore path, which runs only when no receipt file
		/// exists.
		/// </summary>
		public virtual void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
		{
			string json = JsonMapper.ToJson(extra);
			Common.Debug.LogFormat("onMarketPurchase : PVI:{0} payload:{1} JSON:{2}", pvi.Name, payload, json);
			
			SaveReceipt(new ReceiptData(pvi.ItemId, json));
			DeletePaymentKey();
			CommitProduct(pvi.ItemId, json);
		}
		
		/// <summary>
		/// Removes any old receipt and saves the balance and product ID at this moment;
		/// CheckRemainingReceipt compares against this saved balance.
		/// </summary>
		public virtual void onMarketPurchaseStarted(PurchasableVirtualItem pvi)
		{
			DeleteReceipt();
			SavePurchaseStartedInfo(pvi.ItemId);
			controller_.SetBuyingFlag(1);
		}
		
		public virtual void onMarketPurchaseCancelled(PurchasableVirtualItem pvi)
		{
			DeleteReceipt();
			controller_.SetBuyingFlag(0);
			controller_.MC.ShowUIGuard(false);
			controller_.MC.ShowOKDialog("Information", LocalizeManager.GetLocalizeString("SysMsg_CrystalShop_Canceled"), "OK", null);
		}
		
		/// <summary>
		/// Same clean-up as a cancel, but with no dialog.
		/// </summary>
		public virtual void onMarketPurchaseDeferred(PurchasableVirtualItem pvi, string payload)
		{
			DeleteReceipt();
			controller_.SetBuyingFlag(0);
			controller_.MC.ShowUIGuard(false);
		}
		
		/// <summary>
		/// Writes "productId:json" encrypted with the user ID as key, creating the directory first
		/// if needed; the file is replaced, not appended.
		/// </summary>
		protected void SaveReceipt(ReceiptData receipt)
		{
			string dir = Path.GetDirectoryName(ReceiptFilePath);
			if (!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
			string str = receipt.productId + ":" + receipt.json;
			string key = controller_.MC.UserData.UserID.ToString();
			string enc = Util.Crypter.Encrypt(key, str);
			using (StreamWriter writer = new StreamWriter(ReceiptFilePath)) {
				TextWriter tw = TextWriter.Synchronized (writer);
				tw.Write(enc);
				tw.Close();
				Common.Debug.Log("Saved & Encrypt aws object to " + ReceiptFilePath);
			}
		}
		
		/// <summary>
		/// Returns null when there is no file. The text is split at the first ':', so the product
		/// ID must not contain ':' while the JSON may. Example: "pack_a:{\"k\":\"v\"}" gives
		/// productId "pack_a" and json {"k":"v"}.
		/// </summary>
		protected ReceiptData LoadReceipt()
		{
			ReceiptData rec = null;
			if (File.Exists(ReceiptFilePath)) {
				using (StreamReader reader = new StreamReader(ReceiptFilePath)) {
					string enc = reader.ReadToEnd();
					string key = controller_.MC.UserData.UserID.ToString();
					string str = Util.Crypter.Decrypt(key, enc);
					int i = str.IndexOf(':');
					string header = str.Substring(0, i);
					string json = str.Substring (i + 1);
					rec = new ReceiptData(header, json);
					UnityEngine.Debug.LogFormat("LR: P:{0} J:{1}", rec.productId, rec.json);
				}
			}
			return rec;
		}
		
		protected void DeleteReceipt()
		{
			File.Delete(ReceiptFilePath);
		}
		
		/// <summary>
		/// Returns the same value as File.Exists on the receipt path.
		/// </summary>
		protected bool ExistsReceipt()
		{
			bool result = true;
			return (File.Exists(ReceiptFilePath) == result);
		}
		
		protected void SavePaymentKey(string key)
		{
			PlayerPrefs.SetString("AppStore_PaymentKey", key);
			PlayerPrefs.Save();
		}
		
		protected string LoadPaymentKey()
		{
			return PlayerPrefs.GetString("AppStore_PaymentKey", string.Empty);
		}
		
		/// <summary>
		/// Writes an empty string instead of removing the entry, so LoadPaymentKey returns empty
		/// whether or not a key was ever saved.
		/// </summary>
		protected void DeletePaymentKey()
		{
			PlayerPrefs.SetString("AppStore_PaymentKey", string.Empty);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Saves the crystal balance before the purchase; LoadBalance returns 0 if nothing was
		/// saved.
		/// </summary>
		protected void SavePurchaseStartedInfo(string productId)
		{
			PlayerPrefs.SetInt("CrystalBalance_PurchaseStarted", StoreInventory.GetItemBalance("currency_crystal"));
			PlayerPrefs.SetString("ProductID_PurchaseStarted", productId);
			PlayerPrefs.Save();
		}
		
		protected int LoadBalance()
		{
			return PlayerPrefs.GetInt("CrystalBalance_PurchaseStarted", 0);
		}
		
		protected string LoadProductID()
		{
			return PlayerPrefs.GetString("ProductID_PurchaseStarted", string.Empty);
		}
		
		protected int GetCurrentBalance()
		{
			return StoreInventory.GetItemBalance("currency_crystal");
		}
		
		/// <summary>
		/// LitJson serializes this as {"UserID":n}, the body of the shop list request.
		/// </summary>
		private class ShopListRequestData
		{
			public int UserID;
		}
		
		//
		//  Network
		//
		protected void PrepareProduct(string productId, int balance)
		{
			Network.ShopProductPrepare.Request(controller_.MC.UserData, productId, balance);
			Network.ShopProductPrepare.Instance.AttachResultEvent((sender) => {
				Data.ShopPrepareData data = new Data.ShopPrepareData();
				Data.AwsJsonSerializer.Serialize(sender.result, data);
				
				SavePaymentKey(data.PaymentKey);
			
				BuySoomlaProduct(productId);
			});
			Network.ShopProductPrepare.Instance.AttachErrorEvent((sender) => {
				string msg = Network.ShopProductPrepare.ErrorMsg;
				controller_.MC.ShowUIGuard(false);
				OKDialogController okController = controller_.MC.ShowOKDialog("Error", msg, "OK", null);
				okController.AttachOKEvent(delegate(OKDialogController sender2) {
					if (sender.IsRetriable) {
						controller_.MC.ShowUIGuard(true);
						PrepareProduct(productId, balance);
					}
				});
			});
		
		}
		
		/// <summary>
		/// Sends the product ID and receipt JSON. On success it updates login data, lists the
		/// gifted items in a deferred "Receipt" dialog, clears the buying flag, deletes the
		/// receipt, reports the sale to analytics and refreshes the list. On error the receipt file
		/// is kept: a retriable error commits the same receipt again, and otherwise the controller
		/// rebuilds.
		/// </summary>
		protected void CommitProduct(string productId, string json)
		{
			Common.Debug.Log("Commit:" + productId);
			Network.ShopProductBuy.Request(controller_.MC.UserData, productId, json);
			Network.ShopProductBuy.Instance.AttachResultEvent((sender) => {
				Data.UserLoginData data = new Data.UserLoginData();
				Data.AwsJsonSerializer.Serialize(sender.result, data);
				
				controller_.MC.UpdateLoginData(data);
			
				string str = string.Empty;
				Data.PresentItem pi = data.PresentItem;
				foreach (var item in pi.Items) {
					str += item.ToString() + "\n";
				}
				controller_.MC.ShowUIGuard(false);
				showOkDialog = true;
				okDialogTitle = "Receipt";
				okDialogMsg = str;
				
				controller_.SetBuyingFlag(0);
				DeleteReceipt();
				
				VirtualCurrencyPack pack = GetVPC(productId);
				string price = pack.PurchaseType.GetPrice();
				// The store price string is parsed as a float and sent as a decimal under the
				// fixed currency "JPY"; for example, "120" is sent as 120.
				float fPrice = float.Parse(price);
				AnalyticsTracker.Transaction(productId, pack.Name, (decimal)fPrice, "JPY");
				
				UpdateList();
			});
			Network.ShopProductBuy.Instance.AttachErrorEvent((sender) => {
				string msg = Network.ShopProductBuy.ErrorMsg;
				controller_.MC.ShowUIGuard(false);
				OKDialogController okController = controller_.MC.ShowOKDialog("Error", msg, "OK", null);
				okController.AttachOKEvent(delegate(OKDialogController sender2) {
					if (sender.IsRetriable) {
						controller_.MC.ShowUIGuard(true);
						CommitProduct(productId, json);
					} else {
						controller_.Rebuild();
					}
				});
			});
		}
		
		/// <summary>
		/// Asks the server for the product list and keeps only market items whose ID appears there,
		/// in market order, taking the price from the market item and the other fields from the
		/// server.
		/// </summary>
		public void UpdateList()
		{
			ShopListRequestData data = new ShopListRequestData();
			data.UserID = controller_.MC.UserData.UserID;
			string json = JsonMapper.ToJson(data);
			Common.Debug.Log("UpdateList");
			Network.NetworkRequest.Request(controller_.MC.UserData.UserID, Define.ShopListURL, json);
			Network.NetworkRequest.Instance.AttachResultEvent((sender) => {
				Data.ShopData shop = new Data.ShopData();
				Data.AwsJsonSerializer.Serialize(sender.result, shop);
				
				List<ShopItem> tempItems = new List<ShopItem>();
				// Copies the items before clearing shopItems; items missing from the server list
				// are dropped.
				tempItems.AddRange(shopItems);
				shopItems.Clear();
				Common.Debug.Log("UpdateList:tempItems:" + tempItems.Count.ToString());
				foreach (var i in tempItems) {
					foreach (var j in shop.ProductList.Items) {
						if (i.productId == j.ProductID) {
							ShopItem item = null;
							// An empty Name falls back to the Name_ja and Bonus_ja fields.
							if (j.Name == string.Empty) {
								item = new ShopItem(j.Name_ja, i.price.ToString(), i.productId);
								item.bonus = j.Bonus_ja;
							} else {
								item = new ShopItem(j.Name, i.price.ToString(), i.productId);
								item.bonus = j.Bonus;
							}
							item.sortId = j.SortID;
							item.panelType = j.PanelType;
							item.descEx = j.DescEx;
							item.limit = j.AvailabilityHours;
							shopItems.Add(item);
							break;
						}
					}
				}
				Common.Debug.Log("UpdateList:shopItems:" + shopItems.Count.ToString());
				controller_.Rebuild();
				
				controller_.MC.ShowUIGuard(false);
			});
			Network.NetworkRequest.Instance.AttachErrorEvent((sender) => {
				controller_.MC.ShowUIGuard(false);
				controller_.MC.ShowOKDialog("Error", sender.error, "OK", null);
				// With no pending receipt or purchase in progress, CheckRemainingReceipt calls
				// UpdateList again.
				CheckRemainingReceipt();
			});
		}
		
		/// <summary>
		/// Sends the product ID, the current balance and the payment key saved during prepare.
		/// Success is handled like a commit, except there is no list refresh or analytics and the
		/// payment key is also cleared; a retriable error repeats the call with the same arguments.
		/// </summary>
		protected void RestoreProduct(string productId, int balance, string key)
		{
			controller_.MC.ShowUIGuard(true);
			Network.ShopProductRestore.Request(controller_.MC.UserData, productId, balance, key);
			Network.ShopProductRestore.Instance.AttachResultEvent((sender) => {
				Data.UserLoginData data = new Data.UserLoginData();
				Data.AwsJsonSerializer.Serialize(sender.result, data);
				
				controller_.MC.UpdateLoginData(data);
			
				string str = string.Empty;
				Data.PresentItem pi = data.PresentItem;
				foreach (var item in pi.Items) {
					str += item.ToString() + "\n";
				}
				controller_.MC.ShowUIGuard(false);
				showOkDialog = true;
				okDialogTitle = "Receipt";
				okDialogMsg = str;
				
				controller_.SetBuyingFlag(0);
				DeleteReceipt();
				DeletePaymentKey();
			});
			Network.ShopProductRestore.Instance.AttachErrorEvent((sender) => {
				string msg = Network.ShopProductRestore.ErrorMsg;
				controller_.MC.ShowUIGuard(false);
				OKDialogController okController = controller_.MC.ShowOKDialog("Error", msg, "OK", null);
				okController.AttachOKEvent(delegate(OKDialogController sender2) {
					if (sender.IsRetriable) {
						controller_.MC.ShowUIGuard(true);
						RestoreProduct(productId, balance, key);
					}
				});
			});
		}
		
		//
		//  Soomla Callbacks
		//
		public virtual void onBillingSupported()
		{
		}
		
		/// <summary>
		/// Lowers the guard and shows the not-available message.
		/// </summary>
		public virtual void onBillingNotSupported()
		{
			controller_.MC.ShowUIGuard(false);
			controller_.MC.ShowOKDialog("Error", LocalizeManager.GetLocalizeString("SysMsg_CrystalShop_NotAvailable"), "OK", null);
		}
		
		public virtual void onCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded)
		{
			Common.Debug.LogFormat("onCurrencyBalanceChanged : VC:{0} B:{1} A:{2}", virtualCurrency.Name, balance, amountAdded);
		}
		
		public virtual void onRestoreTransactionsStarted()
		{
			Common.Debug.LogFormat ("onRestoreTransactionsStarted");
		}
		
		public virtual void onRestoreTransactionsFinished(bool success)
		{
			Common.Debug.LogFormat ("onRestoreTransactionsFinished : {0}", success);
		}
		
		public virtual void onVerificationStarted(PurchasableVirtualItem pvi)
		{
			Common.Debug.LogFormat ("onVerificationStarted : PVI:{0}", pvi.Name);
		}
		
		/// <summary>
		/// Sets the same Initialized flag as Init, here once the store reports it is ready.
		/// </summary>
		public virtual void onSoomlaStoreInitialized()
        {
			Initialized = true;
		}
	}
}
