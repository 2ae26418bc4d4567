/*
 * Drives a character's NGUI display: a base sprite and an optional over sprite kept at the same
 * size, flip and atlas, plus a talker object and a tween driver. Each member writes only to the
 * references that are assigned and skips null ones. SetAtlas switches both sprites at once,
 * SetBase and SetOver change names within the current atlas, and Reset clears everything for
 * reuse.
 */
using UnityEngine;

namespace Demo {
	public class DemoCharacterSprite {
		public string shortName = string.Empty;
		public string position = string.Empty;

		public UISprite baseSprite;
		public UISprite overSprite;
		public UIWidget groupWidget;
		public Util.AnimationDriver driver;
		public GameObject talker;

		protected UIAtlas _atlas;
		public UIAtlas atlas {
			get { return this._atlas; }
			protected set { this._atlas = value; }
		}
		
		protected int _width;
		public int width {
			get { return _width; }
			// Both dimensions are pushed on every set, so setting width alone also writes the
			// stored height (0 until it is first set) to the sprites.
			set { _width = value; ApplySize();}
		}

		protected int _height;
		public int height {
			get { return _height;}
			set {_height = value; ApplySize();}
		}

		protected void ApplySize() {
			if ( this.baseSprite != null ) {
				this.baseSprite.width = this.width;
				this.baseSprite.height = this.height;
			}
			if ( this.overSprite != null ) {
				this.overSprite.width = this.width;
				this.overSprite.height = this.height;
			}
		}

		protected bool _flip;

		public bool flip {
			get { return _flip; }
			set {_flip = value;
			if ( this.baseSprite != null ) {
				this.baseSprite.flip = !_flip ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
			}
			if ( this.overSprite != null ) {
				this.overSprite.flip = !_flip ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
			}}
		}

		public void Reset() {
			if ( this.baseSprite != null ) {
				this.baseSprite.atlas = null;
				this.baseSprite.spriteName = string.Empty;
			}
			if ( this.overSprite != null ) {
				this.overSprite.atlas = null;
				this.overSprite.spriteName = string.Empty;
			}
			this.atlas = null;
			// Goes through the flip property so both sprites are unflipped too; width and height
			// are left as they were.
			this.flip = false;
			if ( this.talker != null ) this.talker.SetActive(false);
		}

		public void ShowTalker() {
			if ( this.talker != null ) this.talker.SetActive(true);
		}
		
		public void HideTalker() {
			if ( this.talker != null ) this.talker.SetActive(false);
		}

		public void PlayTweens( string name, float duration, bool forward ) {
			if ( driver != null ) driver.PlayTweens( name, duration, forward );
		}

		public void SetBase( string spriteName ) {
			// Passes a null atlas, so the sprite keeps whichever atlas it already has and only its
			// name changes.
			this.SetBase(spriteName, null);
		}

		public void SetOver ( string spriteName ) {
			this.SetOver(spriteName, null);
		}

		protected void SetBase( string spriteName, UIAtlas atlas = null ) {
			if ( this.baseSprite != null ) {
				if ( atlas != null ) this.baseSprite.atlas = atlas;
				this.baseSprite.spriteName = spriteName;
			}
		}

		protected void SetOver( string spriteName, UIAtlas atlas = null ) {
			if ( this.overSprite != null ) {
				if ( atlas != null ) this.overSprite.atlas = atlas;
				this.overSprite.spriteName = spriteName;
			}
		}

		/// <summary>
		/// overName defaults to empty, so switching atlas without an over name blanks the over
		/// sprite.
		/// </summary>
		public void SetAtlas(UIAtlas atlas, string spriteName, string overName = "") {
			this.SetBase(spriteName, atlas);
			this.SetOver(overName, atlas);
			this.atlas = atlas;
		}
	}
}
