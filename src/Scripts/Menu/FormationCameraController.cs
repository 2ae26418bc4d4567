/*
 * Moves the formation screen's orthographic camera between the Front, Back and Top presets, using
 * the enum value as the index into each per-location array. OnEnable restores the location saved
 * in PlayerPrefs and snaps there. During play, Update tweens over cameraChangeTime when targetLoc
 * changes; in the editor, through ExecuteInEditMode, it snaps every frame. Each placement saves
 * the location back to PlayerPrefs.
 */
using UnityEngine;
using System;
using Common;

namespace Menu {

	/// <summary>
	/// Formation画面用カメラ移動コントローラ.
	/// </summary>
	[ExecuteInEditMode]
	public class FormationCameraController : MonoBehaviour
	{
		protected const float AspectMin = 1.5f;
		protected const float AspectMax = 1.7778f;
		protected const float invScale = 1f / (AspectMax - AspectMin);

		public enum CameraLocation {
			Front = 0,
			Back,
			Top,
		};

		protected CameraLocation location;
		public CameraLocation targetLoc;

		public GameObject	cameraRoot;
		public Camera	mainCamera;

		public float[]	cameraOrthoSize;
		public Vector3[]	cameraPos;
		public Vector3[]	cameraRotate;
		public float cameraChangeTime = 0.1f;

		// 16:9を起準時の差分値を UnitsSizeの値に合わせて処理する.
		/// <summary>
		/// 16:9との差分値C.Z.
		/// </summary>
		public float[]	hdScreenZOfs;

		/// <summary>
		/// 16:9との差分値C.O.S.
		/// </summary>
		public float[]	hdScreenOrthoOfs;

		void OnEnable ()
		{
			// A saved string that names no CameraLocation makes Enum.Parse throw.
			location = (CameraLocation)Enum.Parse(typeof(CameraLocation),PlayerPrefs.GetString("FormationType","Front"));
			targetLoc = location;

			SetCameraLocation(false);
		}

		void Update ()
		{
			if (Application.isPlaying) {
				if (targetLoc != location) {
					location = targetLoc;
					SetCameraLocation ();
				}
			} else {
				location = targetLoc;
				SetCameraLocation (false);
			}
		}

		/// <summary>
		/// Sets the camera location.
		/// </summary>
		/// <param name="willTween">If set to <c>true</c> will tween.</param>
		protected void SetCameraLocation(bool willTween = true) {
			// Each per-location array needs an entry for every CameraLocation value.
			float cameraOrthoSize = GetCameraOrthoSize ();
			Vector3 cameraPos = GetCameraPos ();
			Vector3 cameraRotation = GetRootRotation ();

			if (willTween) {
				iTween.MoveTo (mainCamera.gameObject, iTween.Hash (
					"position", cameraPos,
					"time", cameraChangeTime,
					"islocal", true));
				iTween.RotateTo (cameraRoot, cameraRotation, cameraChangeTime);
			} else {
				mainCamera.transform.localPosition = cameraPos;
				cameraRoot.transform.rotation = Quaternion.Euler (cameraRotation);
			}

			// The ortho size is set at once even when position and rotation are tweened.
			mainCamera.orthographic = true;
			mainCamera.orthographicSize = cameraOrthoSize;

			PlayerPrefs.SetString ("FormationType", location.ToString ());
			PlayerPrefs.Save ();
		}

		/// <summary>
		/// 各方向ごとの16:9からの調整値を取得.
		/// </summary>
		/// <returns>The aspect scale.</returns>
		protected float GetAspectScale() {
			return 1f;
		}

		/// <summary>
		/// Ortho値を補正.
		/// </summary>
		protected float GetCameraOrthoSize() {
			float hdSize = GetAspectScale ();
			// With an aspect scale of 1, preset 5 and offset 0.4 give 5.4.
			return cameraOrthoSize [(int)location] + hdScreenOrthoOfs [(int)location] * hdSize;
		}

		/// <summary>
		/// 位置を補正.
		/// </summary>
		/// <returns>The position.</returns>
		protected Vector3 GetCameraPos() {
			Vector3 pos = cameraPos[(int)location];
			float hdSize = GetAspectScale ();
			pos.z += hdScreenZOfs [(int)location] * hdSize;
			return pos;
		}

		/// <summary>
		/// 角度情報.
		/// </summary>
		/// <returns>The root rotation.</returns>
		protected Vector3 GetRootRotation() {
			return cameraRotate [(int)location];
		}

		/// <summary>
		/// カメラを切り替え.
		/// </summary>
		/// <remarks>
		/// 切り替え中でも、最後に押したターゲットに切り替えるようにしている.
		/// </remarks>
		public void SwitchCamera() {
			// Cycles Front, Back, Top, Front; it counts from location rather than targetLoc, so
			// repeated calls before Update runs name the same next preset.
			targetLoc = (CameraLocation)(((int)location + 1) % Enum.GetValues (typeof(CameraLocation)).Length);
		}

		/// <summary>
		/// Gets the camera location.
		/// </summary>
		/// <returns>The camera location.</returns>
		public CameraLocation GetCameraLocation() {
			return targetLoc;
		}
	}
}
