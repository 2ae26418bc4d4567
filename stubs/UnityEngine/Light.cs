// Stands in for UnityEngine.Light: keeps intensity and colour, lights nothing.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}
}
