/*
 * Shows the notice for newly earned achievements: SetAchievements picks the rarest medal among
 * them for the badge and the title, and builds a body that either announces one new achievement or
 * counts the others. OnCloseDialog then blanks the labels and starts the base close.
 */
using Common;
using UnityEngine;

namespace Menu
{
	public class AchieveNotifyDialogController : DialogController
	{
		public UISprite badgeSprite;
		
		public AchieveNotifyDialogController()
			: base()
		{
		}

		public enum MedalType
		{
			None = 0,
			Bronze,
			Silver,
			Gold,
			Sapphire,
			Platinum,
		}

		public void SetAchievements(Table.AchieveTable[] achievements)
		{
			// 複数取得している場合は一番レアリティの高い勲章にする
			int rarity = -1;
			Table.AchieveTable selected = null;
			string[] names = System.Enum.GetNames(typeof(MedalType));
			// Rarity is the index of the medal name in MedalType, and a name that matches none
			// scores 0, like None; the strict comparison keeps the first of equal medals, so for
			// Bronze, Gold, Silver the Gold entry wins with 3.
			foreach(Table.AchieveTable achieve in achievements) {
				int r = 0;
				for(int i = 0; i < names.Length; i++) {
					if(achieve.Medal.Equals(names[i])) {
						r = i;
					}
				}
				if(r > rarity) {
					selected = achieve;
					rarity = r;
				}
			}

			this.badgeSprite.spriteName = "medal-large-" + selected.Medal.ToLower();
			titleLabel.text = string.Format(LocalizeManager.GetLocalizeString("SysMsg_AchieveNotify_Get"), selected.Title);

			string contentText = string.Empty;
			if(achievements.Length == 1) {
				contentText += LocalizeManager.GetLocalizeString("SysMsg_AchieveNotify_New");
			} else {
				contentText += string.Format(LocalizeManager.GetLocalizeString("SysMsg_AchieveNotify_Other"), (achievements.Length - 1));
			}
			contentText += LocalizeManager.GetLocalizeString("SysMsg_AchieveNotify_Present");
			contentLabel.text = contentText;
		}
		
		public virtual void OnCloseDialog()
		{
			titleLabel.text = string.Empty;
			contentLabel.text = string.Empty;
			Close(string.Empty);
		}
	};
}
