/*
 * Fades a UIWidget's alpha linearly from its current value to a target over a set time, stepped in
 * Update. When the time is up it hides the object if the target is zero, then runs the completion
 * callback.
 */
using UnityEngine;
using System;

namespace Demo
{
	[RequireComponent(typeof(UIWidget))]
	public class WidgetFader : MonoBehaviour {
		protected UIWidget	targetWidget;
		protected bool		active;
		protected float		fadeTo;
		protected float		duration;
		protected Action	onComplete;
		protected float		startValue;
		protected float		elapsedTime;
		
		public void FadeTo( float a, float duration = 1, Action onComplete = null ) {
			gameObject.SetActive( true );
			if( targetWidget == null ) targetWidget = GetComponent< UIWidget >();
			fadeTo = a;
			this.duration = duration;
			this.onComplete = onComplete;
			startValue = targetWidget.alpha;
			elapsedTime = 0;
			active = true;
		}

		protected void Awake() {
			targetWidget = GetComponent< UIWidget >();
			active = false;
		}
		
		protected void Update() {
			if( active == false ) return;
			
			float tick = Time.deltaTime;
			elapsedTime += tick;
			if( elapsedTime > duration ) {
				elapsedTime = duration;
			}
			// With start 1, target 0, duration 0.5 and elapsed 0.25, alpha is 0.5; a zero or
			// negative duration jumps straight to the target.
			targetWidget.alpha = duration > 0 ? ( elapsedTime / duration ) * ( fadeTo - startValue ) + startValue : fadeTo;
			
			if( elapsedTime >= duration ) {
				OnEnd();
			}
		}

		protected void OnEnd() {
			active = false;

			// Only a target of exactly 0 hides the object; FadeTo turns it back on.
			if( fadeTo == 0 ) {
				gameObject.SetActive( false );
			}
			if( onComplete != null ) {
				onComplete();
			}
		}
	}
}
