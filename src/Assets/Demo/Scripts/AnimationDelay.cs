/*
 * Hides all children on Awake, then counts delayTime down by frame time and turns every child back
 * on once it reaches zero; a negative starting value leaves them hidden.
 */
using UnityEngine;

public class AnimationDelay : MonoBehaviour {
	public float delayTime = 1;
	private bool working = true;
	
	// Use this for initialization
	void Awake () {
		
		SetChildrenActive( false );
		
	}
	
	// Update is called once per frame
	void Update () {
		if( delayTime >= 0 && working ) {
			delayTime -= Time.deltaTime;
			
			if( delayTime <= 0 ) {
				SetChildrenActive( true );
				// Stops the countdown so the children are activated only once.
				working = false;
			}
		}
	}
	private void SetChildrenActive( bool active ) {
		int c = gameObject.transform.childCount;
		
		for( int n = 0; n < c; n++ ) {
			Transform trans = gameObject.transform.GetChild( n );
			
			trans.gameObject.SetActive( active );
		}
	}
}
