/*
 * Empty component with only a no-argument constructor and no behaviour.
 */
using UnityEngine;

namespace Battle {
	public class DebugMenu : MonoBehaviour {
		public DebugMenu(){
		}
	}
}
