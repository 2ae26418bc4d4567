using System.Reflection;

namespace Data
{
	/// <summary>
	/// 商品の表示枠 (CrystalShopController.iapItemPrefabs の番号)
	/// </summary>
	public enum PanelType
	{
		Normal,
	}

	/// <summary>
	/// クリスタルショップの商品一覧 (/shop/list)
	/// </summary>
	public class ShopData : AwsObject<ShopData>
	{
		public ShopData() : base(null, null)
		{
		}

		public ShopData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public ProductList ProductList { get; private set; }
	}

	/// <summary>
	/// 購入準備の結果 (/shop/product/prepare)
	/// </summary>
	public class ShopPrepareData : AwsObject<ShopPrepareData>
	{
		public ShopPrepareData() : base(null, null)
		{
		}

		public ShopPrepareData(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}

		public string PaymentKey { get; private set; }
	}

	public class ProductList : AwsArray<ProductList, Product>
	{
		public ProductList(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	/// <summary>
	/// ユーザーに今出ている期間限定の商品
	/// </summary>
	public class Products : AwsArray<Products, Product>
	{
		public Products(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
		}
	}

	public class Product : AwsObject<Product>
	{
		public Product() : base(null, null)
		{
			Init();
		}

		public Product(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
		{
			Init();
		}

		public string ProductID { get; private set; }
		public string Name { get; private set; }
		public string Name_ja { get; private set; }
		public string Bonus { get; private set; }
		public string Bonus_ja { get; private set; }
		public string DescEx { get; private set; }
		public int SortID { get; private set; }
		/// <summary>
		/// 販売時間 (ユーザー作成からの時間、0は無期限)
		/// </summary>
		public int AvailabilityHours { get; private set; }
		public PanelType PanelType { get; private set; }

		protected void Init()
		{
			ProductID = string.Empty;
			Name = string.Empty;
			Name_ja = string.Empty;
			Bonus = string.Empty;
			Bonus_ja = string.Empty;
			DescEx = string.Empty;
		}
	}
}
