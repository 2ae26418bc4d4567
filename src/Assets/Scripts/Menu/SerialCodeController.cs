/*
 * Redeems serial and invite codes. Each handler sends the input text through a User request. On
 * success it deserializes the returned login data, updates the menu, and shows the localized
 * success message followed by the present item. On error it shows the localized failure text plus
 * the server error. Init ignores its param, and no UI guard is shown while the request is pending.
 */
using System;
using UnityEngine;

using LitJson;
using Data;
using Network;
using Table;


namespace Menu
{
	public class SerialCodeController : SubMenuController {
		public UIInput serialCodeInput;
		public UIInput inviteCodeInput;

		public override void Init( SubMenuParam param )
		{
		}
		
		public void OnEnterSerialCode() {
			string shareCode		= serialCodeInput.value;
			// The input text is sent as it is, with no trimming or empty check.
			User.SerialCodeRequest( menuController.UserData, shareCode );
			User.Instance.AttachResultEvent( delegate( NetworkController<User> sender ) {
				UserLoginData newLoginData	= new UserLoginData( null, null );
				AwsJsonSerializer.Serialize( sender.result, newLoginData );
				menuController.UpdateLoginData( newLoginData );
				string msg				= Common.LocalizeManager.GetLocalizeString( "SysMsg_SerialCode_Success" );
				msg						+= Environment.NewLine + Environment.NewLine;
				// The present item's ToString text is appended after a blank line.
				msg						+= newLoginData.PresentItem.ToString();
				menuController.ShowOKDialog( "Information", msg, "OK", null );
			} );
			User.Instance.AttachErrorEvent( delegate( NetworkController<User> sender ) {
				menuController.ShowOKDialog( "Error", Common.LocalizeManager.GetLocalizeString( "SysMsg_SerialCode_Failed" ) + Environment.NewLine + sender.error, "OK", null );
			} );
		}

		public void OnEnterInviteCode() {
			string shareCode		= inviteCodeInput.value;
			// Same flow as the serial code, using the invite request and the invite message keys.
			User.InviteCodeRequest( menuController.UserData, shareCode );
			User.Instance.AttachResultEvent( delegate( NetworkController<User> sender ) {
				UserLoginData newLoginData	= new UserLoginData( null, null );
				AwsJsonSerializer.Serialize( sender.result, newLoginData );
				menuController.UpdateLoginData( newLoginData );
				string msg				= Common.LocalizeManager.GetLocalizeString( "SysMsg_InviteCode_Success" );
				msg						+= Environment.NewLine + Environment.NewLine;
				msg						+= newLoginData.PresentItem.ToString();
				menuController.ShowOKDialog( "Information", msg, "OK", null );
			} );
			User.Instance.AttachErrorEvent( delegate( NetworkController<User> sender ) {
				menuController.ShowOKDialog( "Error", Common.LocalizeManager.GetLocalizeString( "SysMsg_InviteCode_Failed" ) + Environment.NewLine + sender.error, "OK", null );
			} );
		}
	}
}
