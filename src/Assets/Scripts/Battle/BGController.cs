using UnityEngine;
using Common;

namespace Battle{
	/// <summary>
	/// 戦闘中の背景制御を行うコントローラです
	/// </summary>
	public class BGController : MonoBehaviour 
	{
		/// <summary>
		/// メインカメラ
		/// </summary>
		protected Camera mainCamera_;

		/// <summary>
		/// 背景に使うオブジェクトの配置
		/// </summary>
		public GameObject[] baseObjects_;

		/// <summary>
		/// 背景に使うオブジェクトの配置
		/// </summary>
		public GameObject[] fixedObjects_;

		/// <summary>
		/// 背景に使うオブジェクトの配置
		/// </summary>
		public GameObject[] cullableObjectsN_;

		/// <summary>
		/// 背景に使うオブジェクトの配置
		/// </summary>
		public GameObject[] cullableObjectsS_;

		/// <summary>
		/// 背景に使うオブジェクトの配置
		/// </summary>
		public GameObject[] cullableObjectsE_;

		/// <summary>
		/// 背景に使うオブジェクトの配置
		/// </summary>
		public GameObject[] cullableObjectsW_;

		void Start () {
        }

        void Update () {
			CullingObjects();
        }

		/// <summary>
		/// オフスクリーンのオブジェクト解放
		/// </summary>
		private void CullingObjects(){
			if(mainCamera_ == null){
				// Looked up only while unset, so a destroyed camera compares equal to null and is
				// found again on the next frame.
				mainCamera_ = Camera.main;
			}

			// カメラが向いている方向
			Vector3 cameraVec;
			// This is the camera's forward direction in this object's local space. Only the sign
			// of x is used.
			cameraVec = mainCamera_.transform.TransformDirection(Vector3.forward);
			// 陣が向いている方向
			cameraVec = this.transform.InverseTransformDirection(cameraVec);

			// 向いているわけではないがわかりやすく分岐
			if(cameraVec.x >= 0.0f){
				// An x of 0 or more hides the E set and shows the W set; a negative x does the
				// reverse. This runs every frame.
				SetActive(ref cullableObjectsE_, false);
				SetActive(ref cullableObjectsW_, true);
			} else
			if(cameraVec.x < 0.0f){
				SetActive(ref cullableObjectsE_, true);
				SetActive(ref cullableObjectsW_, false);
			}
		}

		/// <summary>
		/// 一連の背景オブジェクトのアクティブ状態を変更します
		/// </summary>
		private void SetActive(ref GameObject[] objects, bool active){
			// Every element must be non-null, because a null entry throws here.
			foreach(GameObject obj in objects){
				obj.SetActive(active);
			}
		}
	}
}
