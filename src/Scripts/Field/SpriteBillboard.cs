/*
 * Each LateUpdate, turns this object so its forward and up are forvec and upvec rotated by the
 * main camera's rotation, keeping it aligned with that camera.
 */
using UnityEngine;

public class SpriteBillboard : MonoBehaviour
{
	public Vector3 upvec;
	public Vector3 forvec;


	void LateUpdate ()
	{
		//カメラを取得
		Camera cameraObj = Camera.main;

		if (cameraObj != null) {
			//カメラの上方向と前方向を取得.
			Vector3 camera_upvec = ((cameraObj.transform.rotation) * upvec);
			Vector3 camera_forvec = ((cameraObj.transform.rotation) * forvec);

			//指定した上方向と前方向に向かせる.
			this.transform.LookAt (this.transform.position + camera_forvec, camera_upvec);
		}
	}
}
