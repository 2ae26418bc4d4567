/*
 * Tags a trigger collider with a TriggerType and string args that PlayerController reads on
 * contact. ShrinkCollision sets a smaller radius and remembers the player; Update then grows the
 * sphere to the player's distance minus 0.13, never shrinking it, and stops once the size is 0.22
 * or more.
 */
using UnityEngine;

namespace Field {
	public class TriggerData : MonoBehaviour {

		public SphereCollider sphereCollider;

		public enum TriggerType {
			Enemy = 0,
			Item = 1,
			Shop = 2,
			Town = 3,
			Warp = 4,
		}
		public TriggerType type;
		public string[] args;

		protected PlayerController playerController;
		protected float collisionSize = 0.22f;

		void Update () {
			if (collisionSize < 0.22f) {
				if (playerController != null) {
					var len = Vector3.Distance (playerController.transform.position, transform.position);
					var newSize = len - 0.1f - 0.03f;
					if (newSize > collisionSize) {
						collisionSize = newSize;
						sphereCollider.radius = newSize;
					}
				}
			}
		}

		public void ShrinkCollision( float size, PlayerController player ) {
			collisionSize = size;
			sphereCollider.radius = size;
			playerController = player;
		}
	}
}
