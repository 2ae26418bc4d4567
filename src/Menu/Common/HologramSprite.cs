/*
 * Each frame writes the device rotation from rotationManager, multiplied by speedScale, into the
 * _Tilt vector of the sprite's material cached at Awake.
 */
using UnityEngine;

[RequireComponent(typeof(UI2DSprite))]
public class HologramSprite : MonoBehaviour {

	public DeviceRotationManager rotationManager;
	protected Material mat;
	public float speedScale = 1f;

	void Awake() {
		this.mat = this.GetComponent<UI2DSprite>().material;
	}

	void Update() {
		this.mat.SetVector("_Tilt", this.rotationManager.Rotation * this.speedScale);
	}
}
