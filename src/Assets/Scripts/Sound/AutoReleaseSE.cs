/*
 * Destroys its GameObject as soon as its AudioSource stops playing, for one-shot sound effects.
 * Start only checks the source's setup and logs warnings.
 */
using UnityEngine;

namespace Sound {
		public class AutoReleaseSE : MonoBehaviour
		{
				private AudioSource source;
		
				#region Use this for initialization
				private void Start ()
				{
					source = gameObject.GetComponent<AudioSource>();
					if (source == null) {
						Common.Debug.LogWarning("This object must have AndioSource.");
					}
		
					// A source that does not play on awake is already stopped on the first Update,
					// so it is destroyed at once. A looping source never stops and is never
					// destroyed.
					if(!source.playOnAwake) {
						Common.Debug.LogWarning("Auto released SE should play on awake.");
					}
					if (source.loop) {
						Common.Debug.LogWarning("Auto released SE should not be loop sound.");
					}
				}
				#endregion
		
				#region Update is called once per frame
				void Update ()
				{
					if (!source.isPlaying) {
						Destroy(gameObject);
					}
				}
				#endregion
		}
}
