// Stands in for UnityEngine.Renderer, MeshRenderer and SpriteRenderer: keep material, sorting and sprite state, draw nothing.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// The copy each renderer made for itself (kept outside the fields, so that a clone starts without one).
		static readonly ConditionalWeakTable<Renderer, Material> ownCopies = new ConditionalWeakTable<Renderer, Material>();

		Material shared;

		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }

		public Material sharedMaterial
		{
			get { return shared; }
			set { shared = value; }
		}

		// Like Unity: the first read makes the renderer's own copy of its shared material.
		public Material material
		{
			get
			{
				if (!ownCopies.TryGetValue(this, out Material own) || !ReferenceEquals(own, shared))
				{
					shared = shared != null ? new Material(shared) : new Material();
					ownCopies.AddOrUpdate(this, shared);
				}
				return shared;
			}
			set
			{
				shared = value;
				ownCopies.AddOrUpdate(this, value);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}
}
