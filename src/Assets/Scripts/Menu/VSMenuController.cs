/*
 * Drives the versus menu screen: Init either fetches fresh versus data from the server or redraws
 * from the cached copy, and UpdateUI fills the rank, experience, event, point and ranking widgets
 * from that data. Reward summaries, the daily rules dialog and battle-point notices go onto a
 * message queue that Update drains one dialog at a time, gated by isShowingMsg_. Stamina is
 * recomputed every frame from the last server update time. The share-to-recover flow is a string
 * state in PlayerPrefs: the share button sets Begin, a pause turns Begin into Open, a resume turns
 * Open into Request, and Update then sends the free recovery request, which sets Connecting.
 * Button handlers check the formation, stamina and event regulation before pushing other menus.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using Table;

namespace Menu {
	public class VSMenuController :SubMenuController {

		/// <summary>
		/// Both are millisecond spans: min1 is 60,000 and min30 is 1,800,000. UpdateStaminaUI adds
		/// one stamina per full min30 elapsed and divides the remainder by min1 to get minutes.
		/// </summary>
		protected const int min1  = 60 * 1000;
		protected const int min30 = 30 * 60 * 1000;
		public readonly bool SpurtFlagOn = true;

		// テクスチャ.
		public UITexture	bunnerTexture_;
		/// <summary>
		/// Only one of these two backgrounds is active at a time. UpdateUI picks one by
		/// data_.EventSpurtFlag and hides both when there is no event.
		/// </summary>
		public UITexture	bgEventTexture_;
		public UITexture	bgEventSpurtTexture_;

		// テーブル.
		public UITable		vsMenuTable_;

		// ラベル.
		public UISprite		rankSprite_;
		public UILabel		rankingLabel_;
		public UILabel		expLabel_;
		public UISprite		expBarSprite_;
		public UILabel		bsTimeLabel_;
		/// <summary>
		/// UpdateStaminaUI indexes this array from 0 to data_.BSMax - 1, so it needs at least BSMax
		/// entries.
		/// </summary>
		public UISprite[]	bsStarSprites_;
		public UILabel		bpLabel_;
		public UILabel		epLabel_;
		public UILabel		eventRankingLabel_;
		public UILabel		teamPowerLabel_;
		/// <summary>
		/// Shared by queued Info messages and the info button; its DialogController's OnClose
		/// clears isShowingMsg_ and hides it again.
		/// </summary>
		public GameObject	vsInfoDialog_;
		public GameObject	snsButton;
		public UILabel		snsRecoverTime;
		public UISprite		snsRecoverTimeBg;
		public GameObject	snsButtonCover;

		// データ.
		protected Queue<MsgParam> msgQueue_ = new Queue<MsgParam>();
		/// <summary>
		/// Stays null until the first server reply. Init treats null as a reason to fetch, and
		/// UpdateStaminaUI returns early while it is null.
		/// </summary>
		protected Data.VsData	data_;
		/// <summary>
		/// Counts failed free-recovery requests; the error handler in RecoverStaminaSnsReq keeps
		/// retrying while the incremented count stays below 5.
		/// </summary>
		protected int snsRecoverRetry = 0;

		/// <summary>
		/// Returns the first entry of data_.Events, or null when the list is missing or empty. It
		/// reads data_ without a null check, so data_ must already be loaded.
		/// </summary>
		protected Data.VsEventData VsEventData {
			get {
				if ( data_.Events != null && data_.Events.Items.Count > 0 ) {
					return data_.Events.Items[0];
				} else {
					return null;
				}
			}
		}
		/// <summary>
		/// Rebuilt on every UpdateUI and handed to PushVsEventItemsPanel by PushVsParticipated.
		/// </summary>
		public VsParticipatedEventParam vsParticipatedParam;
		/// <summary>
		/// Written each frame by UpdateStaminaUI and clamped to BSMax. It stays 0 until data_
		/// arrives, so the matching, search and event buttons reject until then.
		/// </summary>
		protected int	currentStamina;
		public UILabel	vsEventDesc;
		public UILabel	vsEventSpurtDesc;
		public UILabel	vsEventStuminaDesc;
		protected bool isShowingMsg_ = false;

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="param">SubMenuParam.</param>
		public override void Init (SubMenuParam param) {
			if ( snsButton != null ) {
				snsButton.SetActive( true );
			}
			// Hides the info dialog so one left open from an earlier visit is not shown before the
			// queue opens it.
			vsInfoDialog_.SetActive(false);

			msgQueue_.Clear();

			// Throttles server fetches to one per 30 seconds. For example, with a last check at
			// 1000, a current time of 1025 only redraws from data_, while 1031 sends a request.
			// The time is stored when the request is sent, not when it succeeds.
			int current = (int)Util.Time.GetUnixTimeSeconds( DateTime.Now );
			if ( data_ == null || PlayerPrefs.GetInt( "VsDataCheckedTime", 0 ) + 30 < current ) {
				UpdateVsData();
				PlayerPrefs.SetInt( "VsDataCheckedTime", current );
			} else {
				UpdateUI();
			}
		}
		protected void UpdateVsData() {
			_Request();
		}
		/// <summary>
		/// Blocks input with the UI guard until the reply arrives. data_ is replaced only on
		/// success, so the error path keeps any previous data.
		/// </summary>
		protected void _Request () {
			menuController.ShowUIGuard( true );
			Network.VsDataRequest.Request( menuController.UserData, menuController.UserData.DebugFixDate );
			AutoloadSingleton<Network.VsDataRequest>.Instance.AttachResultEvent(
				(Network.NetworkController<Network.VsDataRequest> sender) => {
					menuController.ShowUIGuard( false );

					Data.VsData vsData = new Data.VsData();
					Data.AwsJsonSerializer.Serialize( sender.result, vsData );
					data_ = vsData;

					// When the reply reports event rewards, _Reward is called and ends in UpdateUI
					// itself, so UpdateUI runs exactly once on either branch.
					if ( vsData.HasEventRewards == 0 ) {
						UpdateUI();
					} else {
						_Reward();
					}
				}
			);
			AutoloadSingleton<Network.VsDataRequest>.Instance.AttachErrorEvent(
				(Network.NetworkController<Network.VsDataRequest> sender) => {
					menuController.ShowUIGuard( false );
					menuController.ShowOKDialog( "Error", sender.error, "OK", null );
				}
			);
		}
		/// <summary>
		/// Posts the user ID to the reward endpoint. The same reply is deserialized twice, once as
		/// user messages and once as RP/BP counts, and the messages are merged into the login data
		/// through a fresh UserLoginData.
		/// </summary>
		protected void _Reward () {
			menuController.ShowUIGuard( true );

			var req = new RequestData();
			req.UserID = menuController.UserData.UserID;
			string json = LitJson.JsonMapper.ToJson( req );
			Network.NetworkRequest.Request( menuController.UserData.UserID, Common.Define.VsRewardRequestURL, json );
			AutoloadSingleton<Network.NetworkRequest>.Instance.AttachResultEvent(
				(Network.NetworkController<Network.NetworkRequest> sender) => {
					menuController.ShowUIGuard( false );

					// PresentsDataの取得
					Data.UserMessage userMessageData = new Data.UserMessage();
					Data.AwsJsonSerializer.Serialize( sender.result, userMessageData );

					// 報酬情報の取得
					Data.VsResult rewards = new Data.VsResult();
					Data.AwsJsonSerializer.Serialize( sender.result, rewards );

					// 情報の更新
					Data.UserLoginData newLoginData = new Data.UserLoginData(null,null);
					newLoginData.UserMessage = userMessageData;
					menuController.LoginData.Merge( newLoginData );

					// RP or BP gains are listed with the CheckOther text appended; present
					// attachments are listed only when both are zero. For example, RPGot 50 and
					// BPGot 0 gives the received header, then "50 RP", then the CheckOther text.
					if ( rewards != null ) {
						string msg = LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_RcvItem");
						bool isRewardFlag = false;

						// EXP
						if (rewards.RPGot != 0) {
							msg += rewards.RPGot.ToString()+" RP\n";
							isRewardFlag = true;
						}
						// BP
						if (rewards.BPGot != 0) {
							msg += rewards.BPGot.ToString()+" BP\n";
							isRewardFlag = true;
						}

						if (!isRewardFlag) {
							if ( userMessageData != null ) {
								// Each attachment is a comma-separated list of entries, and each
								// entry is split into keyword and argument tokens for
								// SetPresentString.
								foreach( Data.UserMessageData data in userMessageData.items ) {
									string[] strArr = ParsePresentComma( data.Attachment );
									foreach ( string text in strArr ) {
										string[] presentsArr = ParsePresentColon( text );
										msg += SetPresentString( presentsArr );
									}
								}
								msg += LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_CheckPB");
							} else {
								Common.Debug.Log( "PresentsDataはありません。" );
							}
						} else {
							msg += LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_CheckOther");
						}
						msgQueue_.Enqueue( new MsgParam( "Info", msg, MsgType.Dialog ) );
					}
					// Runs even when rewards is null, so the screen is redrawn after every
					// successful reward fetch.
					UpdateUI();

				} );
			AutoloadSingleton<Network.NetworkRequest>.Instance.AttachErrorEvent(
				(Network.NetworkController<Network.NetworkRequest> sender) => {
					menuController.ShowUIGuard(false);
					menuController.ShowOKDialog("Error", sender.error, "OK", null );
			} );
		}

		/// <summary>
		/// 指定イベントの取得.
		/// </summary>
		/// <returns>イベントデータ.</returns>
		/// <param name="inEvents">イベントリスト.</param>
		protected Data.VsParticipatedEvent GetLastEvent( string inLastEventID, Data.VsParticipatedEvent[] inEvents ) {
			// Linear search that returns the first event whose EventID equals inLastEventID, or
			// null when none matches.
			foreach ( Data.VsParticipatedEvent ev in inEvents ) {
				if (inLastEventID == ev.EventID) {
					return ev;
				}
			}
			return null;
		}
		/// <summary>
		/// 報酬対象のイベントの取得.
		/// </summary>
		/// <returns>The reward event.</returns>
		/// <param name="inRewardID">In reward I.</param>
		/// <param name="inEvents">In events.</param>
		protected Data.VsParticipatedEvent GetRewardEvent( string inRewardID, Data.VsParticipatedEvent[] inEvents ) {
			// Returns the first event whose comma-separated VSEventSettings contains inRewardID as
			// an exact token, or null.
			foreach ( Data.VsParticipatedEvent ev in inEvents ) {
				string[] eventSettings = ParseEventSettings( ev.VSEventSettings );
				foreach ( string setting in eventSettings ) {
					if (inRewardID == setting) {
						return ev;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// イベントセッティングIDをストリング変換する.
		/// </summary>
		/// <param name="val">Value.</param>
		protected string[] ParseEventSettings( string inStr ) {
			// RemoveEmptyEntries drops empty tokens, so "a,,b," gives ["a","b"].
			string[] splitStrArr = inStr.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			return splitStrArr;
		}
		/// <summary>
		/// UPDATES USER INTERFACE.
		/// </summary>
		protected void UpdateUI () {

			// Requires data_ to be loaded; every widget below is read from it.
			rankSprite_.spriteName = data_.RankName;

			// A ranking of 0 or less shows the empty-ranking text instead of a number.
			if ( data_.Ranking > 0 ) {
				rankingLabel_.text = string.Format (LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_RankingFrm"), data_.Ranking);
			} else {
				rankingLabel_.text = LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_RankingEmp");
			}

			teamPowerLabel_.text = data_.TeamPower.ToString();

			URLTextureLoader tex = bunnerTexture_.GetComponent<URLTextureLoader>();
			if ( tex != null ) {
				tex._imageUrl = data_.BunnerURL;
				tex.forceUpdate = true;
			}

			// ev is the participated event matching LastEventID. It stays null when there is no
			// participation list or no match, which leads to 0 EP and the out-of-ranking text.
			Data.VsParticipatedEvent ev = null;
			if ( data_.ParticipatedEvents != null ) {
				ev = GetLastEvent( data_.LastEventID, data_.ParticipatedEvents.items.ToArray() );
			}

			vsParticipatedParam = new VsParticipatedEventParam();
			if ( VsEventData != null ) {
				vsParticipatedParam.RewardID = VsEventData.EventRewardID;
			}

			int point = 0;
			if ( ev != null ) {
				point = ev.Point;
				vsParticipatedParam.Point = point;
			}
			epLabel_.text = string.Format( "{0} EP", point.ToString() );

			if ( point <= 0 ) {
				eventRankingLabel_.text = LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_RankingOut");
			}
				
			if ( ev != null ) {
				string prefix = string.Empty;
				// Open gets one prefix, Collecting or Sending gets another, and any other status
				// gets an empty prefix before the ranking number is formatted.
				if ( ev.Status == "Open" ) {
					prefix = LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_RankingPre");
				} else if ( ev.Status == "Collecting" || ev.Status == "Sending" ) {
					prefix = LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_RankingPreC");
				}
				eventRankingLabel_.text = string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_RankingFrm2"), prefix, ev.Ranking.ToString() );
			} else {
				eventRankingLabel_.text = LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_RankingOut");
			}
			// Copied after the label's final assignment, so the parameter carries exactly the
			// displayed ranking text.
			vsParticipatedParam.Ranking = eventRankingLabel_.text;

			// The event background needs an event with a non-null, non-empty ID. An EventSpurtFlag
			// of 1 selects the spurt texture, and both description labels get the same Desc.
			if ( VsEventData != null && VsEventData.EventID != null && VsEventData.EventID != String.Empty ) {
				URLTextureLoader bgEventLoader = null;

				if ( data_.EventSpurtFlag == 1 ) {
					bgEventTexture_.gameObject.SetActive( false );
					bgEventSpurtTexture_.gameObject.SetActive( true );
					bgEventLoader = bgEventSpurtTexture_.GetComponent<URLTextureLoader>();
				} else {
					bgEventSpurtTexture_.gameObject.SetActive( false );
					bgEventTexture_.gameObject.SetActive( true );
					bgEventLoader = bgEventTexture_.GetComponent<URLTextureLoader>();
				}

				if ( bgEventLoader != null ) {
					bgEventLoader._imageUrl = VsEventData.BunnerURL;
					vsEventDesc.text = VsEventData.Desc;
					vsEventSpurtDesc.text = VsEventData.Desc;
					bgEventLoader.forceUpdate = true;
				}
			} else {
				bgEventTexture_.gameObject.SetActive( false );
				bgEventSpurtTexture_.gameObject.SetActive( false );
			}
			// Shows progress within the current rank. For example, with a current RankExp of 100,
			// a next RankExp of 250 and a RankPoint of 160, the label reads "(60/150)" and the
			// fill is 0.4. At the last rank, with no NextRankName, only the points above the rank
			// base show and the bar is empty.
			VSRankTable d = TableManager.GetRankTable( data_.RankName );
			if ( d.NextRankName != null && d.NextRankName != String.Empty ) {
				VSRankTable d2 = TableManager.GetRankTable( d.NextRankName );
				int userExp	= data_.RankPoint - d.RankExp;
				int need	= d2.RankExp - d.RankExp;
				expLabel_.text = string.Format( "({0}/{1})", userExp, need );
				expBarSprite_.fillAmount = (float)userExp / need;
			} else {
				int userExp	= data_.RankPoint - d.RankExp;
				expLabel_.text = string.Format( "({0})", userExp );
				expBarSprite_.fillAmount = 0f;
			}

			// BPラベル
			bpLabel_.text = string.Format( "{0} BP", data_.BattlePoint );

			// ルール説明の表示.
			int day = System.DateTime.Now.Day;
			// The stored value is a day of the month, so the rules dialog is queued at most once
			// per distinct day value.
			if ( PlayerPrefs.GetInt("VSInfo_Dialog_Shown",0) != day ) {
				msgQueue_.Enqueue( new MsgParam( string.Empty, string.Empty, MsgType.Info ) );
				PlayerPrefs.SetInt("VSInfo_Dialog_Shown",day);
				PlayerPrefs.Save();
			}

			// 対戦回数表示
			if ( data_.ReceiveBp > 0 ) {
				// Integer division; for example, a ReceiveBp of 12 gives a btlCnt of 2. The field
				// is zeroed afterwards so redraws from cached data_ do not repeat the notice.
				int btlCnt = data_.ReceiveBp / 5;
				msgQueue_.Enqueue( new MsgParam( "Info", string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_VsCalled"), btlCnt, data_.ReceiveBp.ToString() ), MsgType.Dialog ) );
				data_.ReceiveBp = 0;
			}

			// 前節ボーナス表示
			if ( data_.ResidualBonus > 0 ) {
				// Zeroed after queuing for the same reason, so the bonus notice shows only once
				// per fetched data set.
				msgQueue_.Enqueue( new MsgParam( "Info", string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_PreWeekBonus"), data_.ResidualBonus ), MsgType.Dialog ) );
				data_.ResidualBonus = 0;
			}

			// Called last so the table lays out around the labels and textures changed above.
			vsMenuTable_.Reposition();
		}
		protected string[] ParsePresentComma( string inStr ) {
			string[] splitStrArr = inStr.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			return splitStrArr;
		}
		protected string[] ParsePresentColon( string inStr ) {
			// Splits on '(', ')' and ':' with empties removed, so "Item(x:3)" gives
			// ["Item","x","3"].
			string[] splitStrArr = inStr.Split("():".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			return splitStrArr;
		}
		/// <summary>
		/// Scans the tokens for keywords. "Item" consumes the next two tokens as an item ID and a
		/// count, "Crystal" consumes the next one as a count, and "Unit" consumes the next one as a
		/// unit ID. A keyword without enough tokens after it adds nothing. The loop still visits
		/// argument tokens but only acts on exact keyword matches; for example, ["Crystal","5"]
		/// gives the crystal-count text with 5.
		/// </summary>
		protected string SetPresentString( string[] inStrArr ) {
			string retStr = string.Empty;
			for ( int i = 0; i < inStrArr.Length; ++i ) {
				if ( inStrArr[i] == "Item" ) {
					if (i+2 < inStrArr.Length) {
						ItemData ds1 = TableManager.GetItemData( inStrArr[i+1] );
						retStr += string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_ItemCnt"), ds1.Name, inStrArr[i+2] );
					}
				} else if ( inStrArr[i] == "Crystal" ) {
					if (i+1 < inStrArr.Length) {
						retStr += string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_CrystalCnt"), inStrArr[i+1] );
					}
				} else if ( inStrArr[i] == "Unit" ) {
					if (i+1 < inStrArr.Length) {
						UnitData ds1 = TableManager.GetUnitData( inStrArr[i+1] );
						retStr += ds1.UnitName + "\n";
					}
				}
			}
			return retStr;
		}

		private void OnGUI () {
		}
		/// <summary>
		/// Runs each frame in this order: stamina display, message queue, share-button countdown,
		/// then the pending share-recovery check.
		/// </summary>
		private void Update () {
			UpdateStaminaUI();

			// Only one message is shown at a time. A Dialog message clears the flag in its OK
			// callback, and an Info message clears it in vsInfoDialog_'s OnClose.
			if ( msgQueue_.Count > 0 && !isShowingMsg_) {
				isShowingMsg_ = true;

				MsgParam msg = msgQueue_.Dequeue();
				if ( msg.type == MsgType.Dialog ) {
					menuController.ShowOKDialog( msg.title, msg.message, "OK", ( obj ) => {
						isShowingMsg_ = false;
					});
				} else if(msg.type == MsgType.Info){
					vsInfoDialog_.SetActive (true);
					DialogController dialog = vsInfoDialog_.GetComponent<DialogController> ();
					if ( dialog != null ) {
						dialog.OnClose = (obj) => {
							isShowingMsg_ = false;
							vsInfoDialog_.SetActive (false);
						};
					}
				}
			}
			UpdateSnsStaminaButton();
			string state = PlayerPrefs.GetString( "SnsVSStaminaRecoverState" , string.Empty );
			// RecoverStaminaSnsReq moves the state to Connecting right away, so the request is
			// sent only once, not every frame.
			if ( state.Equals( "Request" ) ) {
				RecoverStaminaSnsReq();
			}
		}
		/// <summary>
		/// Works out stamina locally from BattleStamina as of BSUpdateTime plus one per full 30
		/// minutes. For example, BattleStamina 2 with 3,900,000 ms elapsed loops twice to give 4,
		/// leaving 300,000 ms, so the next point is due in 25:00. Because the test is strict,
		/// exactly 30 minutes does not count yet.
		/// </summary>
		protected void UpdateStaminaUI () {
			if ( data_ == null ) {
				return;
			}

			// BSタイマー処理
			int curStamina = data_.BattleStamina;
			long unixTimeMs = Util.Time.GetUnixTimeMilliseconds( DateTime.Now );
			long elapsedTime = unixTimeMs - data_.BSUpdateTime;

			while ( elapsedTime > min30 ) {
				elapsedTime -= min30;
				curStamina++;
			}

			// 星数UI
			for ( int i = 0; i < data_.BSMax; i++ ) {
				if ( curStamina > i ) {
					bsStarSprites_[i].gameObject.SetActive( true );
				} else {
					bsStarSprites_[i].gameObject.SetActive( false );
				}
			}

			// 時間表示
			int spentTime = (int)(min30 - elapsedTime);
			int min = spentTime / min1;
			int sec = ( spentTime / 1000 ) % 60;
			// At or above the maximum, the stamina is clamped and no countdown is shown.
			if ( curStamina >= data_.BSMax ) {
				curStamina = data_.BSMax;
				bsTimeLabel_.text = "---";
			} else {
				bsTimeLabel_.text = string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_StNext"), min, sec );
			}

			currentStamina = curStamina;

			if ( currentStamina <= 0 ) {
				vsEventStuminaDesc.text = LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_NoStamina");
			} else {
				vsEventStuminaDesc.text = string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_AllStamina"), currentStamina );
			}

		}
		/// <summary>
		/// 編成ボタン
		/// </summary>
		public void OnPressFormation () {
			// Passes the current versus data so the formation screen can work on the PvP
			// formation.
			menuController.PushUnitFormation(FormationController.FormationType.Pvp, data_);
		}
		/// <summary>
		/// 対戦相手を探す.
		/// </summary>
		public void OnPressMatching () {
			//編成チェック
			if ( !checkFormation() ) {
				// Matching needs a formation with at least one party unit and at least one
				// stamina, and it passes no event parameter.
				menuController.ShowOKDialog( "Warning", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_NoParty"), "OK", null );
				return;
			}
			if ( currentStamina <= 0 ) {
				menuController.ShowOKDialog( "Warning", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_LessStamina"), "OK", null );
				return;
			}
			menuController.PushVsMatching(null);
		}
		//pvpID検索ボタン
		public void OnPressIDSearch () {
			//編成チェック
			if ( !checkFormation() ) {
				// Same formation and stamina checks as OnPressMatching before the ID search opens.
				menuController.ShowOKDialog( "Warning", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_NoParty"), "OK", null );
				return;
			}
			if ( currentStamina <= 0 ) {
				menuController.ShowOKDialog( "Warning", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_LessStamina"), "OK", null );
				return;
			}
			menuController.PushVsSearch();
		}
		/// <summary>
		/// BP交換所
		/// </summary>
		public void OnPressBPShop () {
			// Passes the shop list and the current BP balance from the last fetched data.
			VsShopListParam param = new VsShopListParam();
			param.shopList = data_.ShopList;
			param.userBP = data_.BattlePoint;
			menuController.PushBPShop( param );
		}
			
		/// <summary>
		/// 編成チェック
		/// </summary>
		protected bool checkFormation () {

			// Returns true as soon as any slot ID other than "0" in the current formation matches
			// an instance in UserParty. If no slot matches, it returns false.
			string currentFormationName = data_.CurrentFormation;
			Data.FormationData ds = menuController.UserFormation.GetFormation(currentFormationName);

			foreach ( string value2 in ds.GetInstanceIDs() ) {
				if ( value2 == "0" )
					continue;
				foreach ( Data.UnitData unitData in menuController.UserParty.Items ) {
					if ( unitData.InstanceID == value2 )
						return true;
				}
			}

			return false;
		}
		/// <summary>
		/// スタミナ回復.
		/// </summary>
		public void OnPressBSRecover () {

			// Checks run in order: fewer than 10 crystals, then full stamina, then a yes/no
			// confirmation before the paid recovery request.
			if ( menuController.UserData.CrystalTotal < 10 ) {
				menuController.ShowOKDialog( "Info", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_LessCrystal"), "OK", null );
			} else if ( currentStamina >= data_.BSMax ) {
				menuController.ShowOKDialog( "Info", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_FullSta"), "OK", null );
			} else {
				menuController.ShowYesNoDialog( "Info", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_StCrystal"), LocalizeManager.GetLocalizeString("SysMsg_Common_Yes"), LocalizeManager.GetLocalizeString("SysMsg_Common_No"), (obj) => {
					if ( obj.Result == YesNoDialogController.ResultType.Yes ) {
						menuController.ShowUIGuard(true);

						var req = new RequestData();
						req.UserID = menuController.UserData.UserID;
						string json = LitJson.JsonMapper.ToJson( req );
						Network.NetworkRequest.Request( menuController.UserData.UserID, Common.Define.VsStaminaRecoverURL, json );
						AutoloadSingleton<Network.NetworkRequest>.Instance.AttachResultEvent(
							(Network.NetworkController<Network.NetworkRequest> sender) => {
								menuController.ShowUIGuard( false );

								// 情報の更新
								Data.UserLoginData newLoginData = new Data.UserLoginData(null,null);
								Data.AwsJsonSerializer.Serialize( sender.result, newLoginData );
								// Copies only the stamina and its update time into data_, so
								// UpdateStaminaUI counts from the new base. Zeroing
								// VsDataCheckedTime makes the next Init fetch again, skipping the
								// 30-second throttle.
								data_.BattleStamina = newLoginData.VsData.BattleStamina;
								data_.BSUpdateTime = newLoginData.VsData.BSUpdateTime;
								menuController.LoginData.Merge( newLoginData );

								menuController.ShowOKDialog( "Info", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_StRecover"), "OK", null );
								PlayerPrefs.SetInt( "VsDataCheckedTime", 0 );
								PlayerPrefs.Save();
							} );
						AutoloadSingleton<Network.NetworkRequest>.Instance.AttachErrorEvent(
							(Network.NetworkController<Network.NetworkRequest> sender) => {
								menuController.ShowUIGuard(false);
								menuController.ShowOKDialog("Error", sender.error, "OK", null );
							} );
					}
				});
			}
		}
		//VS情報
		public void OnPressVsInfo () {
			// Opens the same dialog as a queued Info message; its OnClose also clears
			// isShowingMsg_.
			vsInfoDialog_.SetActive (true);
			DialogController dialog = vsInfoDialog_.GetComponent<DialogController> ();
			if ( dialog != null ) {
				dialog.OnClose = (obj) => {
					isShowingMsg_ = false;
					vsInfoDialog_.SetActive (false);
				};
			}
		}
		//VSイベント
		public void OnPressVsEvent ( bool staminaFlag = false ) {
			// Stamina is checked before the event exists, so with no stamina the no-event message
			// never shows.
			String eventID = string.Empty;
			if ( VsEventData != null && VsEventData.EventID != null ) {
				eventID = VsEventData.EventID;
			}

			//スタミナチェック
			if ( currentStamina <= 0 ) {
				menuController.ShowOKDialog( "Warning", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_LessStamina"), "OK", null );
				return;
			}

			if ( eventID == String.Empty || eventID == null ) {
				menuController.ShowOKDialog( String.Empty, LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_NoEvent"), "OK", null );
			} else {
				VSEventTable ds = TableManager.GetVsEventData( eventID );
				string[] regulation = ParseString( ds.Regulation );
				RegulationParam[] reguParamArr = GetReguParamArr();

				// If CheckRegulation returns false, the team still qualifies when every unit's
				// matchFlag is set by an Element or Tag rule. With no units the loop does not run
				// and ret stays false.
				bool ret = CheckRegulation( regulation, ref reguParamArr );
				if ( !ret ) {
					foreach ( RegulationParam param in reguParamArr ) {
						if ( param.matchFlag == true ) {
							ret = true;
						} else {
							ret = false;
							break;
						}
					}
				}

				if ( ret ) {
					OpponentEventParam param = new OpponentEventParam();
					param.VsEventData = VsEventData;
					// staminaFlag is passed through unchanged as the event's spurt flag for
					// matching.
					param.EventSpurtFlag = staminaFlag;
					menuController.PushVsMatching( param );
				} else {
					menuController.ShowOKDialog( "Warning", LocalizeManager.GetLocalizeString("SysMsg_VsMenuCon_NoCondition") + ds.Desc, "OK", null );
				}
			}
		}
		/// <summary>
		/// Strips tabs, line breaks and spaces, then splits on ':', ',' and '-' while keeping empty
		/// tokens; for example, "Cost: 10-20" gives ["Cost","10","20"].
		/// </summary>
		private string[] ParseString ( string inStr ) {
			inStr = inStr.Replace("\t",string.Empty).Replace("\r",string.Empty).Replace("\n",string.Empty).Replace(" ",string.Empty);
			string[] splitStrArr = inStr.Split(new char[3]{ ':', ',', '-' });
			return splitStrArr;
		}
		/// <summary>
		/// Builds one RegulationParam per formation slot found in UserParty. Each carries that
		/// unit's cost, tags and element, a unitNum of 1 and the whole team's power.
		/// </summary>
		private RegulationParam[] GetReguParamArr () {
			string currentFormationName = data_.CurrentFormation;
			Data.FormationData ds = menuController.UserFormation.GetFormation(currentFormationName);

			List<RegulationParam> reguParamList = new List<RegulationParam>();
			foreach ( string value2 in ds.GetInstanceIDs() ) {
				if ( value2 == "0" )
					continue;
				foreach ( Data.UnitData unitData in menuController.UserParty.Items ) {
					if ( unitData.InstanceID == value2 ) {
						UnitData ds2 = TableManager.GetUnitData( unitData.UnitID );

						RegulationParam reguParam = new RegulationParam();
						reguParam.cost = ds2.UnitCost;
						reguParam.unitNum = 1;
						reguParam.teamPower = data_.TeamPower;
						reguParam.tag = ParseString( ds2.Tags );
						reguParam.element = ds2.GetElement();
						reguParam.matchFlag = false;
						reguParamList.Add( reguParam );
					}
				}
			}
			return reguParamList.ToArray();
		}
		/// <summary>
		/// Cost and Units keep a running total across units, and ret reflects only the total after
		/// the last unit. For example, Cost:10-20 with costs 8 and 7 fails at 8 and passes at 15,
		/// giving true. TeamPower sets ret once any unit's power is in range. Element and Tag leave
		/// ret false and only set matchFlag, which the caller reads afterwards.
		/// </summary>
		private bool CheckRegulation ( string[] inRegulation, ref RegulationParam[] inRegParam ) {
			bool ret = false;
			int tmpVal = 0;
			foreach (RegulationParam param in inRegParam) {
				if ( inRegulation[0] == "Cost" ) {
					tmpVal += param.cost;
					if ( int.Parse(inRegulation[1]) <= tmpVal && tmpVal <= int.Parse(inRegulation[2]) ) {
						ret = true;
					} else {
						ret = false;
					}
				} else if ( inRegulation[0] == "Element" ) {
					for ( int i = 1; i < inRegulation.Length; i++ ) {
						if ( inRegulation[i] == param.element ) {
							param.matchFlag = true;
						}
					}
				} else if ( inRegulation[0] == "Units" ) {
					tmpVal += param.unitNum;
					if ( int.Parse(inRegulation[1]) <= tmpVal && tmpVal <= int.Parse(inRegulation[2]) ) {
						ret = true;
					} else {
						ret = false;
					}
				} else if ( inRegulation[0] == "Tag" ) {
					for ( int i = 1; i < inRegulation.Length; i++ ) {
						for ( int j = 0; j < param.tag.Length; j++ ) {
							if ( inRegulation[i] == param.tag[j] ) {
								param.matchFlag = true;
							}
						}
					}
				} else if ( inRegulation[0] == "TeamPower" ) {
					tmpVal = param.teamPower;
					if ( int.Parse(inRegulation[1]) <= tmpVal && tmpVal <= int.Parse(inRegulation[2]) ) {
						ret = true;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Per-unit input to CheckRegulation; matchFlag is the only field it writes back.
		/// </summary>
		public class RegulationParam {
			public int cost;
			public int unitNum;
			public int teamPower;
			public string[] tag;
			public string element;
			public bool matchFlag;
			public RegulationParam () {
				cost = 0;
				unitNum = 0;
				teamPower = 0;
				tag = new string[0];
				element = string.Empty;
				matchFlag = false;
			}

		}

		/// <summary>
		/// VS参加ボタン
		/// </summary>
		public void PushVsParticipated () {
			// Hands over the parameter built by the last UpdateUI, which carries the reward ID,
			// points and ranking text.
			menuController.PushVsEventItemsPanel( vsParticipatedParam );
		}

		/// <summary>
		/// Twitterスタミナ回復.
		/// </summary>
		public void UpdateSnsStaminaButton() {
			// A 24-hour cooldown counted from SnsVSStaminaRecovereTime, stored in seconds and
			// converted to milliseconds. A stored 0 makes the elapsed time huge, so the countdown
			// and the cover are hidden.
			if ( snsRecoverTime != null ) {
				long unixTimeMs = Util.Time.GetUnixTimeMilliseconds( DateTime.Now );
				long lastTime = PlayerPrefs.GetInt( "SnsVSStaminaRecovereTime", 0 ) * 1000L;

				long elapsedTime = unixTimeMs - lastTime;

				long maxTime = 24 * 60 * 60 * 1000;

				if ( elapsedTime > maxTime ) {
					snsRecoverTime.gameObject.SetActive( false );
					snsRecoverTimeBg.gameObject.SetActive( false );
					snsButtonCover.SetActive( false );
				} else {
					int spentTime = (int)(maxTime - elapsedTime);
					int hour = Util.Time.GetHour( spentTime );
					int min = Util.Time.GetMin( spentTime );

					snsRecoverTime.gameObject.SetActive( true );
					snsRecoverTimeBg.gameObject.SetActive( true );
					snsButtonCover.SetActive( true );

					snsRecoverTime.text = string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_SnsStaNext"), hour, min );
				}
			}
		}
		public void OnPressSnsRecoverStamina() {
			// Only an exact match with BSMax counts as full. The confirm callback builds candidate
			// share texts from the user's named VS-category events, falls back to one text with
			// SearchID, and picks one at random.
			if ( currentStamina == data_.BSMax ) {
				menuController.ShowOKDialog( "Information", LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_FullSta"), "OK", null);
			} else {
				menuController.ShowYesNoDialog( "Information", LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_SnsRecSta"), LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_SnsPost"), LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_SnsCancel"), (sender) =>{
					if ( sender.Result == YesNoDialogController.ResultType.Yes) {

						// つぶやきニックネームを作る
						var tweetList = new List<string>();
						foreach (Data.EventData item in menuController.UserData.Events.Items) {
							if ( item.Name != null && item.Name != string.Empty && item.Category == "VS") {
								tweetList.Add( string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_SnsTweet1"), item.Name ) );
							}
						}
						if ( tweetList.Count == 0 ) {
							tweetList.Add( string.Format( LocalizeManager.GetLocalizeString ("SysMsg_VsMenuCon_SnsTweet2"), menuController.UserData.SearchID ) );
						}
						// Set before sharing so OnApplicationPause can advance the state when the
						// app leaves for the share screen.
						PlayerPrefs.SetString( "SnsVSStaminaRecoverState", "Begin" );
						PlayerPrefs.Save();
						SocialConnector.Share( tweetList[UnityEngine.Random.Range( 0, tweetList.Count )]+" #ソウルナイツ #SoulKnights\r\n", "https://goo.gl/hD2jKr");
					}
				});
			}
		}
		/// <summary>
		/// Setting Connecting first stops Update from resending. On success the cooldown start is
		/// stored in seconds, the state is cleared, and the reply is deserialized into the existing
		/// data_ before the stamina is copied to UserData and the header is refreshed.
		/// </summary>
		protected void RecoverStaminaSnsReq() {
			PlayerPrefs.SetString( "SnsVSStaminaRecoverState", "Connecting" );
			PlayerPrefs.Save();

			var req = new RequestData();
			req.UserID = menuController.UserData.UserID;
			string json = LitJson.JsonMapper.ToJson( req );
			menuController.ShowUIGuard(true);
			Network.NetworkRequest.Request( menuController.UserData.UserID, Common.Define.VsStaminaRecoverFreeURL, json );
			AutoloadSingleton<Network.NetworkRequest>.Instance.AttachResultEvent(
				(Network.NetworkController<Network.NetworkRequest> obj) => {
					menuController.ShowUIGuard(false);
					long unixTimeMs = Util.Time.GetUnixTimeMilliseconds( DateTime.Now );
					PlayerPrefs.SetInt( "SnsVSStaminaRecovereTime", (int)(unixTimeMs / 1000) );
					PlayerPrefs.SetString( "SnsVSStaminaRecoverState", string.Empty );
					PlayerPrefs.Save();

					// 情報の更新
					Data.AwsJsonSerializer.Serialize( obj.result, data_ );
					menuController.UserData.BattleStamina = data_.BattleStamina;
					menuController.Header.UpdateAll();
				} );
			AutoloadSingleton<Network.NetworkRequest>.Instance.AttachErrorEvent(
				(Network.NetworkController<Network.NetworkRequest> obj) => {
					menuController.ShowUIGuard(false);
					// The count goes up before the test, so failures 1 to 4 request a retry on the
					// next Update. The fifth failure clears the state and resets the cooldown time
					// to 0.
					if ( ++snsRecoverRetry < 5 ) {
						PlayerPrefs.SetString( "SnsVSStaminaRecoverState", "Request" );
					} else {
						PlayerPrefs.SetString( "SnsVSStaminaRecoverState", string.Empty );
						PlayerPrefs.SetInt( "SnsVSStaminaRecovereTime", 0 );
					}
					PlayerPrefs.Save();
				} );
		}
		private void OnApplicationPause( bool pauseStatus ) {

			string state = PlayerPrefs.GetString( "SnsVSStaminaRecoverState" , string.Empty );
			// Begin becomes Open when the app is paused, and Open becomes Request when it resumes.
			// The recovery request therefore fires only after the app has left and come back
			// following a share.
			if ( pauseStatus ) {
				if ( state.Equals( "Begin" ) ) {
					PlayerPrefs.SetString( "SnsVSStaminaRecoverState", "Open" );
				}
			} else {
				if ( state.Equals( "Open" ) ) {
					PlayerPrefs.SetString( "SnsVSStaminaRecoverState", "Request" );
				}
			}
		}
	   
		/// <summary>
		/// Dialog shows title and message in an OK dialog; Info ignores both and opens
		/// vsInfoDialog_.
		/// </summary>
		protected enum MsgType {
			Dialog,
			Info,
		};
		protected class MsgParam {
			public string title;
			public string message;
			public MsgType type;
			public MsgParam ( string t, string m, MsgType p = MsgType.Dialog ) {
				title = t;
				message = m;
				type = p;
			}
		}


		/// <summary>
		/// Serialized to JSON as the whole request body, carrying only the user ID.
		/// </summary>
		private class RequestData {
			public int UserID;
		}
	}
}
