/*
 * Acts as one scene layout for StoryPlayer: it sends each script command, by method name, to one
 * of six StoryElement slots or to a spawned effect, and passes taps to every slot. The player
 * calls Init and then SetPlayer when it switches to this stage. Elements and effects report
 * completion through Next, which sets the player's state so its Update moves to the following
 * command. Running effects are kept by name in fxDict until they end.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Demo {
	public class StoryStage : MonoBehaviour {
		public	StoryElement	fader;
		public 	StoryElement	bg;
		public 	StoryElement	chara;
		public 	StoryElement	board;
		public 	StoryElement	window;
		public 	StoryElement	text;
		public 	GameObject		waitMarker;
		public	string			Name = string.Empty;
		/// <summary>
		/// Holds live effect instances by effect name; each entry is removed by its instance's
		/// OnEnd, and Init ends and clears them all.
		/// </summary>
		protected Dictionary< string, DemoFXElement > fxDict = new Dictionary<string, DemoFXElement>();

		protected StoryPlayer _player;
		public StoryPlayer GetPlayer() {
			return _player;
		}
		public void SetPlayer( StoryPlayer p ) {
			_player = p;
			if( fader != null ) {
				fader.SetPlayer( p );
			}
			if( bg != null ) {
				bg.SetPlayer( p );
			}
			if( chara != null ) {
				chara.SetPlayer( p );
			}
			if( board != null ) {
				board.SetPlayer( p );
			}
			if( window != null ) {
				window.SetPlayer( p );
			}
			if( text != null ) {
				text.SetPlayer( p );
			}
		}


		public void Init() {
			if( fader != null ) {
				fader.SetStage( this );
			}
			if( bg != null ) {
				bg.SetStage( this );
			}
			if( chara != null ) {
				chara.SetStage( this );
			}
			if( board != null ) {
				board.SetStage( this );
			}
			if( window != null ) {
				window.SetStage( this );
			}
			if( text != null ) {
				text.SetStage( this );
			}
			if( fader != null ) {
				fader.Init();
			}
			if( bg != null ) {
				bg.Init();
			}
			if( chara != null ) {
				chara.Init();
			}
			if( board != null ) {
				board.Init();
			}
			if( window != null ) {
				window.Init();
			}
			if( text != null ) {
				text.Init();
			}

			foreach( string key in fxDict.Keys ) {
				fxDict[ key ].End();
			}
			fxDict.Clear();
		}
		
		public void ShowWaitMarker() {
			if( waitMarker != null ) {
				waitMarker.SetActive( true );
			}
		}
		
		public void HideWaitMarker() {
			if( waitMarker != null ) {
				waitMarker.SetActive( false );
			}
		}
		public void ReceiveTap() {
			TapCall( fader );
			TapCall( bg );
			TapCall( chara );
			TapCall( board );
			TapCall( window );
			TapCall( text );
		}
		
		public void ReceiveEvent( ScriptCommand cmd )
		{
			if( cmd.Method == "@fade" )
			{
				EventCall( cmd, fader );
			}
			else if( cmd.Method == "@bg" )
			{
				EventCall( cmd, bg );
			}
			else if( cmd.Method == "@chara" )
			{
				EventCall( cmd, chara );
			}
			else if( cmd.Method == "@board" )
			{
				EventCall( cmd, board );
			}
			else if( cmd.Method == "@window" )
			{
				EventCall( cmd, window );
			}
			else if( cmd.Method == "@text" )
			{
				EventCall( cmd, text );
			}
			else if( cmd.Method == "@fx" ) {
				FXCall( cmd );
			}
			else
			{
				// Unknown methods advance at once, so an unrecognised command does not stall the
				// script.
				Next();
			}
		}

		protected void EventCall( ScriptCommand cmd, StoryElement target )
		{
			if( target != null )
			{
				target.ReceiveEvent( cmd );
			}
			else
			{
				// A missing slot also advances instead of leaving the player in Playing.
				Next();
			}
		}
		
		protected void TapCall( StoryElement target ) {
			if( target != null ) {
				target.ReceiveTap();
			} 
		}

		public void Next(){
			StoryPlayer p = GetPlayer();
			if( p != null ) {
				p.Next();
			}
		}

		public void DelayNext( float delayTime ){
			// Invoke finds Next by its method name, so renaming Next stops the delayed advance.
			this.Invoke( "Next", delayTime );
		}

		protected void FXCall( ScriptCommand cmd ) {
			string name = cmd.GetValue( "name" );
			bool stop = cmd.HasKey( "stop" );
			DemoFXElement fx = ActionFX( name, stop );
			if( fx == null ) {
				Next();
				return;
			} else {
				// The player advances only when the effect fires OnNext; until then it stays in
				// Playing.
				fx.OnNext = delegate {
					Next();
				};
			}
		}

		public DemoFXElement ActionFX( string name, bool stop = false ){
			StoryPlayer p = GetPlayer();

			if( fxDict.ContainsKey( name ) ){
				if( stop ) {
					fxDict[ name ].End();
				}
				// An effect name that is already playing returns null, so FXCall advances at once;
				// with stop set, the running instance is also ended.
				return null;
			}

			DemoFXElement fxElem = p.GetEffect( name );
			if( !fxElem ) {
				return null;
			}
			// Clones the component returned by GetEffect, so the cached asset is not played
			// directly.
			DemoFXElement element = MonoBehaviour.Instantiate( fxElem ) as DemoFXElement;
			if( element != null ) {
				element.SetPlayer( p );
				element.transform.SetParent( gameObject.transform );
				fxDict.Add( name, element );
				// The closure captures name, so this instance's entry is removed when it ends.
				element.OnEnd = delegate() {
					fxDict.Remove( name );
				};
				element.Play();
				return element;
			}
			return null;
		}
	}
}
