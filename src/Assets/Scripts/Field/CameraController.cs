/*
 * Keeps the camera above the player after each frame's updates, copying the player's X and Z and
 * fixing Y at cameraHeight.
 */
using UnityEngine;

namespace Field
{
	public class CameraController : MonoBehaviour
	{

		public PlayerController player	= null;

		public float cameraHeight = 7.0f;

		void Start ()
		{
		
		}

		void LateUpdate ()
		{
			if( player != null )
			{
				Vector3 pos = player.transform.position;
				pos.y = cameraHeight;
				this.transform.position = pos;
			}
		}
	}
}
