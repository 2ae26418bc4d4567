/*
 * Copies the device accelerometer reading into the public angle vector every frame while enabled,
 * through a single auto-loaded instance.
 */
using UnityEngine;
using Common;

namespace Menu
{
    public class AccelerationManager : AutoloadSingleton<AccelerationManager>
    {
        public Vector3 angle = new Vector3();

        public bool enableAcceleration = true;
    
        // Use this for initialization
        void Start()
        {

        }
    
        // Update is called once per frame
        void Update()
        {
            // When disabled, angle keeps the last sampled value rather than resetting.
            if (enableAcceleration)
            {
                Vector3 accel = Input.acceleration;
                angle.x = accel.x;
                angle.y = accel.y;
                angle.z = accel.z;
            }
        }
    
    
    }
    
}
