/*
 * Party hub menu whose buttons each forward to a MenuController push method for the formation,
 * power-up, evolution, list, sell, material and item screens. Init ignores its param.
 */
using UnityEngine;

namespace Menu {
	public class PartyMenuController : SubMenuController {

		public override void Init( SubMenuParam param )
		{
		}

		//	編成へ
		public void OnPressFormation()
		{
			// Formation opens in Normal mode with a null second argument.
			menuController.PushUnitFormation( FormationController.FormationType.Normal, null );
		}

		//	強化へ
		public void OnPressPowerUp()
		{
			menuController.PushUnitPowerUp();
		}

		//	進化へ
		public void OnPressEvolution()
		{
			menuController.PushUnitEvolution();
		}

		//	一覧へ
		public void OnPressList()
		{
			menuController.PushUnitList();
		}

		//	売却へ
		public void OnPressSell()
		{
			menuController.PushUnitSell();
		}

		//	素材へ
		public void OnPressMaterial()
		{
			menuController.PushMaterial();
		}

		//	アイテムへ
		public void OnPressItem()
		{
			menuController.PushItem();
		}
	}
}
