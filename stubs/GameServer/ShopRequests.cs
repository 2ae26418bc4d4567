// Part of the stand-in of the game's server: the shop family (/shop/*): the crystal packs of the game's CrystalShopAssets, store receipts, the special products.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Data;
using Soomla.Store;
using Table;

namespace GameServer
{
	public static class ShopRequests
	{
		public const int OfferHours = 48;		// cry102, "初回48時間限定": on sale this long from the account's creation

		public static void Register(Dictionary<string, Func<Call, string>> routes)
		{
			routes["/shop/list"] = List;
			routes["/shop/product/prepare"] = Prepare;
			routes["/shop/product/buy"] = Buy;
			routes["/shop/product/restore"] = Restore;
			routes["/shop/special/buy"] = SpecialBuy;
		}

		/// <summary>The crystal pack of a product ID (Menu.CrystalShopAssets); "First Only" packs are sold once per user.</summary>
		static VirtualCurrencyPack Pack(Account account, string productId)
		{
			foreach (VirtualCurrencyPack pack in new Menu.CrystalShopAssets().GetCurrencyPacks())
			{
				if (pack.ItemId == productId && !(pack.Name.StartsWith("First Only") && account.Orders.Contains(productId)))
				{
					return pack;
				}
			}
			throw new ServerError(404, "No product " + productId);
		}

		// {UserID} -> ShopData {ProductList}.
		static string List(Call call)
		{
			ShopData shop = new ShopData();
			ProductList list = Aws.Child<ProductList>(shop, "ProductList");
			VirtualCurrencyPack[] packs = new Menu.CrystalShopAssets().GetCurrencyPacks();
			for (int i = 0; i < packs.Length; i++)
			{
				if (packs[i].Name.StartsWith("First Only") && call.Account.Orders.Contains(packs[i].ItemId))
				{
					continue;
				}
				Product product = new Product();
				Aws.Set(product, "ProductID", packs[i].ItemId);
				Aws.Set(product, "Name", packs[i].Name);
				Aws.Set(product, "Name_ja", packs[i].Description);
				Aws.Set(product, "SortID", i);
				if (packs[i].ItemId == "cry102")
				{
					Aws.Set(product, "AvailabilityHours", OfferHours);
				}
				list.items.Add(product);
			}
			return Aws.Json(shop);
		}

		/// <summary>UserData.Products: the first-purchase offers the user may still buy (cry101; cry102 for OfferHours).</summary>
		public static void SetOffers(UserLoginData user, Account account)
		{
			Products offers = new Products(null, null);
			foreach (string productId in new string[] { "cry101", "cry102" })
			{
				if (!account.Orders.Contains(productId))
				{
					Product product = new Product();
					Aws.Set(product, "ProductID", productId);
					Aws.Set(product, "AvailabilityHours", productId == "cry102" ? OfferHours : 0);
					offers.items.Add(product);
				}
			}
			Aws.SetRaw(user.UserData, "Products", offers);
		}

		// {UserID, ProductID, CurrentBalance} -> ShopPrepareData {PaymentKey}: the key a restore proves the payment with.
		static string Prepare(Call call)
		{
			Account account = call.Account;
			Pack(account, call.Str("ProductID"));
			account.PaymentProduct = call.Str("ProductID");
			account.PaymentKey = Util.Digest.GetSHA256(call.UserID + call.Str("ProductID") + Aws.Now()).Substring(0, 32);
			call.Save();
			ShopPrepareData prepare = new ShopPrepareData();
			Aws.Set(prepare, "PaymentKey", account.PaymentKey);
			return Aws.Json(prepare);
		}

		/// <summary>Gives the pack's crystals once per order and answers UserLoginData with PresentItem.</summary>
		static string Deliver(Call call, VirtualCurrencyPack pack, string orderId)
		{
			if (call.Account.Orders.Contains(orderId))
			{
				throw new ServerError(409, "The order was delivered already");
			}
			call.Account.Orders.Add(orderId);
			call.Account.Orders.Add(pack.ItemId);
			call.Account.PaymentKey = string.Empty;
			SetOffers(call.User, call.Account);
			return UserRequests.Presented(call, "(Crystal:" + pack.CurrencyAmount + ")");
		}

		// {UserID, ProductID, Receipt} -> UserLoginData with PresentItem. The receipt is the store's {orderId, productId, developerPayload = UserID}.
		static string Buy(Call call)
		{
			VirtualCurrencyPack pack = Pack(call.Account, call.Str("ProductID"));
			Call receipt;
			try
			{
				receipt = new Call(call.Path, call.UserID, call.Str("Receipt"));
			}
			catch (ServerError)
			{
				throw new ServerError(402, "Invalid receipt");
			}
			if (receipt.Str("orderId") == string.Empty || receipt.Str("productId") != ((PurchaseWithMarket)pack.PurchaseType).MarketItem.ProductId || receipt.Str("developerPayload") != call.UserID.ToString())
			{
				throw new ServerError(402, "Invalid receipt");
			}
			return Deliver(call, pack, receipt.Str("orderId"));
		}

		// {UserID, ProductID, CurrentBalance, PaymentCode = GetRequestHash(UserID + ProductID, balance + PaymentKey)} -> as /shop/product/buy.
		static string Restore(Call call)
		{
			Account account = call.Account;
			VirtualCurrencyPack pack = Pack(account, call.Str("ProductID"));
			string code = Util.Digest.GetRequestHash(call.UserID + call.Str("ProductID"), call.Str("CurrentBalance") + account.PaymentKey);
			if (account.PaymentKey == string.Empty || account.PaymentProduct != pack.ItemId || call.Str("PaymentCode") != code)
			{
				throw new ServerError(402, "No payment to restore");
			}
			return Deliver(call, pack, "restore:" + account.PaymentKey);
		}

		// {UserID, ProductID, Receipt ""} -> UserLoginData: STA001 full stamina, EPU001 a bigger unit box, CTN001 a battle continued;
		// the price in crystals is the ItemData row's of the product ID.
		static string SpecialBuy(Call call)
		{
			UserData data = call.User.UserData;
			string productId = call.Str("ProductID");
			ItemData item = Tables.Get<ItemData>(TableManager.TableType.ItemData, productId);
			if (item == null || productId != "STA001" && productId != "EPU001" && productId != "CTN001")
			{
				throw new ServerError(404, "No product " + productId);
			}
			Rules.Pay(data, "Crystal", item.Price);
			if (productId == "STA001")
			{
				Aws.Set(data, "Stamina", data.StaminaMax);
				Aws.Set(data, "StaminaUpdateTime", Aws.Now());
			}
			else if (productId == "EPU001")
			{
				Aws.Set(data, "UnitBox", data.UnitBox + Rules.UnitBoxExpand);
			}
			call.Save();
			return Aws.Json(call.User);
		}
	}
}
