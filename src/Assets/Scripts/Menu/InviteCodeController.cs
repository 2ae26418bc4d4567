/*
 * Shows the user's search ID, wrapped in corner brackets, as the invite code.
 */
using UnityEngine;

namespace Menu
{
	public class InvideCodeController: SubMenuController
	{
		public UILabel codeLable;

		public override void Init(SubMenuParam param)
		{
			codeLable.text = string.Format("「{0}」", menuController.UserData.SearchID);
		}
	}
}
