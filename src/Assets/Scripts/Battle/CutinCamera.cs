/*
 * Spawns a copy of the cut-in template under this object, initialises it from a path, and destroys
 * that copy on request.
 */
using UnityEngine;

namespace Battle{
public class CutinCamera : MonoBehaviour {

	public  CutinManager	cutinManager;
	protected GameObject 	cutinObj;

	public GameObject CutinObj{
		get{ return cutinObj;}
	}

	public void Init( string path ){
		cutinObj = (GameObject)Instantiate(cutinManager.gameObject);
		if( cutinObj != null ){
			// False keeps the copy's local pose relative to this object instead of its world pose.
			cutinObj.transform.SetParent ( transform , false );	// 親子でローカル化
			CutinManager cutin = cutinObj.GetComponent<CutinManager>();
			cutin.Init( path );
		}
	}

	public void CutinDestroy(){
		if( cutinObj != null ){
			Destroy( cutinObj );
		}

	}
}
}
