using UnityEngine;
using Common;
using System.Collections.Generic;
using System;
using Sound;
using Debug = Common.Debug;

namespace Demo
{
	public class StoryPlayer : AutoloadSingleton< StoryPlayer >
	{
		protected readonly string PathFXResource = PathDemoResource + "Effects/";
		protected Dictionary< string, DemoFXElement > fxDict = new Dictionary< string, DemoFXElement >();
		public enum State
		{
			Stopped = 0,
			Playing,
			Next,
			Waiting,
			Paused,
		}

		protected static string PathDemoResource	= "Demo/";
		protected static string	PathBGResource		= PathDemoResource + "Backgrounds/";
		protected static string	PathCharaResource	= PathDemoResource + "Characters/";
		protected static string ScriptPathFormat	= PathDemoResource + "Scripts_{0}/{1}.txt";
		protected static string StagePathFormat		= PathDemoResource + "Stages/{0}.prefab";

		public BoxCollider colider;
		protected System.Action<string> callAction;
		protected System.Action endAction;
		protected bool autoPlay;
	
		protected string storyPath = string.Empty;
	
		protected int actionAtOnce = 10;
		public	string waitSound = "GS_Select_Negative";
		public	string nextSound = "GS_Select_Positive";

		protected ScriptRef script;
	
		protected int	currentIndex = -1;
		protected State	_currentState;

		protected State currentState {
			get {
				return _currentState;
			}
			set {
				_currentState = value;
				if( _currentState == State.Waiting ) {
					if( activeStage != null ) activeStage.ShowWaitMarker();
				} else {
					if( activeStage != null ) activeStage.HideWaitMarker();
				}
			}
		}

		protected Dictionary< string, int >	scriptPoints = new Dictionary< string, int >();
		protected Dictionary< string, bool >	scriptFlags = new Dictionary< string, bool >();
		protected Dictionary< string, UIAtlas > atlasDict = new Dictionary< string, UIAtlas >();
		public Dictionary< string, string >	scriptVariants = new Dictionary< string, string >();

		protected StoryStage activeStage;
		protected Dictionary< string, StoryStage > stageDict = new Dictionary< string, StoryStage >();

		protected static Dictionary< string, string > reservedColors = new Dictionary<string, string> () {
			{"black", "#000000" },
			{"white", "#FFFFFF" },
		};

		public static Color GetColor ( string key ){
			Color color;
			bool isExisted = false;

			if (reservedColors.ContainsKey (key)) {
				isExisted = ColorUtility.TryParseHtmlString (reservedColors[key], out color);
				if (isExisted)
				{
					return color;
				}
			}
			else{
				if(key.StartsWith ("#")){
					isExisted = ColorUtility.TryParseHtmlString (key, out color);

					if (isExisted)
					{
						return color;
					}
				}
			}

			return Color.black;
		}

		public UIPanel panel {
			get;
			protected set;
		}

#region Currents

		public StoryStage ActiveStage{
			get{
				return activeStage;
			}
		}

#endregion

#region Init

		protected override void Awake() 
		{
			base.Awake();

			UIRoot root = UIRoot.FindObjectOfType( typeof( UIRoot ) ) as UIRoot;
			if( root ) 
			{
				transform.SetParent( root.transform );
				transform.localScale = Vector3.one;
				transform.localPosition = Vector3.zero;
			}

			panel = GetComponent< UIPanel >();

			gameObject.SetActive( false );
		}
		
		protected void Init( string	inStr = "Default")
		{
			currentState = State.Stopped;
			currentIndex = -1;
			
			scriptPoints.Clear();
			scriptFlags.Clear();
			atlasDict.Clear();
			scriptVariants.Clear();
			callAction = null;
			endAction = null;
			autoPlay = false;
			SetStage( inStr );
			
			SetColiderEnabled( true );
		}
		
		
		protected void Start()
		{
			
		}
		
#endregion
		
#region Creation
		
		public static StoryPlayer PlayWithScript( string scriptPath, string inStr = "Default")
		{
			StoryPlayer p = StoryPlayer.Instance;
			p.PlayWithScriptM( scriptPath, inStr );
			
			return p;
		}
		
		public static StoryPlayer PlayWithTextAsset( TextAsset asset, string inStr = "Default")
		{
			StoryPlayer p = StoryPlayer.Instance;
			p.PlayWithTextAssetM( asset, inStr );
			
			return p;
		}
		
		public static void DemoStop()
		{
			StoryPlayer.Instance.Stop();
		}

		public static void DemoResume()
		{
			StoryPlayer.Instance.Resume();
		}

		public static void DemoPause()
		{
			StoryPlayer.Instance.Pause();
		}

		public static void DemoCallAction( System.Action<string> act )
		{
			StoryPlayer.Instance.SetCallAction( act );
		}

		public static void GoToPoint( string point ){
			ScriptCommand	cmd = new ScriptCommand();
			cmd.Attr.Add ("name", point);
			StoryPlayer.Instance.EventGoto (cmd);
		}

		public static StoryStage GetActiveStoryStage()
		{
			return StoryPlayer.Instance.ActiveStage;
		}
		
		public static void DemoEndAction( System.Action act )
		{
			StoryPlayer.Instance.SetEndAction( act );
		}
		
		public static State GetState()
		{
			return StoryPlayer.Instance.currentState;
		}
		
		public static int GetIndex()
		{
			return StoryPlayer.Instance.currentIndex;
		}
		
		public static ScriptCommand GetCurrentCommand()
		{
			if( StoryPlayer.Instance.script == null )
			{
				return null;
			}
			return StoryPlayer.Instance.script.Get( StoryPlayer.Instance.currentIndex );
		}

		public static ScriptCommand[] GetCommands()
		{
			if( StoryPlayer.Instance.script == null )
			{
				return null;
			}
			return StoryPlayer.Instance.script.Commands;
		}
		
		public static void GotoPoint( string name )
		{
			StoryPlayer.Instance.Goto( name );
		}
		
		protected void PlayWithTextAssetM( TextAsset asset, string inStr = "Default")
		{
			Init( inStr );
			ScriptParser parser = new ScriptParser();
			this.script = parser.ParseScript( asset );
			
			if( this.script != null )
			{
				ResolveScript();
				Play();
			}
			parser = null;
		}

		
		protected void PlayWithScriptM( string scriptPath, string inStr = "Default")
		{
			Init( inStr );
			ScriptParser parser = new ScriptParser();
			this.script = parser.ParseScript( string.Format( ScriptPathFormat, Common.LocalizeManager.ShortLang, scriptPath ) );
			
			if( this.script != null )
			{
				ResolveScript();
				Play();
			}
			parser = null;
		}

		protected void SetStage( string name )
		{
			StoryStage stage = null;

			if( stageDict.ContainsKey( name ) ) {
				stage = stageDict[ name ];
			} else {
				GameObject asset = AssetLoader.Load<GameObject>( string.Format( StagePathFormat, name ) );
				if( asset != null ) {
					GameObject obj = NGUITools.AddChild( gameObject, asset );
					if( obj != null ) {
						stage = obj.GetComponent< StoryStage >();
						obj.transform.parent = transform;
						if( stage != null ) {
							stageDict.Add( name, stage );
						}
					}
				}
			}

			if( stage == null ){
				return;
			}

			foreach( string key in stageDict.Keys ) {
				if( key == name ) continue;
				stageDict[ key ].gameObject.SetActive( false );
			}
			stage.gameObject.SetActive( true );
			stage.Init();
			stage.SetPlayer( this );

			activeStage = stage;
		}
		
		protected void ResolveScript()
		{
			for( int i = 0; i < script.Length; i++ )
			{
				ScriptCommand cmd = script.Commands[ i ];
				if( cmd.Method == "@clear" )
				{
					cmd.Method = "@text";
					cmd.Attr.Set( "clear", "clear" );
				}
				if( cmd.Method == "@/text" )
				{
					cmd.Method = "@text";
					cmd.Attr.Set( "close", "close" );
				}
				if( cmd.Method == "@point" )
				{
					string name = cmd.Attr.GetValue( "name" );
					if( name == string.Empty ) continue;
					if( scriptPoints.ContainsKey( name ) ) continue;
					
					scriptPoints.Add( name, i );
				}
			}
		}
		
		public void SetStory( string path )
		{
			storyPath = path;
		}
		
		public void SetCallAction( System.Action<string> act )
		{
			callAction = act;
		}
		
		public void SetEndAction( System.Action act )
		{
			endAction = act;
		}
		
		protected void Play()
		{
			if( this.currentState != State.Stopped ){
				Debug.LogWarning( "Script is runnning.");
				return;
			}
			
			gameObject.SetActive( true );
			currentState = State.Next;
		}
		
		protected void Stop()
		{
			gameObject.SetActive( false );
			currentState = State.Stopped;
		}
		
		public void Pause()
		{
			this.currentState = State.Paused;
		}
		
		public void Resume()
		{
			if( this.currentState == State.Stopped )
			{
				Debug.LogWarning( "Script hasn't started" );
				return;
			}
			if( this.currentState != State.Paused && this.currentState != State.Waiting )
			{
				Debug.LogWarning( "Script state must be paused or waiting" );
				return;
			}
			gameObject.SetActive( true );
			SetColiderEnabled( true );
			currentState = State.Next;
		}
		
		public void Goto( string name ) {
			ScriptCommand cmd = new ScriptCommand();
			cmd.Method = "goto";
			cmd.Attr.Set( "name", name );
			EventGoto( cmd );
		}
		
		public void End()
		{
			currentState = State.Stopped;

			gameObject.SetActive( false );
			callAction = null;
			System.Action act = endAction;
			endAction = null;
			if( act != null )
			{
				act();
			}
		}
		
		protected void Update() 
		{
			int acted = 0;
			while( currentState == State.Next && acted < actionAtOnce )
			{
				acted++;
				currentIndex++;
				if( currentIndex >= script.Length ) 
				{
					End();
					return;
				}
				
				currentState = State.Playing;
				
				ScriptCommand cmd = script.Get( currentIndex );
				
				ReceiveEvent( cmd );
			}
		}
		
		public void OnTap()
		{
			if( autoPlay )  return;
			
			if( currentState == State.Waiting ){
				PlaySE( nextSound );
				Next();
			} 
			else {
				if( activeStage != null && currentState == State.Playing ) {
					activeStage.ReceiveTap();
				}
			}
		}
		
#endregion
		
#region Events

		void ReceiveEvent( ScriptCommand cmd )
		{
			currentState = State.Playing;
			if( cmd.Method == "@wait" )
			{
				EventWait( cmd );
			}
			else if( cmd.Method == "@call" ) 
			{
				EventCall( cmd );
			}
			else if( cmd.Method == "@point" ) 
			{
				EventPoint( cmd );
			}
			else if( cmd.Method == "@goto" ) 
			{
				EventGoto( cmd );
			}
			else if( cmd.Method == "@set" ) 
			{
				EventSet( cmd );
			}
			else if( cmd.Method == "@atlas" ) 
			{
				EventAtlas( cmd );
			}
			else if( cmd.Method == "@exit" )
			{
				EventExit( cmd );
			}
			else if( cmd.Method == "@stop" )
			{
				EventStop( cmd );
			}
			else if( cmd.Method == "@stage" ) {
				EventStage( cmd );
			}
			else if( cmd.Method == "@bgm" ) {
				EventBGM( cmd );
			}
			else if( cmd.Method == "@se" ) {
				EventSE( cmd );
			}
			else if( cmd.Method == "@auto" ) {
				EventAuto( cmd );
			}
			else if( cmd.Method == "@delay" ) {
				EventDelay( cmd.Attr.GetValueFloat( "duration" ) );
			}
			else if( cmd.Method == "@end" ) {
				End();
			}
			else
			{
				if( activeStage != null ) {
					activeStage.ReceiveEvent( cmd );
				} else {
					Next();
				}
			}
		}

		public void Next()
		{
			currentState = State.Next;
		}

#endregion

#region Resources
		
		protected UIAtlas AddAtlasInfo( string name )
		{
			if( name != string.Empty )
			{
				GameObject atlasObject = AssetLoader.Load<GameObject>( PathCharaResource + name + ".prefab" );

				if( atlasObject == null ) 
				{
					Debug.LogWarning( "Atlas cannot be loaded:" + name );
					return null;
				}
				UIAtlas atlasInfo = atlasObject.GetComponent<UIAtlas>();
	
				if( atlasInfo == null ) 
				{
					Debug.LogWarning( "Atlas cannot be loaded:" + name );
					return null;
				}

				atlasDict.Add( name, atlasInfo );

				return atlasInfo;
			}
			return null;
		}
		
		public bool GetAutoPlay()
		{
			return autoPlay;
		}

		public UIAtlas GetAtlas( string atlasName )
		{
			if( !atlasDict.ContainsKey( atlasName ) )
			{
				return AddAtlasInfo( atlasName );
			}
			return atlasDict[ atlasName ];
		}

		public DemoFXElement GetEffect( string fxName ) {
			if( fxDict.ContainsKey( fxName ) ) {
				return fxDict[ fxName ];
			}
			else if( fxName != string.Empty )
			{
				GameObject atlasObject = AssetLoader.Load<GameObject>( PathFXResource + fxName + ".prefab" );
				
				if( atlasObject == null ) 
				{
					Debug.LogWarning( "Atlas cannot be loaded:" + fxName );
					return null;
				}
				DemoFXElement atlasInfo = atlasObject.GetComponent<DemoFXElement>();
				
				if( atlasInfo == null ) 
				{
					Debug.LogWarning( "Atlas cannot be loaded:" + fxName );
					return null;
				}
				
				fxDict.Add( fxName, atlasInfo );
				
				return atlasInfo;
			}
			return null;
		}

		public UnityEngine.Texture GetBGTexture( string spriteName )
		{
			Texture tex = AssetLoader.Load<Texture>( PathBGResource + spriteName + ".png" );
			return tex;
		}

		public void SetColiderEnabled(bool enabled)
		{
			if( colider == null ) {
				return;
			}
			#if NOTOUCH
			#else
			if( autoPlay ) {
				colider.gameObject.SetActive( false );
				return;
			}
			colider.gameObject.SetActive( enabled );
			#endif
		}
#endregion
		
#region Events
		protected void EventAtlas( ScriptCommand cmd )
		{
			string name = cmd.Attr.GetValue( "name" );
			
			if( name != string.Empty )
			{
				GetAtlas( name );
			}
			
			Next();
		}
		
		protected void EventWait( ScriptCommand cmd )
		{
			PlaySE( waitSound );
			currentState = State.Waiting;
			if( autoPlay ) 
			{
				Next();
			}
		}

		protected void EventCall( ScriptCommand cmd )
		{
			if( callAction != null )
			{
				currentState = State.Paused;
				SetColiderEnabled( false );
				string arg = cmd.Attr.GetValue( "send" );
				callAction( arg );
			}
			else
			{
				Debug.Log( "Call Action is not set." );
				Next();
			}
		}

		protected void EventPoint( ScriptCommand cmd )
		{
			Next();
		}
		
		protected void EventGoto( ScriptCommand cmd )
		{
			string name = cmd.Attr.GetValue( "name" );
			string cond = cmd.Attr.GetValue( "if" );

			if( cond != string.Empty ) {
				if( GetFlag( cond ) == false ) {
					Next();
					return;
				}
			}

			if( name != string.Empty && scriptPoints.ContainsKey( name ) ) {
				currentIndex = scriptPoints[ name ];
			} else {
				Debug.LogWarning( "Point name not found:" + name );
			}
			Next();
		}

		protected void EventStage( ScriptCommand cmd ) {
			string name = cmd.Attr.GetValue( "name" );
			if( name != string.Empty ) {
				SetStage( name );
			}
			Next();
		}

		protected void EventExit( ScriptCommand cmd )
		{
			End();
		}
		
		protected void EventSet( ScriptCommand cmd )
		{
			string name = cmd.Attr.GetValue( "name" );
			bool value = cmd.Attr.HasKey( "value" ) == false ? true : cmd.Attr.GetValueBool( "value" );

			SetFlag( name, value );
			Next();
		}

		protected void EventSE( ScriptCommand cmd ) {
			string name = cmd.Attr.GetValue( "play" );
			PlaySE( name );
			Next();
		}

		protected void EventAuto( ScriptCommand cmd ) {
			bool stop = cmd.Attr.HasKey( "stop" );
			autoPlay = !stop;
			SetColiderEnabled( true );
			Next();
		}

		protected void EventBGM( ScriptCommand cmd ) {
			float duration = cmd.Attr.GetValueFloat( "duration" );
			if( cmd.Attr.HasKey( "play" ) ) {
				string name = cmd.Attr.GetValue( "play" );
				SoundManager.PlayBGM( name, 0, duration );
			} else if( cmd.Attr.HasKey( "resume" ) ) {
				string name = cmd.Attr.GetValue( "resume" );
				SoundManager.ResumedBGM( name, duration / 2, duration / 2 );
			} else if( cmd.Attr.HasKey( "stop" ) ) {
				SoundManager.StopBGM( duration );
			}
			Next();
		}

		protected void EventDelay( float delayTime ) {
			Delay( delayTime );
		}
		
		protected void EventStop( ScriptCommand cmd )
		{
			currentState = State.Playing;
		}

		protected void SetFlag( string k, bool val ) {
			if( scriptFlags.ContainsKey( k ) ) {
				scriptFlags[ k ] = val;
			} else {
				scriptFlags.Add( k, val );
			}
		}

		protected bool GetFlag( string k ) {
			if( scriptFlags.ContainsKey( k ) == false ) {
				return false;
			}
			return scriptFlags[ k ];
		}


		protected void PlaySE( string soundName ) {
			if( soundName != string.Empty ) {
				SoundManager.PlaySE( soundName );
			}
		}

		public void Delay( float delayTime ) {
			currentState = State.Playing;
			this.Invoke( "Next", delayTime );
		}


		public void SetVarString( string key, string val ) {
			if( scriptVariants.ContainsKey( key ) ) {
				scriptVariants[ key ] = val;
			} else {
				scriptVariants.Add( key, val );
			}
		}

		public string GetVarString( string key ) {
			if( scriptVariants.ContainsKey( key ) ) {
				return scriptVariants[ key ];
			}
			return string.Empty;
		}
#endregion
	}
	
	public class ScriptRef{
		
		public ScriptCommand[]	Commands;
		public int Length {
			get {
				return Commands == null ? 0 : Commands.Length;
			}
		}
		
		public string			Path;
		public string			Title;
		
		public ScriptCommand Get( int i )
		{
			if( i < Length && i < Commands.Length && i > -1 )
			{
				return Commands[ i ];
			}
			else
			{
				return null;
			}
		}
	}
	
	public class ScriptCommand 
	{
		public string			Method = string.Empty;
		public ScriptAttributes	Attr = new ScriptAttributes();
		
		public bool HasKey( string key )
		{
			return Attr.HasKey( key );
		}
		public string GetValue( string key )
		{
			return Attr.GetValue( key );
		}
		
		public int GetValueInt( string key )
		{
			return Attr.GetValueInt( key );
		}
		
		public float GetValueFloat( string key )
		{
			return Attr.GetValueFloat( key );
		}
		public bool GetValueBool( string key )
		{
			return Attr.GetValueBool( key );
		}
		public override string ToString ()
		{
			string	str = string.Empty;
			foreach( string key in Attr.GetKeys() ){
				str += key + ":" + Attr.GetValue( key ) + " ";
			}
			
			return "Method:" + Method + "  " + str;
		}
	}
	
	
	public class ScriptAttributes
	{
		protected Dictionary< string, string > attr = new Dictionary< string, string > ();
		
		protected static Dictionary<string, float> keywords = new Dictionary<string, float> {
			{ "instant", 0f },
			{ "fast", .2f },
			{ "normal", 0.5f },
			{ "slow", 0.7f },
		};
		
		public Dictionary< string, string >.KeyCollection GetKeys()
		{
			return attr.Keys;
		}

		public void Set( string key, string value = "" )
		{
			Add( key, value );
		}
		public void Add( string key, string value )
		{
			if( attr.ContainsKey( key ) )
			{
				attr[ key ] = value;
			}
			else
			{
				attr.Add( key, value );
			}
		}
		
		public bool HasKey( string key )
		{
			return attr.ContainsKey( key );
		}
		
		public string GetValue( string key )
		{
			if( attr.ContainsKey( key ) == false )
			{
				return string.Empty;
			}
			return attr[ key ];
		}
		
		public int GetValueInt( string key )
		{
			string val = GetValue( key );
			
			if( val == string.Empty )
			{
				return 0;
			}
			
			int result = 0;
			
			bool ret = int.TryParse( val, out result );
			
			if( !ret )
			{
				return 0;
			}
			
			return result;
		}
		
		public float GetValueFloat( string key )
		{
			string	val = GetValue( key );
			float	ratio = 1;
			
			if( val == string.Empty )
			{
				return 0;
			}
			
			if( keywords.ContainsKey( val ) ) return keywords[ val ];
			
			if( val.EndsWith( "%" ) ) {
				val = val.TrimEnd( "%".ToCharArray() );
				ratio = 0.01f;
			}
			
			float result = 0;
			
			bool ret = float.TryParse( val, out result );
			
			if( !ret )
			{
				return 0;
			}
			
			return result * ratio;
		}

		public bool GetValueBool( string key )
		{
			string val = GetValue( key );
			
			if( val == string.Empty )
			{
				return false;
			}
			
			bool result = false;
			
			bool ret = bool.TryParse( val, out result );
			
			return ret == false ? false : result;
		}
	}

}
