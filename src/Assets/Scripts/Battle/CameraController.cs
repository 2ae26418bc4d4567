/*
 * Positions a child camera on a fixed diagonal offset scaled for tall screens, and during skills
 * tweens it and this rig to frame a unit and its targets. ResetCamera sets the resting pose, and
 * BeginSkillEffect and EndSkillEffect animate away from it and back with iTween. Every positioning
 * method calls GetCamera first so that the cached child camera exists before it is used.
 */
using UnityEngine;
using Chara;

using System.Collections.Generic;

namespace Battle {
/// <summary>
/// Start and OnEnable also run in the editor, so the resting pose is applied while editing.
/// </summary>
[ExecuteInEditMode]
public class CameraController : MonoBehaviour {
	protected Camera targetCamera;

	protected Vector3 cameraBasePos_ = new Vector3( 18.0f, 18.0f, 18.0f );
	protected Vector3 cameraTargetOffset_ = new Vector3( -0.1f, 0.4f, 0);
	public float fieldOfView = 20.0f;
	protected float screenScale = 1.0f;

	// Use this for initialization
	public void Start () {
		ResetCamera ();
	}

	public void ResetCamera(){
		// Aspect ratio drives a zoom-out factor: a screen 1920 tall by 1080 wide gives 1.78 / 1.5
		// ≈ 1.19, while any landscape screen falls below 1 and is clamped to 1.
		float scale = (float)Screen.height / (float)Screen.width;
		screenScale = scale / 1.5f;
		if( screenScale < 1.0f)
		{
			screenScale = 1.0f;
		}
		transform.position = Vector3.zero;
		GetCamera ();
		targetCamera.fieldOfView = fieldOfView;
		targetCamera.gameObject.transform.position = cameraBasePos_ * screenScale;
		targetCamera.gameObject.transform.LookAt( cameraTargetOffset_ * screenScale, Vector3.up );
	}

	public void OnEnable(){
		ResetCamera ();
	}
	
	protected void GetCamera(){
		if( targetCamera == null ) {
			// GetComponentInChildren also checks this object itself, and the first camera found is
			// cached until the field is cleared.
			targetCamera = GetComponentInChildren<Camera>();
		}
	}
	
	// Update is called once per frame
	public void Update () {
	}
	
	public void BeginSkillEffect( UnitController unit, float time, int cameraMode ) {
		GetCamera ();
		List<Vector3> positions = new List<Vector3>();
		positions.Add( unit.gameObject.transform.position );
		foreach( UnitController target in unit.Targets ) {
			positions.Add( target.gameObject.transform.position );
		}

		// Sentinels at plus and minus 1e10 so that the first position overwrites both corners.
		Vector3 min = new Vector3( 10e+9f, 10e+9f, 10e+9f );
		Vector3 max = new Vector3( -10e+9f, -10e+9f, -10e+9f );
		foreach( Vector3 pos in positions ) {
			if( min.x > pos.x ) min.x = pos.x;
			if( min.y > pos.y ) min.y = pos.y;
			if( min.z > pos.z ) min.z = pos.z;
			if( max.x < pos.x ) max.x = pos.x;
			if( max.y < pos.y ) max.y = pos.y;
			if( max.z < pos.z ) max.z = pos.z;
		}

		Vector3 center = (min + max) / 2;
		Vector3 size = max - min;
		// The spread of the group sets the zoom: a box diagonal of 6 gives 0.5 + 0.4 = 0.9, and a
		// lone unit with no targets gives 0.5.
		float zoom = 0.5f + size.magnitude/6.0f*0.4f;
		Common.Debug.Log("Zoom:" + zoom.ToString());
		Vector3 newCameraPos = cameraBasePos_ * zoom * screenScale;
		Vector3 newTargetPos = (center + cameraTargetOffset_) * screenScale;
		// The camera moves in space local to this rig, while the rig itself slides so that the
		// view is aimed at the group's centre.
		iTween.MoveTo(targetCamera.gameObject, iTween.Hash("position", newCameraPos, "time", time, "islocal", true));
		iTween.MoveTo( gameObject, newTargetPos, time );
		if (unit.areaId == 1 && cameraMode == 1) {
			iTween.RotateTo (gameObject, iTween.Hash ("y", 90, "time", time));
		}

	}
	public void EndSkillEffect( float time ) {
		GetCamera ();
		Vector3 newCameraPos = cameraBasePos_ * screenScale;
		Vector3 newTargetPos = cameraTargetOffset_ * screenScale;
		iTween.MoveTo( targetCamera.gameObject, iTween.Hash("position", newCameraPos, "time", time, "islocal", true) );
		iTween.MoveTo( gameObject, newTargetPos, time );
		iTween.RotateTo(gameObject , new Vector3 (0, 0,0), time);
	}
}
}
