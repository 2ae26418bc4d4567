/*
 * Subclass of SoomlaCrystalShopImpl whose constructor only passes the controller to its base.
 */
using UnityEngine;

using Data;
using Network;

namespace Menu
{
	public class AppStoreCrystalShopImpl : SoomlaCrystalShopImpl
	{
		public AppStoreCrystalShopImpl( CrystalShopController controller ) : base( controller )
		{
		}
	}
}
