// Stands in for UnityEngine.Camera: keeps its settings and projects points with a plain pinhole/orthographic model; renders nothing.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// The first enabled camera of an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
						return camera;
				}
				return null;
			}
		}

		// Half the height and half the width of the view at depth z in front of the camera.
		Vector2 HalfExtent(float z)
		{
			float halfHeight = orthographic ? orthographicSize : z * Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		// Screen pixels (x, y) and z = distance in front of the camera -> world.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtent(position.z);
			Vector3 local = new Vector3(
				(position.x / Screen.width * 2f - 1f) * half.x,
				(position.y / Screen.height * 2f - 1f) * half.y,
				position.z);
			return transform.position + transform.rotation * local;
		}

		// World -> screen pixels (x, y) and z = distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtent(local.z);
			return new Vector3(
				(local.x / half.x + 1f) * 0.5f * Screen.width,
				(local.y / half.y + 1f) * 0.5f * Screen.height,
				local.z);
		}

		// The ray from the near plane through a screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}
}
