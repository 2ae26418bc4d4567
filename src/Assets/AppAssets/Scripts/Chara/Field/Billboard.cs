/*
 * Runs in edit mode and at play time. On every LateUpdate it turns the sprite object toward the
 * camera (Camera.main unless targetCamera is set) and places it at its parent's position plus a
 * horizontal offset. It moves the shadow plane by a fraction of that offset, then calls
 * CheckDirection. CheckDirection picks the front or back skeleton and mirrors x scale depending on
 * where the camera lies relative to charaForward. A parent transform is required, and nothing
 * happens when no camera is found.
 */
using UnityEngine;

namespace Chara {
    [ExecuteInEditMode]
    public class Billboard : MonoBehaviour
    {
        public Transform shadowPlane;
        public GameObject FrontSkeleton;
        public GameObject BackSkeleton;
        public Camera targetCamera;
        /// <summary>
        /// Local-space offset. After rotation into world space its height is discarded, so it only
        /// shifts the sprite horizontally.
        /// </summary>
        public Vector3 spriteOffset = new Vector3(0.0f, 0.0f, 0.5f);
        public float shadowOffsetFactor = 0.5f;
        public Vector3 charaForward = Vector3.forward;
        public bool cameraBillboard = true;

        /// <summary>
        /// Only meshes whose current layer starts with Player get renamed to this layer, and only
        /// when a skeleton swap occurs.
        /// </summary>
        protected string sortingLayerName = "Player";
        // Use this for initialization
        void Start() {
        }

        /// <summary>
        /// Both stay visible only until the next CheckDirection with a camera, which deactivates
        /// one of them whichever side the camera is on.
        /// </summary>
        public void ShowBothSide() {
            FrontSkeleton.SetActive(true);
            BackSkeleton.SetActive(true);
        }

        public void SetCameraBillboard(bool enabled) {
            this.cameraBillboard = enabled;
        }


        public void SetSortingLayerName(string name) {
            this.sortingLayerName = name;
        }

        protected void SetSortingLayer(GameObject obj) {
            SortingLayeredMesh[] meshes = obj.GetComponentsInChildren<SortingLayeredMesh>();
            foreach (SortingLayeredMesh mesh in meshes) {
                if (mesh.sortingLayerName.StartsWith("Player")) {
                    mesh.SetSortingLayerName(sortingLayerName);
                }
            }
        }

        [ExecuteInEditMode]
        void LateUpdate() {
            Camera camera = Camera.main;
            if (targetCamera != null)
                camera = targetCamera;

            if (camera != null) {
                Vector3 cameraVector = camera.transform.position;

                cameraVector.Normalize();
                //求めた右ベクトルから、上ベクトルを求める	
                Vector3 right = Vector3.Cross(cameraVector, new Vector3(0, -1, 0));
                Vector3 upVector = Vector3.Cross(cameraVector, right);

                // Using the camera's own up direction for LookAt keeps the sprite upright relative
                // to the screen.
                upVector = camera.transform.rotation * Vector3.up;
                if (cameraBillboard)
                    this.transform.LookAt(camera.transform.position, upVector);


                // After LookAt, local +z points at the camera. So the default (0, 0, 0.5) moves
                // the sprite half a unit toward the camera horizontally, and the shadow moves 0.25
                // with the default factor of 0.5.
                Vector3 offset = this.transform.TransformDirection(spriteOffset);
                offset.y = 0;
                Vector3 newpos = this.transform.parent.transform.position;
                //オフセットの修正
                this.transform.position = newpos + offset;

                if (shadowPlane != null) {
                    shadowPlane.transform.position = newpos + (offset * shadowOffsetFactor);
                }

                CheckDirection();
            }
        }

        /// <summary>
        /// When cameraBillboard is off, the facing direction is fixed at world +x instead of the
        /// direction toward the camera. A positive dot with charaForward means the camera is in
        /// front, so the front skeleton shows. The swap only happens when the wrong skeleton is
        /// active, and layers are reassigned only then.
        /// </summary>
        void CheckDirection() {
            Camera camera = Camera.main;
            if (targetCamera != null)
                camera = targetCamera;

            Vector3 targetDir = new Vector3(1, 0, 0);
            if (cameraBillboard) {
                Vector3 targetPos = camera.transform.position;
                Vector3 charaPos = this.transform.parent.transform.position;
                targetDir = targetPos - charaPos;
                targetDir.Normalize();
            }

            float dot = Vector3.Dot(charaForward, targetDir);

            if (FrontSkeleton != null && BackSkeleton != null)
                if (dot > 0) {
                    if (BackSkeleton.activeSelf) {
                        FrontSkeleton.SetActive(true);
                        BackSkeleton.SetActive(false);
                        SetSortingLayer(FrontSkeleton);
                    }
                }
                else {
                    if (FrontSkeleton.activeSelf) {
                        BackSkeleton.SetActive(true);
                        FrontSkeleton.SetActive(false);
                        SetSortingLayer(BackSkeleton);
                    }
                }


            // The side of the camera is taken from the sign against the left vector. Scale x is
            // negated only when its sign disagrees, so its magnitude is kept and repeated frames
            // do not flip it back and forth.
            Vector3 left = Vector3.Cross(targetDir, Vector3.up);
            float leftDot = Vector3.Dot(charaForward, left);
            Vector3 scale = this.transform.localScale;
            if (leftDot < 0) {
                if (scale.x > 0) {
                    scale.x *= -1;
                    this.transform.localScale = scale;
                }
            } else {
                if (scale.x < 0) {
                    scale.x *= -1;
                    this.transform.localScale = scale;
                }
            }
        }


    }
}
