/*
 * A story effect that reports through OnNext and OnEnd: a Once effect sums frame time in Update
 * and, after duration seconds, fires OnNext, then OnEnd, and destroys its GameObject; a Permanent
 * effect schedules OnNext via Invoke in Play and stays until End is called.
 */
using UnityEngine;

namespace Demo {
	public class DemoFXElement : StoryElement {
		public System.Action OnEnd;
		public System.Action OnNext;

		public enum Type { Permanent, Once };
		public Type playingType = Type.Once;
		public float duration = 1.0f;
		
		protected float elapsed;
		
		public override void OnInit ()
		{
			elapsed = 0.0f;
		}
		
		public void Play()
		{
			currentState = State.Active;
			if ( playingType == Type.Permanent ) {
				Invoke("GoNext", 0f);
			}
		}
		
		public void GoNext()
		{
			if ( OnNext != null ) OnNext();
		}
		
		public void End()
		{
			if ( OnEnd != null ) OnEnd();
			GameObject.Destroy(this.gameObject);
		}
		
		void Start () {
		}
		
		void Update () 
		{
			if ( playingType == Type.Once ) {
				elapsed += Time.deltaTime;
				if ( duration <= elapsed) {
					if ( OnNext != null ) GoNext();
					End();
				}
			}
		}
	}
}
