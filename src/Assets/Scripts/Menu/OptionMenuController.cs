/*
 * Options screen whose buttons push sub-panels, load other scenes, open a browser, or run server
 * requests behind a confirmation dialog. The screen height preference in PlayerPrefs toggles
 * between 1280 and 640. Init labels the current value, and the change handler saves the new one
 * and reloads Title. The backup key flow reuses a cached key and millisecond expiry from
 * PlayerPrefs while they are valid. Otherwise it fetches a new key, caches it, then shows it. The
 * restore flow requests a user restore and, once the user confirms the success dialog, logs in
 * again and reloads Menu.
 */
using UnityEngine;
using Network;
using LitJson;
using Data;

namespace Menu {
	public class OptionMenuController : SubMenuController {
		public UILabel resolutionLabel;

		public override void Init( SubMenuParam param )
		{
			base.Init( param );

			// A missing preference reads as 1280, so a fresh install shows the low-resolution
			// label; any other stored value shows the high one.
			int Height = PlayerPrefs.GetInt( "ScreenResolutionHeight", 1280 );
			if ( Height == 1280 ) {
				if ( resolutionLabel != null ) {
					resolutionLabel.text	= Common.LocalizeManager.GetLocalizeString( "SysMsg_OptionMenu_ResLow" );
				}
			}
			else if ( resolutionLabel != null )
			{
				resolutionLabel.text	= Common.LocalizeManager.GetLocalizeString( "SysMsg_OptionMenu_ResHigh" );
			}
		}

		//	タイトル画面へ
		public void OnPressGoToTitle()
		{
			// Title receives "Title" as transfer data, while the Credit load below sets none.
			LoadingController.SetTransferData("Title");
			LoadingController.LoadLevel( "Title", true, true, true, 0.5f );
		}

		//	クレジット表示画面へ
		public void OnPressGoToCredit()
		{
			LoadingController.LoadLevel( "Credit", true, true, true, 0.5f );
		}

		//	ユーザー名変更画面へ
		public void OnPressGoSetName()
		{
			menuController.PushPanel( MenuController.UIPanelType.ChangeName, null, false );
		}

		//	フレンドメニュー画面へ
		public void OnPressGoFriendMenu()
		{
			menuController.PushPanel( MenuController.UIPanelType.FriendMenu, null, false );
		}

		//	ゲーム設定画面へ
		public void OnPressGoGameOption()
		{
			menuController.PushPanel( MenuController.UIPanelType.GameOption, null, false );
		}

		// Achievement
		public void OnPressGoAchievement()
		{
			menuController.PushPanel(MenuController.UIPanelType.AchievementList, null, false);
		}

		//	お知らせ一覧画面へ
		public void OnPressGoMessageList()
		{
			menuController.PushPanel( MenuController.UIPanelType.Messages, null, false );
		}

		// ユニット図鑑へ
		public void OnPressGoUnitBook()
		{
			// UnitBook and NewsList get fresh param objects, while the other panels here are
			// pushed with null.
			menuController.PushPanel( MenuController.UIPanelType.UnitBook,new UnitBookParam(), false );
		}

		public void OnPressGoNewsList()
		{
			menuController.PushPanel( MenuController.UIPanelType.NewsList, new ScrollParam(), false );
		}

		//	紹介コード入力
		public void OnPressInvite()
		{
			menuController.PushPanel( MenuController.UIPanelType.InviteCode, null, false );
		}

		//	シリアルコード入力
		public void OnPressSerialCode()
		{
			menuController.PushPanel( MenuController.UIPanelType.SerialCode, null, false );
		}

		//	利用規約
		public void OnPressAgreement()
		{
			menuController.ShowYesNoDialog(
				"Information",
				Common.LocalizeManager.GetLocalizeString("SysMsg_OptionMenu_Terms"),
				Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"),
				Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"),
				delegate(YesNoDialogController inObj)
				{
					// The browser opens only on Yes.
					if (inObj.Result == YesNoDialogController.ResultType.Yes)
					{
						Application.OpenURL("http://www.game-site.example/terms/");
					}
				}
			);
		}

		//	引き継ぎキー発行画面へ
		public void OnPressBackup()
		{
			menuController.ShowYesNoDialog(
				"Information",
				Common.LocalizeManager.GetLocalizeString("SysMsg_OptionMenu_Mig"),
				Common.LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"),
				Common.LocalizeManager.GetLocalizeString("SysMsg_Common_No"),
				delegate(YesNoDialogController obj) {
					if(obj.Result == YesNoDialogController.ResultType.Yes) {
						// The cached key and expiry are stored as strings. The expiry is parsed as
						// Unix milliseconds and stays 0 when it is missing or unparseable.
						string localCode			= PlayerPrefs.GetString( "BackupKey_LocalCache", string.Empty );
						string localExpire			= PlayerPrefs.GetString( "BackupKey_Expire", string.Empty );
						long time					= 0;
						if(localExpire != string.Empty)
						{
							long.TryParse(localExpire, out time);
						}
						long now					= Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now);
						
						// A new key is fetched when the cached one is empty or shorter than 14
						// characters, or when the expiry is not positive or already passed. For
						// example, expiry 1000 with now 1001 triggers a request.
						if(localCode == string.Empty || localCode.Length < 14 || time <= 0 || now > time) {
							// no local cache, or expired, get a new one from the server
							menuController.ShowUIGuard(true);
							User.BackupKeyRequest( menuController.UserData );
							// The handlers are attached to the shared User instance after the
							// request is sent.
							User.Instance.AttachResultEvent( delegate( NetworkController<User> sender ) {
								menuController.ShowUIGuard( false );
								BackupKeyRes res	= JsonMapper.ToObject<BackupKeyRes>( sender.result );
								// The key is cached before it is shown, so a later press before
								// expiry skips the server.
								PlayerPrefs.SetString( "BackupKey_LocalCache", res.UserKey );
								PlayerPrefs.SetString( "BackupKey_Expire", res.Expire.ToString() );
								PlayerPrefs.Save();
								ShowBackupKey(res.UserKey, res.Expire);
							} );
							User.Instance.AttachErrorEvent( delegate( NetworkController<User> sender ) {
								menuController.ShowUIGuard( false );
								string errMsg	= User.ErrorMsg;
								menuController.ShowOKDialog( "Error", errMsg, "OK", null );
							} );
						} else {
							// found in local cache
							ShowBackupKey(localCode, time);
						}
					}
				}
			);
		}
		
		protected void ShowBackupKey(string code, long expire) {
			// 180000 is subtracted in the same milliseconds unit that is compared with now above,
			// which is three minutes, so the shown expiry is earlier than the stored one.
			System.DateTime d				= Util.Time.GetDateFromUnixTime( expire - 180000L );
			string expireStr				= Common.LocalizeManager.GetLocalizeString( "UILabel_user_transfer_expire" );
			// The localized format receives year, month, day, hour and minute as arguments 0 to 4.
			string expireDate				= string.Format( expireStr, d.Year, d.Month, d.Day, d.Hour, d.Minute );

			menuController.ShowBackupKeyDialog( code, expireDate, null );
		}

		//	解像度変更
		public void OnPressResolutionChange()
		{
			// A stored 1280, or a missing value, becomes 640, and anything else becomes 1280.
			int value = PlayerPrefs.GetInt( "ScreenResolutionHeight", 1280 );

			if(value == 1280) {
				PlayerPrefs.SetInt("ScreenResolutionHeight", 640);
			} else {
				PlayerPrefs.SetInt("ScreenResolutionHeight", 1280);
			}

			// The preference is written to disk before the scene changes.
			PlayerPrefs.Save();

			LoadingController.LoadLevel("Title", LoadingController.LoadingOption.AutoLoad);
		}

		//	ユーザデータ復元コードチェックリクエスト
		public void OnPressRestoreUser()
		{
			menuController.ShowYesNoDialog(
				Common.LocalizeManager.GetLocalizeString( "SysMsg_OptionMenu_Restore" ),
				Common.LocalizeManager.GetLocalizeString( "SysMsg_OptionMenu_RestoreDesc" ),
				"OK",
				"Cancel",
				delegate( YesNoDialogController s ) {
					// Only Yes sends a request; Cancel matches no case and just closes the dialog.
					switch(s.Result) {
						case YesNoDialogController.ResultType.Yes:
							menuController.ShowUIGuard( true );
							User.UserRestoreRequest( menuController.UserData );
							User.Instance.AttachResultEvent( delegate( NetworkController<User> sender ) {
								menuController.ShowUIGuard( false );
	
								OKDialogController con = menuController.ShowOKDialog( string.Empty, Common.LocalizeManager.GetLocalizeString( "SysMsg_OptionMenu_RestoreOK" ), "OK", null );
								con.AttachOKEvent( delegate( OKDialogController sender2 ) {
									// After OK, the user logs in again with the current login
									// data, then Menu reloads with "Login" as transfer data.
									LoginController.Login( menuController.LoginData, false, false );
									LoadingController.SetTransferData( "Login" );
									LoadingController.LoadLevel( "Menu", LoadingController.LoadingOption.Default);
								} );
							} );
				
							User.Instance.AttachErrorEvent( delegate( NetworkController<User> sender ) {
								menuController.ShowUIGuard( false );
								string errMsg	= User.ErrorMsg;
								OKDialogController con = menuController.ShowOKDialog( string.Empty, errMsg, "OK", null );
								// The empty handler means the error dialog simply closes.
								con.AttachOKEvent( delegate( OKDialogController sender2 ) {
								} );
							} );
							break;
					}
				}
			);
		}

		//	ユーザーサポート画面へ
		public void OnPressSupport()
		{
			Application.OpenURL( Common.Define.SupportFormURL );
		}
		
		/// <summary>
		/// Response shape mapped by LitJson. Expire is in the milliseconds unit compared against
		/// now in OnPressBackup.
		/// </summary>
		public class BackupKeyRes {
			public string UserKey;
			public long Expire;
		}
	}
}
