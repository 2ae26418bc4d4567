/*
 * Lets other code remove this drop icon's GameObject, including its children.
 */
using UnityEngine;

public class DropIconController : MonoBehaviour {
	public void DestroySelf(){
		Destroy(gameObject);
	}
}
