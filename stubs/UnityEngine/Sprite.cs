// Stands in for UnityEngine.Sprite: a named piece of art (blank when constructed without data).
namespace UnityEngine
{
	public class Sprite : Object
	{
	}
}
