using UnityEngine;

/// <summary>
/// unity3d の2D機能に対応してないと思われる
/// flipを無意味だと判断しているらしい疑惑が出てきた
/// ような行動をしているので擬似的にzをフリップさせる
/// </summary>
public class PseudoZFlip : MonoBehaviour {
	private bool	isFlip = false;
	// Use this for initialization
	void Start () {
		if(!isFlip){
			GameObject	parentObj	= transform.parent.gameObject;
			if (parentObj)
			{
				if(parentObj.transform.localScale[2] < 0){
					Vector3	euler	= transform.localEulerAngles;

					// Turning 180 degrees about Y stands in for a z flip without touching the
					// scale.
					transform.localRotation	= Quaternion.Euler(euler[0],euler[1] + 180.0f,euler[2]);
				}
			}
			isFlip	= true;
		}
	}
	// Update is called once per frame
	void Update () {

	}
}
