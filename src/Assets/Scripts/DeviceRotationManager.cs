/*
 * Estimates device tilt and smooths it with a low-pass filter, exposing the result through
 * Rotation. The raw vector comes from the gyro attitude when the gyro is enabled and from the
 * accelerometer otherwise.
 */
using UnityEngine;

public class DeviceRotationManager : MonoBehaviour
{
	public Vector3 Rotation
	{
		get { return deviceRotation; }
	}

	/// <summary>
	/// This is the Lerp weight per sample: 0.7 moves the smoothed value 70% of the way toward each
	/// new reading, so larger values smooth less.
	/// </summary>
	[SerializeField] private float LowPassFilterFactor = 0.7f;
		
	private Vector3 lowPassValue = Vector3.zero;
	public Vector3 deviceRotation = Vector3.zero;
	
	void Awake()
	{
		Input.gyro.enabled = true;
	}
	
	void Start() 
	{
		// Seeds the filter with a real sample so early readings do not ramp up from zero.
		deviceRotation = lowPassValue = GetAcceleration();
	}

	/// <summary>
	/// OnGUI can run several times per frame, once per GUI event, so the filter advances per event
	/// rather than per frame.
	/// </summary>
	private void OnGUI()
	{
		// Low-Pass 
		LowPassFilterAccelerometer();

		// DeviceRotation
		deviceRotation = lowPassValue;
	}

	private Vector3 LowPassFilterAccelerometer()
	{
		Vector3 accelerationVector = GetAcceleration();
		lowPassValue = Vector3.Lerp(lowPassValue, accelerationVector, LowPassFilterFactor);
		return lowPassValue;
	}

	private Vector3 GetAcceleration()
	{
		Vector3 getVector;

		if ( true == Input.gyro.enabled )
		{
			Quaternion rotate = Input.gyro.attitude;
			// Works out to (-8x, z + 1, 2y); for example, attitude x = 0.1, z = 0 gives (-0.8, 1,
			// 0).
			getVector = new Vector3(-rotate.x * 4.0f, rotate.z * 0.5f + 0.5f, rotate.y) * 2.0f;
		}
		else
		{
			getVector = Input.acceleration;
			float temp = getVector.x;
			// Remaps the accelerometer axes: the new x is the old -y, the new z is the old x, and
			// y is kept.
			getVector.x = -getVector.y;
			getVector.z = temp;
			
			// Clamps the length to 1 so a strong shake cannot push the vector beyond unit length.
			if (getVector.sqrMagnitude > 1)
				getVector.Normalize();
		}

		return getVector;
	}
}
