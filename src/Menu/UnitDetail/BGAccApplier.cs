/*
 * Caches the object's NGUIColorWrapper on Awake and holds settings: a controller, a frequency, a
 * min–max range and the colour channels to apply, alpha by default.
 */
using Common;
using UnityEngine;
using Table;
using Network;

namespace Menu.UnitDetail {
	[RequireComponent(typeof(NGUIColorWrapper))]
	public class BGAccApplier : MonoBehaviour {
		public UnitDetailController controller;
		public int frequency = 2;
		public float min;
		public float max = 1.0f;
		public bool applyR;
		public bool applyG;
		public bool applyB;
		public bool applyA = true;

		protected NGUIColorWrapper wrapper;

		void Awake() {
			this.wrapper = this.GetComponent<NGUIColorWrapper>();
		}

		void Update() {
		}
	}
}
