/*
 * A sub-menu whose OK button returns to the map menu.
 */
using UnityEngine;

namespace Menu
{
	public class ComingSoon : SubMenuController {

		void Start () {
		}
		
		void Update () {
		}
		
		public void OnPressOK()
		{
			menuController.ShowMapMenu();
		}
	}
}
