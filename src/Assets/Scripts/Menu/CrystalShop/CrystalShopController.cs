/*
 * Drives the crystal purchase menu by choosing one store backend on wake and forwarding lifecycle,
 * purchase and per-frame calls to it. Update polls the backend and calls its Setup after it
 * reports Initialized, until it reports Setuped. Backends signal new item data through Rebuild,
 * which only sets a flag, so the list is rebuilt on the next OnGUI. The rebuild clears the table,
 * sorts the backend's items by sortId and then by the digits of their price, skips expired timed
 * items and adds one prefab per item by panel type. A PlayerPrefs flag marks a purchase in
 * progress, and a static asset class lists the crystal packs for the Soomla store.
 */
using UnityEngine;
using System.Collections.Generic;

using Common;
using Data;

namespace Menu
{
	public class CrystalShopController : SubMenuController
	{
		public UITable uiTable;

		// 課金アイテム
		public GameObject[]	iapItemPrefabs;	

		public GameObject bottomSpacer;

		public GameObject rakutenStoreManagerPrefab;

		/// <summary>
		/// Backend picked in Awake from the build's store type; it stays null for Kindle and for
		/// unknown store types.
		/// </summary>
		protected CrystalShopImplement implement_ = null;

		public MenuController MC { get { return menuController;} }

		/// <summary>
		/// PlayerPrefs key whose nonzero int marks a started purchase; the Rakuten backend sets it
		/// to 1 before a purchase flow and back to 0 once no unconsumed purchase remains.
		/// </summary>
		protected static string BuyingFlagKey = "HasBuyingProduct";
		protected static string StoreErrorMsg = "ストア情報の取得に失敗しました";
		public static bool HasBuyingProduct()
		{ return PlayerPrefs.GetInt(BuyingFlagKey, 0) != 0; }
		/// <summary>
		/// Save writes the flag to disk right away instead of waiting for PlayerPrefs' normal save
		/// on quit.
		/// </summary>
		public void SetBuyingFlag( int val )
		{
			PlayerPrefs.SetInt( BuyingFlagKey, val );
			PlayerPrefs.Save();
		}

		// 広告ボタン
		public GameObject noahOfferButton;

		//----------------------

		protected bool		rebuildUI;
		/// <summary>
		/// Only requests a rebuild, so store and network callbacks can call it; the table work
		/// happens on the next OnGUI.
		/// </summary>
		public void Rebuild()
		{
			rebuildUI = true;
		}

		/// <summary>
		/// Runs before Start, so implement_ is already chosen when Start and Update forward to it.
		/// </summary>
		public void Awake()
		{
			switch (Common.Define.Store)
			{
				case Define.StoreType.AppStore:
					implement_ = new AppStoreCrystalShopImpl(this);
					break;
				case Define.StoreType.GooglePlay:
					implement_ = new GooglePlayCrystalShopImpl(this);
					break;
				case Define.StoreType.Kindle:
					break;
				case Define.StoreType.Rakuten:
					implement_ = new RakutenCrystalShopImpl(this);
					break;
				default:
					Common.Debug.LogError("Unknown store type");
					break;
			}

		}

		public void Start()
		{
			implement_.Start();
		}

		public override void Init(SubMenuParam param)
		{
			implement_.Init();
		}

		//---------------------

		public GameObject InstantiateStorePrefab()
		{
			// Only the Rakuten build creates a store manager from a prefab; every other store type
			// returns null.
			switch (Common.Define.Store)
			{
				case Define.StoreType.AppStore:
					break;
				case Define.StoreType.GooglePlay:
					break;
				case Define.StoreType.Kindle:
					break;
				case Define.StoreType.Rakuten:
					return GameObject.Instantiate(rakutenStoreManagerPrefab);
				default:
					Common.Debug.LogError("Unknown store type");
					break;
			}
			return null;

		}

		//---------------------
		private void Update()
		{
			// The Rakuten backend sets Setuped inside Setup, so Setup runs once and later frames
			// only forward Update.
			if( implement_.Initialized && !implement_.Setuped )
			{
				implement_.Setup();
			}

			implement_.Update();
		}

		//------------------------------------
		public void ShowError(string msg, System.Action callback)
		{
			// Lowers the input guard so the dialog can be tapped; the callback runs after OK, may
			// be null, and the Rakuten backend uses it to retry a failed step.
			MC.ShowUIGuard(false);
			MC.ShowOKDialog("Error", msg, "OK",
							(OKDialogController obj) => { if (callback != null) callback(); });
		}

		//------------------------
		public void BuyProduct(string productId)
		{
			implement_.BuyProduct(productId);
		}

		private void OnGUI()
		{
			// The flag is cleared after rebuilding, so several Rebuild calls before the next OnGUI
			// produce a single rebuild.
			if( rebuildUI ){
				RebuildUI();
				rebuildUI = false;
			}
		}

		//------------
		protected void RebuildUI()
		{
			//サブを消す
			for (int i = 0; i < uiTable.transform.childCount; i++)
			{
				// Destroy is deferred to the end of the frame, so childCount stays fixed and
				// indexing by i reaches every old child, including the previous bottom spacer.
				var child = uiTable.transform.GetChild(i);
				GameObject.Destroy(child.gameObject);
			}

			// Sort works in place on the list the backend returns; the base GetItems returns its
			// own shopItems, so that order changes too.
			List<CrystalShopImplement.ShopItem> items = implement_.GetItems();
			items.Sort((CrystalShopImplement.ShopItem a, CrystalShopImplement.ShopItem b) => {
				if (a.sortId == b.sortId) {
					// On equal sortId every non-digit is stripped from the price, so a price such
					// as "¥1,200" compares as 1200 against "¥480" as 480; a price with no digits
					// makes int.Parse throw.
					System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]");
					int priceA = int.Parse(regex.Replace(a.price, string.Empty));
					int priceB = int.Parse(regex.Replace(b.price, string.Empty));
					return priceA - priceB;
				}
				// Lower sortId comes first; the ShopItem constructor starts every item at 0.
				return a.sortId - b.sortId;
			});

			foreach (CrystalShopImplement.ShopItem item in items)
			{
				// Items with a limit are hidden once the remaining time computed from the user
				// data is negative; limit 0 means no time limit.
				if( item.limit > 0 && StoreUtil.CalcTimeLimit(menuController.UserData,item.limit) < 0 ) continue;

				// panelType indexes iapItemPrefabs, so the array needs one prefab for each
				// PanelType value in use.
				int panelType = (int)item.panelType;
				GameObject obj = NGUITools.AddChild(uiTable.gameObject, iapItemPrefabs[panelType]);
				ListIAPItemController settle = obj.GetComponent<ListIAPItemController>();
				settle.Init(menuController, this, item.name, item.price, item.productId, item.bonus, item.descEx, item.limit);
			}

			// Added after all items so the spacer ends up last in the table.
			NGUITools.AddChild(uiTable.gameObject, bottomSpacer);

			// Asks the NGUI table to lay out the new children on its next update.
			uiTable.repositionNow = true;

			// 広告表示
			if( noahOfferButton != null )
			{
				noahOfferButton.SetActive(NoahController.IsOfferActivated());
			}
		}


		public void OnPressNoahOffer()
		{
			NoahController.OpenOffer(menuController.UserData.UserID);
		}

	}

	//----------------
	public abstract class CrystalShopImplement
	{
		protected CrystalShopController controller_ = null;
		public CrystalShopImplement(CrystalShopController controller)
		{
			controller_ = controller;
		}

		/// <summary>
		/// Initialized is set by a backend once its store is ready; Setuped once Setup has run,
		/// which ends the controller's Setup calls.
		/// </summary>
		public bool Initialized { get; protected set; }
		public bool Setuped { get; protected set; }

		public abstract void Start();
		public abstract void Init();
		public abstract void Setup();
		public abstract void Update();

		/// <summary>
		/// Backends fill this list; GetItems hands out the same list, not a copy.
		/// </summary>
		protected List<ShopItem> shopItems = new List<ShopItem>();

		public virtual List<ShopItem> GetItems()
		{
			return shopItems;
		}

		public abstract void BuyProduct(string productId);

		//---
		public class ShopItem
		{
			public string name;
			public string price;
			public string productId;
			public string bonus;
			public string descEx;
			public int    limit;
			public int    sortId;
			public PanelType		panelType;
			/// <summary>
			/// Defaults of sortId 0, Normal panel, empty descEx and limit 0 mean a new item sorts
			/// only by price and never expires.
			/// </summary>
			public ShopItem(string n, string p, string id)
			{
				name = n; price = p; productId = id;
				sortId = 0; panelType = PanelType.Normal; descEx = string.Empty; limit = 0;
			}
		}
	}

	//-----------------
	public class CrystalShopAssets : Soomla.Store.IStoreAssets
	{
		public int GetVersion() { return 0; }

		/// <summary>
		/// Every pack below credits this currency id.
		/// </summary>
		public const string CRYSTAL_CURRENCY_ITEM_ID = "currency_crystal";
		public static Soomla.Store.VirtualCurrency CRYSTAL_CURRENCY = new Soomla.Store.VirtualCurrency(
			"Crystals",
			"",
			CRYSTAL_CURRENCY_ITEM_ID
			);

		/// <summary>
		/// Each pack pairs one product id, used for both the pack and its market purchase, with the
		/// crystal count it grants and its market price.
		/// </summary>
		public static Soomla.Store.VirtualCurrencyPack CRYSTAL10_PACK = new Soomla.Store.VirtualCurrencyPack(
			"10 Crystals",
			"クリスタル10個",
			"cry001",
			10,
			CRYSTAL_CURRENCY_ITEM_ID,
			new Soomla.Store.PurchaseWithMarket(
				"cry001",
				120.0)
			);

		public static Soomla.Store.VirtualCurrencyPack CRYSTAL60_PACK = new Soomla.Store.VirtualCurrencyPack(
			"60 Crystals",
			"クリスタル60個",
			"cry002",
			60,
			CRYSTAL_CURRENCY_ITEM_ID,
			new Soomla.Store.PurchaseWithMarket(
				"cry002",
				480.0)
			);

		public static Soomla.Store.VirtualCurrencyPack CRYSTAL210_PACK = new Soomla.Store.VirtualCurrencyPack(
			"210 Crystals",
			"クリスタル210個",
			"cry003",
			210,
			CRYSTAL_CURRENCY_ITEM_ID,
			new Soomla.Store.PurchaseWithMarket(
				"cry003",
				1400.0)
			);

		public static Soomla.Store.VirtualCurrencyPack CRYSTAL500_PACK = new Soomla.Store.VirtualCurrencyPack(
			"500 Crystals",
			"クリスタル500個",
			"cry004",
			500,
			CRYSTAL_CURRENCY_ITEM_ID,
			new Soomla.Store.PurchaseWithMarket(
				"cry004",
				3000.0)
			);

		public static Soomla.Store.VirtualCurrencyPack CRYSTAL880_PACK = new Soomla.Store.VirtualCurrencyPack(
			"880 Crystals",
			"クリスタル880個",
			"cry005",
			880,
			CRYSTAL_CURRENCY_ITEM_ID,
			new Soomla.Store.PurchaseWithMarket(
				"cry005",
				5000.0)
			);

		public static Soomla.Store.VirtualCurrencyPack CRYSTAL1800_PACK = new Soomla.Store.VirtualCurrencyPack(
			"1800 Crystals",
			"クリスタル1800個",
			"cry006",
			1800,
			CRYSTAL_CURRENCY_ITEM_ID,
			new Soomla.Store.PurchaseWithMarket(
				"cry006",
				9800.0)
			);

		/// <summary>
		/// The two first-purchase packs use their own id range; their one-time terms appear only in
		/// the descriptions.
		/// </summary>
		public static Soomla.Store.VirtualCurrencyPack FIRST_CRYSTAL60_PACK = new Soomla.Store.VirtualCurrencyPack(
			"First Only Deal. 60 Crystals.",
			"初回限定クリスタル60個",
			"cry101",
			60,
			CRYSTAL_CURRENCY_ITEM_ID,
			new Soomla.Store.PurchaseWithMarket(
				"cry101",
				120.0)
			);

		public static Soomla.Store.VirtualCurrencyPack FIRST_CRYSTAL1000_PACK = new Soomla.Store.VirtualCurrencyPack(
			"First Only Deal. 1000 Crystals.",
			"初回48時間限定クリスタル1000個",
			"cry102",
			1000,
			CRYSTAL_CURRENCY_ITEM_ID,
			new Soomla.Store.PurchaseWithMarket(
				"cry102",
				3000.0)
			);

		public Soomla.Store.VirtualCurrency[]		GetCurrencies() { return new Soomla.Store.VirtualCurrency[] {CRYSTAL_CURRENCY}; }
		/// <summary>
		/// Lists all eight packs, including both first-purchase packs.
		/// </summary>
		public Soomla.Store.VirtualCurrencyPack[]	GetCurrencyPacks() { return new Soomla.Store.VirtualCurrencyPack[] { CRYSTAL10_PACK, CRYSTAL60_PACK, CRYSTAL210_PACK, CRYSTAL500_PACK, CRYSTAL880_PACK, CRYSTAL1800_PACK, FIRST_CRYSTAL60_PACK, FIRST_CRYSTAL1000_PACK }; }
		public Soomla.Store.VirtualGood[]			GetGoods() { return new Soomla.Store.VirtualGood[] { }; }
		public Soomla.Store.VirtualCategory[]		GetCategories() { return new Soomla.Store.VirtualCategory[] {}; }
	}
}
