/*
 * Gives the material a slowly shifting tint. Each waveFactor entry advances its own phase, samples
 * Perlin noise and scales the base color, and the result is written to _TintColor.
 */
using UnityEngine;

/// <summary>
/// 背景の色が揺らめくスクリプトです。
/// </summary>
public class ColorFluctuation : MonoBehaviour {

    public Material material;
    public Color color;
    public Vector3[] waveFactor;
    public float timeScale = 1.0f;
    public float fluctuationWait = 1.0f;

    // Use this for initialization
    void Start () {
        material.color = color;
    }

    // Update is called once per frame
    void Update () {
        Color c = color;
        for (int i = 0; i < waveFactor.Length; i++) {
            // x is the phase speed per second, y the amplitude, and z the phase kept in [0,1). For
            // example, y=0.4 with noise 0.75 scales the color by 1.1.
            waveFactor[i].z += Time.deltaTime * waveFactor[i].x;
            while (waveFactor[i].z >= 1.0f)
                waveFactor[i].z -= 1.0f;

            float p = Mathf.PerlinNoise(waveFactor[i].z, 0);
            c *= 1.0f + (p - 0.5f) * waveFactor[i].y;
        }

        // Multiplying a Color also scales its alpha, so the base alpha is restored.
        c.a = color.a;
        material.SetColor("_TintColor", c);
    }
}
