/*
 * Google Play shop variant that adds nothing beyond its Soomla-based base class.
 */
using UnityEngine;

namespace Menu
{
	//-----------------
	public class GooglePlayCrystalShopImpl : SoomlaCrystalShopImpl
	{
		public GooglePlayCrystalShopImpl(CrystalShopController controller) : base(controller)
		{
		}
	}

}
