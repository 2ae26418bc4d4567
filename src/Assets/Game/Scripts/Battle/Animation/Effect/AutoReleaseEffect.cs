/*
 * Counts time from Start and, once duration seconds pass, asks the assigned EffectManager to
 * remove this object, or only deactivates it when no manager was set.
 */
using UnityEngine;

namespace Battle
{
	public class AutoReleaseEffect : MonoBehaviour
	{
		public float duration = 3f;

		protected float currentTime = 0f;

		private EffectManager effectManager;

		public void SetEffectManager(EffectManager em)
		{
			this.effectManager = em;
		}

		private void Start()
		{
			this.currentTime = 0;
		}

		private void Update()
		{
			this.currentTime += Time.deltaTime;
			if (this.currentTime >= this.duration)
			{
				if (this.effectManager != null)
				{
					this.effectManager.RemoveEffect(this.gameObject);
				}
				else
				{
					Common.Debug.LogWarning("EffectManager did not found.");
					this.gameObject.SetActive(false);
				}
			}
		}
	}
}
