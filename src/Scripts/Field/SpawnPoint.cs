/*
 * Holds a spawn point's Open, Close or Defeated state, starting Open.
 */
using UnityEngine;

namespace Field {
	public class SpawnPoint : MonoBehaviour {
		public enum State {
			Open,
			Close,
			Defeated,
		}

		public State state;

		void Start () {
			state = State.Open;
		}
	}
}
