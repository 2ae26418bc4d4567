/*
 * Whenever inspector values change, hides every descendant from the hierarchy unless editable is
 * set, in which case it clears their flags.
 */
using UnityEngine;

public class LockObjects : MonoBehaviour {

	public bool editable = true;

	void OnValidate(){

		var children = this.transform.GetComponentsInChildren<Transform>();

		foreach(var child in children){
			if (child != this.transform){
				if (editable){ child.gameObject.hideFlags = 0; }
				else{ child.gameObject.hideFlags = HideFlags.HideInHierarchy; }
			}
		}
	}
	
}
