/*
 * Lets the user edit their name: Init fills the input with the current name, and ChangeName sends
 * it with UserNameSet. On success with a UserData result the login data is updated and the menu
 * popped; on failure the server error is shown.
 */
using UnityEngine;
using Network;
using Data;

namespace Menu
{
	public class ChangeNameController : SubMenuController
	{
		#region Prefabs
		public UIInput InputName;
		#endregion
		
		public override void Init(SubMenuParam param)
		{
			if (InputName != null) {
				// Sets both the placeholder and the editable value to the current name.
				InputName.defaultText = InputName.value = menuController.LoginData.UserData.UserName;
			}
		}

		public void ChangeName()
		{
			if (InputName == null) {
				return ;
			}

			string name = InputName.value;
			menuController.ShowUIGuard(true);
			// Assigned, not added, so it replaces any handler left by an earlier call; if the
			// result is not UserData, only the guard is removed.
			AutoloadSingleton<UserNameSet>.Instance.onEnd = delegate(NetworkController<UserNameSet> sender) {
				menuController.ShowUIGuard(false);
				if(NetworkController<UserNameSet>.Status == NetworkStatus.Succeeded) {
					UserData d = sender.GetResultObject() as UserData;
					if (d != null) {
						UserLoginData data = new UserLoginData();
						data.UserData = d;
						menuController.UpdateLoginData(data);
						PopMenu();
					}
				} else {
					menuController.ShowOKDialog (string.Empty, UserNameSet.ErrorMsg, "OK");
				}
			};
			UserNameSet.Request(menuController.UserData, name);
		}
	}
}
