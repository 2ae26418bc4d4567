/*
 * Fades a colored widget in or out on story commands, then lets the story continue through Next or
 * DelayNext once the fade time has passed. ReceiveEvent first turns shorthand flags into duration
 * and color attributes, then picks show, hide or an immediate Next.
 */
using UnityEngine;
using Util;
using Color = UnityEngine.Color;

namespace Demo {
	public class DemoFaderElement : StoryElement {
		public UIWidget colorSprite;
		public AnimationDriver driver;

		protected static float defaultFadetime = 0.7f;

		void Awake () {
		}

		public override void OnInit() {
			if ( this.colorSprite ) { 
				this.colorSprite.color = Color.black;
				this.colorSprite.alpha = 0;
			}
		}

		public override void ReceiveEvent (ScriptCommand cmd)
		{
			currentState = State.Active;
			SolveCommand(cmd);
			if ( cmd.Attr.HasKey("show") ) {
				EventShow(cmd);
			}else if ( cmd.Attr.HasKey("hide") ) {
				EventHide(cmd);
			}else{
				Next ();
			}
		}

		protected void SolveCommand(ScriptCommand cmd)
		{
			// Later checks overwrite earlier ones: a command flagged both fast and slow ends up
			// with duration slow.
			if ( cmd.HasKey("instant") ) { cmd.Attr.Set("duration", "instant");}
			if ( cmd.HasKey("fast") ) { cmd.Attr.Set("duration", "fast");}
			if ( cmd.HasKey("slow") ) { cmd.Attr.Set("duration", "slow");}
			if ( cmd.HasKey("normal") ) { cmd.Attr.Set("duration", "normal");}
			
			if ( cmd.HasKey("black") ) { cmd.Attr.Set("color", "black");}
			if ( cmd.HasKey("white") ) { cmd.Attr.Set("color", "white");}
		}
		
		public void EventShow(ScriptCommand cmd)
		{
			float fadeTime = cmd.Attr.HasKey("duration") ? cmd.Attr.GetValueFloat("duration") : defaultFadetime;
			Color col = StoryPlayer.GetColor( cmd.Attr.GetValue("color") );
			this.colorSprite.color = col;
			this.colorSprite.alpha = 0;
			AnimateNGUI.FadeTo( colorSprite.gameObject, fadeTime, 1);
			// With zero duration the story continues at once; otherwise it waits out the same time
			// as the fade, 0.7 s by default.
			if ( fadeTime == 0 ) {
				this.Next();
			}else{
				this.DelayNext( fadeTime );
			}
		}
		
		public void EventHide(ScriptCommand cmd)
		{
			float fadeTime = cmd.Attr.HasKey("duration") ? cmd.Attr.GetValueFloat("duration") : defaultFadetime;
			Color col = StoryPlayer.GetColor( cmd.Attr.GetValue("color") );
			// Unlike show, the color is replaced only when the command has a color key; otherwise
			// the fade-out keeps the widget's current color.
			if ( cmd.HasKey("color") ) {
				this.colorSprite.color = col;
			}
			this.colorSprite.alpha = 1;
			AnimateNGUI.FadeTo( colorSprite.gameObject, fadeTime, 0);
			if ( fadeTime == 0 ) {
				this.Next();
			}else{
				this.DelayNext( fadeTime );
			}
		}
	}
}
