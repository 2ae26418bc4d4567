/*
 * Places the main camera to suit the current screen shape each time the component is enabled. It
 * resets a parent root, then measures the screen's height-to-width ratio and blends between two
 * preset positions by that ratio. Finally it applies a fixed rotation and switches the camera to
 * orthographic with a set size.
 */
using UnityEngine;

/// <summary>
/// カメラの自動位置合わせ
/// </summary>
public class CameraLocator : MonoBehaviour
{
    protected const float AspectMin = 1.5f;
    protected const float AspectMax = 1.7778f;
    /// <summary>
    /// Reciprocal of the ratio span, about 3.6, so the subtraction below maps 1.5..1.7778 onto 0..1
    /// with a single multiply.
    /// </summary>
    protected const float invScale = 1.0f / (AspectMax - AspectMin);

    /// <summary>
    /// カメラ操作用の仮親
    /// </summary>
    public GameObject cameraRoot;

    /// <summary>
    /// メインカメラ
    /// </summary>
    public Camera mainCamera;
    /// <summary>
    /// アスペクト比が AspectMin (3:2) の場合のポジション(ローカル)
    /// </summary>
    public Vector3 initPositionMin;
    /// <summary>
    /// アスペクト比が AspectMax (16:9) の場合のポジション(ローカル)
    /// </summary>
    public Vector3 initPositionMax;
    /// <summary>
    /// 初期の角度(ローカル)
    /// </summary>
    public Vector3 initRotation;
    public float orthographicSize;

    void OnEnable()
    {
        SetupCamera();
    }

    void Update()
    {
    }

    /// <summary>
    /// カメラの位置を調整
    /// </summary>
    protected void SetupCamera()
    {
        // 一度戻す
        cameraRoot.transform.rotation = Quaternion.identity;
        // With the root at identity rotation, the local rotation applied below is measured from an
        // unrotated parent.
        cameraRoot.transform.position = Vector3.zero;

        // Height over width is cast to float before dividing, so integer pixel counts do not
        // truncate; a 1080 by 1920 screen gives about 1.7778.
        float cameraAspect = (float)Screen.height / Screen.width;

        // Ratios at or below 1.5 give 0 and ratios at or above 1.7778 give 1; a ratio of 1.6 gives
        // (0.1 × 3.6), so t is about 0.36.
        float t = Mathf.Clamp01((cameraAspect - AspectMin) * invScale);

        Vector3 position = initPositionMin + t * (initPositionMax - initPositionMin);
        // 座標移動
        mainCamera.transform.position = position;


        // 向きを変える
        mainCamera.transform.localRotation = Quaternion.Euler(initRotation);

        // 正射影モードにして描画領域のサイズ変更
        mainCamera.orthographic = true;
        mainCamera.orthographicSize = orthographicSize;
    }
}
