/*
 * Enlarges this object's uniform scale every frame, in the editor too, as the screen's
 * height-to-width ratio falls below the 1.5–1.7778 band.
 */
using UnityEngine;

namespace Menu
{
	[ExecuteInEditMode]
	public class WallpaperScaler : MonoBehaviour 
	{
		public float 		scaleFactor = 0.2f;

		protected const float	AspectMin	= 1.5f;
		protected const float	AspectMax	= 1.7778f;
		protected const float	invScale	= 1f / (AspectMax - AspectMin);

		#region Unity Event
		void Update()
		{
			var aspect = (float)Screen.height / (float)Screen.width;
			// Example: height/width 1.7778 gives ratio 1 and scale 1; 1.5 or less, landscape
			// included, gives ratio 0 and scale 1.2.
			var ratio = Mathf.Clamp01((aspect - AspectMin) * invScale);
			var scale = 1f + (1f - ratio) * scaleFactor;
			transform.localScale = new Vector3(scale, scale, scale);
		}
		#endregion
	}
}
