/*
 * Shows one earned achievement: OnLoad plays a sound, writes the achievement's title and its
 * description with rewards into the dialog parameter, lets the base render them, then sets the
 * medal sprite.
 */
using Common;
using UnityEngine;

namespace Menu
{
	public class AchievementDialogParameter : DialogAnimatedParameter
	{
		public Table.AchieveTable AchievementInfo;

		public AchievementDialogParameter():
			base()
		{}

		public AchievementDialogParameter(string title, string content):
			base(title, content)
		{}
	}
	
	public class AchievementDialogController : DialogAnimatedController
	{
		public UISprite medalSprite;
		
		private AchievementDialogParameter _achieveParam;
		
		public AchievementDialogController():
			base()
		{}
		
		protected override void OnLoad()
		{
			_achieveParam = parameter as AchievementDialogParameter;
			
			Table.AchieveTable achieve = _achieveParam.AchievementInfo;
			Sound.SoundManager.PlaySE("JN_Item_Short");
			
			// These are filled in before base.OnLoad so the base sees the formatted text; the
			// title is wrapped in an NGUI colour tag.
			_achieveParam.Title = string.Format("称号 [c42323]{0}[-]", achieve.Title);
			_achieveParam.Content = string.Format("「{0}」を達成!\n報酬:{1}", achieve.Desc, Util.Presents.ToString(achieve.Presents));
			
			base.OnLoad();
			
			if(medalSprite != null) {
				medalSprite.spriteName = achieve.Medal + "Medal";
			}
		}
	};
}
