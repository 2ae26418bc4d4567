// Stand-in for Soomla Store's billing (SoomlaStore, StoreEvents, StoreInfo, StoreInventory): no payment is ever taken; a purchase answers cancelled.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
	public class StoreEvents : MonoBehaviour
	{
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static Action OnBillingSupported;
		public static Action OnBillingNotSupported;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
		public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static Action<PurchasableVirtualItem, string> OnMarketPurchaseDeferred;
		public static Action OnRestoreTransactionsStarted;
		public static Action<bool> OnRestoreTransactionsFinished;
		public static Action OnSoomlaStoreInitialized;
		public static Action<int> OnUnexpectedStoreError;
		public static Action<PurchasableVirtualItem> OnVerificationStarted;
		public static Action OnMarketItemsRefreshStarted;
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished;
		public static Action<string> OnMarketItemsRefreshFailed;

		static StoreEvents runner;

		// ストアの応答は次のフレーム以降に, 順に届ける.
		internal static void Later(params Action[] steps)
		{
			if (runner == null)
			{
				runner = new GameObject("StoreEvents").AddComponent<StoreEvents>();
				DontDestroyOnLoad(runner.gameObject);
			}
			runner.StartCoroutine(Run(steps));
		}

		static IEnumerator Run(Action[] steps)
		{
			foreach (Action step in steps)
			{
				yield return null;
				step();
			}
		}
	}

	public static class SoomlaStore
	{
		public static bool Initialized { get; private set; }

		// テスト用: true のときだけ購入が支払い済みになる (既定は false = キャンセル). ゲームもホストも設定しない.
		public static bool TestPurchasePaid = false;

		static int orderCount;

		public static void Initialize(IStoreAssets assets)
		{
			StoreInfo.Currencies = new List<VirtualCurrency>(assets.GetCurrencies());
			StoreInfo.CurrencyPacks = new List<VirtualCurrencyPack>(assets.GetCurrencyPacks());
			Initialized = true;
			StoreEvents.Later(
				() => StoreEvents.OnBillingSupported?.Invoke(),
				() => StoreEvents.OnSoomlaStoreInitialized?.Invoke());
			RefreshMarketItemsDetails();
		}

		// マーケットの商品情報: 登録された商品の ID, 価格, 名前.
		public static void RefreshMarketItemsDetails()
		{
			StoreEvents.Later(
				() => StoreEvents.OnMarketItemsRefreshStarted?.Invoke(),
				() =>
				{
					List<MarketItem> items = new List<MarketItem>();
					foreach (VirtualCurrencyPack pack in StoreInfo.CurrencyPacks)
					{
						PurchaseWithMarket market = pack.PurchaseType as PurchaseWithMarket;
						if (market != null)
						{
							market.MarketItem.MarketTitle = pack.Name;
							items.Add(market.MarketItem);
						}
					}
					StoreEvents.OnMarketItemsRefreshFinished?.Invoke(items);
				});
		}

		internal static void BuyMarketItem(PurchasableVirtualItem item, string payload)
		{
			StoreEvents.Later(
				() => StoreEvents.OnMarketPurchaseStarted?.Invoke(item),
				() =>
				{
					if (!TestPurchasePaid)
					{
						StoreEvents.OnMarketPurchaseCancelled?.Invoke(item);
						return;
					}
					orderCount++;
					Dictionary<string, string> extra = new Dictionary<string, string>
					{
						{ "orderId", "TEST." + orderCount },
						{ "productId", ((PurchaseWithMarket)item.PurchaseType).MarketItem.ProductId },
						{ "developerPayload", payload },
					};
					StoreEvents.OnMarketPurchase?.Invoke(item, payload, extra);
					VirtualCurrencyPack pack = item as VirtualCurrencyPack;
					if (pack != null)
					{
						int balance = StoreInventory.Give(pack.CurrencyItemId, pack.CurrencyAmount);
						StoreEvents.OnCurrencyBalanceChanged?.Invoke(StoreInfo.Currencies.Find(c => c.ItemId == pack.CurrencyItemId), balance, pack.CurrencyAmount);
					}
				});
		}
	}

	public static class StoreInfo
	{
		public static List<VirtualCurrencyPack> CurrencyPacks = new List<VirtualCurrencyPack>();
		internal static List<VirtualCurrency> Currencies = new List<VirtualCurrency>();
	}

	public static class StoreInventory
	{
		static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

		public static int GetItemBalance(string itemId)
		{
			int balance;
			return balances.TryGetValue(itemId, out balance) ? balance : 0;
		}

		internal static int Give(string itemId, int amount)
		{
			balances[itemId] = GetItemBalance(itemId) + amount;
			return balances[itemId];
		}
	}
}
