using UnityEngine;

[ExecuteInEditMode]
public class EffectBillboard : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		Camera camera = Camera.main;
		if (camera != null)
		{
			Vector3 targetVec = camera.transform.position;
			// Treats the camera position as a direction from the world origin, not from this
			// object.
			targetVec.Normalize();
			Vector3 upVec = Vector3.Cross(targetVec, new Vector3(0.0f, 1.0f, 0.0f));
			Vector3 cross = Vector3.Cross(targetVec, upVec);

			transform.LookAt(camera.transform.position, cross);
		}
	}
}
