/*
 * Lists opponents for a versus match and starts a battle against the chosen one. Init keeps the
 * optional event param and calls Search. Search posts the user ID, plus the event schedule ID when
 * there is one, to the normal or the event matching URL. Its result callback stores the response
 * in matching_ and sets rebuild_, and the next OnGUI pass rebuilds the table. Each row is given
 * its opponent and this controller. BattleWith asks for confirmation first, and BeginBattle then
 * sends the battle request and loads the Battle scene with transfer data built from the same event
 * param.
 */
using UnityEngine;
using System;
using LitJson;
using Data;
using Common;

namespace Menu
{
	public class OpponentsListController : SubMenuController {

		public UITable		table_;
		public GameObject	listPrefab_;

		protected MatchingData	matching_;
		protected bool			rebuild_;
		private OpponentEventParam opponentParam;

		public override void Init( SubMenuParam param )
		{
			// The `as` cast gives null when param is null or another type, and every later use of
			// opponentParam checks for that null.
			opponentParam = param as OpponentEventParam;
			Search();
		}

		public void OnGUI()
		{
			// The network callback only raises the flag, so the table is rebuilt here on the next
			// GUI pass and the flag is then cleared.
			if ( rebuild_ ) {
				Rebuild();
				rebuild_	= false;
			}
		}

		protected void Rebuild()
		{
			// Until the first matching response arrives there is nothing to draw.
			if ( matching_ == null ) {
				return;
			}

			// Destroy is deferred to the end of the frame, so childCount stays the same during
			// this loop and indexing by i reaches every old row.
			for ( int i = 0; i < table_.transform.childCount; i++ ) {
				Transform child	= table_.transform.GetChild( i );
				GameObject.Destroy( child.gameObject );
			}

			// One row is created per opponent, in the order the server sent them.
			foreach ( Opponent data in matching_.Opponents.items ) {
				GameObject	obj		= NGUITools.AddChild( table_.gameObject, listPrefab_ );
				ListOpponentIconController	con		= obj.GetComponent<ListOpponentIconController>();

				con.unitIcon_.UnitData	= data.LeaderUnit;
				con.nameLabel_.text		= data.UserName;
				con.rankLabel_.text		= data.VsData.RankName;
				con.teamPowerLable_.text		= data.VsData.TeamPower.ToString();
				Util.JSTimeSpan lastPlayedAt_ = new Util.JSTimeSpan(data.LastBattleAt);
				con.lastPlayedLabel_.text = lastPlayedAt_.GetSuiteStirng();

				con.data_				= data;
				con.parent_				= this;
			}

			// Asks the UITable to lay out the new rows on its next update.
			table_.repositionNow	= true;
		}

		public void Search()
		{
			// The guard blocks input until either the result handler or the error handler hides
			// it.
			menuController.ShowUIGuard( true );

			RequestData reqJson		= new RequestData();
			reqJson.UserID			= menuController.UserData.UserID;
			var	requestPath	= Define.VsMatchingURL;

			// The event URL and schedule ID are used only when the schedule ID is non-null and
			// non-empty. Otherwise the body carries only UserID and EventScheduleID serializes as
			// null.
			if ( (opponentParam != null) && (opponentParam.VsEventData != null) && 
				(opponentParam.VsEventData.EventScheduleID != null) && (opponentParam.VsEventData.EventScheduleID != string.Empty) ) {
				requestPath	= Define.VsEventMatchingURL;
				reqJson.EventScheduleID	= opponentParam.VsEventData.EventScheduleID;
			}

			string	json	= LitJson.JsonMapper.ToJson( reqJson );
			Network.NetworkRequest.Request( menuController.UserData.UserID, requestPath, json );
			// Both handlers are attached to the shared NetworkRequest instance after the request
			// is issued.
			Network.NetworkRequest.Instance.AttachResultEvent( delegate( Network.NetworkController<Network.NetworkRequest> sender ) {
				menuController.ShowUIGuard( false );

				MatchingData newData	= new MatchingData();
				// The response is deserialized into a new object that replaces the previous list
				// as a whole.
				AwsJsonSerializer.Serialize( sender.result, newData );

				matching_	= newData;

				rebuild_	= true;
			} );

			Network.NetworkRequest.Instance.AttachErrorEvent( delegate( Network.NetworkController<Network.NetworkRequest> sender ) {
				menuController.ShowUIGuard( false );
				menuController.ShowOKDialog( "Error", sender.error, "OK", null );
			} );
		}

		public void BattleWith( Opponent data )
		{
			// The opponent's name fills the localized confirmation text, and only a Yes answer
			// starts the battle.
			menuController.ShowYesNoDialog(
				string.Empty,
				string.Format( LocalizeManager.GetLocalizeString( "SysMsg_OpponentsList_Comf" ), data.UserName ),
				LocalizeManager.GetLocalizeString( "SysMsg_Common_Yes" ),
				LocalizeManager.GetLocalizeString( "SysMsg_Common_No" ),
				delegate ( YesNoDialogController obj ) {
					if ( obj.Result == YesNoDialogController.ResultType.Yes ) {
						BeginBattle( data );
					}
				}
			);
		}

		protected void BeginBattle( Opponent data )
		{
			// These defaults describe a plain PvP battle. They are replaced only under the same
			// event-ID test that Search uses.
			var eveID		= string.Empty;
			var debugDate	= string.Empty;
			var isSpurt		= false;
			if ( (opponentParam != null) && (opponentParam.VsEventData != null) && 
				(opponentParam.VsEventData.EventScheduleID != null) && (opponentParam.VsEventData.EventScheduleID != string.Empty) ) {
				eveID		= opponentParam.VsEventData.EventScheduleID;
				debugDate	= opponentParam.DebugFixDate;
				isSpurt		= opponentParam.EventSpurtFlag;
			} 

			// The battle request is sent but not awaited; the scene load below starts right away.
			Network.VsBattleRequest.Request( menuController.UserData, data, eveID, debugDate, isSpurt);

			BattleFieldData transferData	= new BattleFieldData();
			transferData.loginData			= menuController.LoginData;
			var bg = BattleBGType.Boss;
			// An event BG name is parsed as a BattleBGType member name. An unknown name is logged
			// and falls back to Boss, which is also the default when there is no event.
			if ((opponentParam != null) && (opponentParam.VsEventData != null) && (opponentParam.VsEventData.BattleBG != string.Empty))
			{
				var val = opponentParam.VsEventData.BattleBG;
				try
				{
					bg = (BattleBGType)Enum.Parse(typeof(BattleBGType), val);
				}
				catch(ArgumentException)
				{
					Common.Debug.LogErrorFormat("Invalid BG name: {0}.", val);
					bg = BattleBGType.Boss;
				}
			}
			transferData.bgType = bg;
			// An empty eveID means no event, so the mode is Pvp. Otherwise the mode is PvpEve and
			// the event data travels with it.
			if ( eveID == string.Empty ) {
				transferData.battleMode		= BattleModeType.Pvp;
			} else {
				transferData.battleMode		= BattleModeType.PvpEve;
				transferData.VsEventData	= opponentParam.VsEventData;
			}
			transferData.VsEnemyID			= data.UserID;

			// Transfer data is set before LoadLevel starts the Battle scene.
			LoadingController.SetTransferData( transferData );
			LoadingController.LoadLevel( "Battle", LoadingController.LoadingOption.Default );

			// Music and environment sounds are faded with the same 1.0f value as the scene change
			// begins.
			Sound.SoundManager.StopBGM( 1.0f );
			Sound.SoundManager.StopAllEnvironment( 1.0f );
		}

		/// <summary>
		/// This is the LitJson request body, and EventScheduleID stays null for normal matching.
		/// </summary>
		private class RequestData
		{
			public int		UserID;
			public string	EventScheduleID;
		}
	}
}
