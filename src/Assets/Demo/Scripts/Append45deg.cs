/*
 * At Start, if the parent's local Z scale is negative, adds 45 degrees to this object's local Y
 * rotation, guarded so it happens once.
 */
using UnityEngine;

public class Append45deg : MonoBehaviour {

	private bool isFlip;
	
	// Use this for initialization
	void Start () {
		if( isFlip == false ) {
			GameObject p = this.gameObject.transform.parent.gameObject;
			if( p ) {
				if( p.transform.localScale[ 2 ] < 0 ) {
					Vector3 current = this.gameObject.transform.localEulerAngles;
					this.gameObject.transform.localRotation = Quaternion.Euler( current [ 0 ] , current [ 1 ] + 45, current [ 2 ] );
				}
			}
			
			isFlip = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
