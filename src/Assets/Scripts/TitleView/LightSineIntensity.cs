/*
 * Pulses the attached Light's intensity as a sine wave around startValue. With the defaults it
 * swings between 0.6 and 1.4 three times per second.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightSineIntensity : MonoBehaviour {

	protected Light l;
	protected float currentTime;

	public float startValue = 1.0f;
	public float frequency = 3.0f;
	public float amplitude = 0.4f;

	// Use this for initialization
	void Start () {
		currentTime = 0.0f;
		l = GetComponent<Light>();
	}
	
	// Update is called once per frame
	void Update () {

		if (!l){
			return;
		}

		currentTime += Time.deltaTime;

		l.intensity = (Mathf.Sin(currentTime * 2.0f * Mathf.PI * frequency)) * amplitude + startValue;
	}

}
