// Stand-in for UnityEngine.Object: the base of every engine object (name, identity, a destroyed object
// compares == null, Destroy/Instantiate/Find statics).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;

		int m_id;
		internal string m_name;
		internal bool m_destroyed;

		public Object()
		{
			m_id = ++s_nextId;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_name;
		}

		internal virtual void SetName(string value)
		{
			m_name = value;
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_id;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			if (other == null)
			{
				return IsNull(this);
			}
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return m_id;
		}

		// ---- destroy ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			Runtime.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			Runtime.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
			{
				go = ((Component)target).gameObject;
			}
			if (IsNull(go))
			{
				return;
			}
			if (go.transform.parent != null)
			{
				// as Unity: only a root object is kept (StoryPlayer moves itself under the scene's UI Root in Awake)
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.m_dontDestroyOnLoad = true;
		}

		// ---- instantiate ----

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, null, null);
		}

		// ---- find ----

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = Runtime.FindLive(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = Runtime.FindLive(typeof(T), false);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}
}

namespace UnityEngine
{
	// Instantiate: a new object of each component type (field initialisers run), the serialized fields copied
	// with references inside the clone remapped to the clones, then Awake/OnEnable on the clone if active.
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject src = original as GameObject;
			if (src == null && original is Component)
			{
				src = ((Component)original).gameObject;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			if (src == null)
			{
				Object copy = (Object)Serialization.CreateInstanceAny(original.GetType());
				Serialization.CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			int assetMode = Runtime.s_assetMode;
			Runtime.s_assetMode = 0;
			Runtime.Suspend();
			try
			{
				GameObject root = CloneTree(src, map);
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					if (pair.Key is Component && !(pair.Key is Transform))
					{
						Serialization.CopyFields(pair.Key, pair.Value, map);
					}
				}
				root.m_name = src.m_name + "(Clone)";
				Transform t = root.m_transform;
				if (position.HasValue)
				{
					t.SetParent(parent, false);
					t.position = position.Value;
					t.rotation = rotation.Value;
				}
				else if (parent != null)
				{
					t.SetParent(parent, false);
					if (worldSpace)
					{
						t.position = src.m_transform.position;
						t.rotation = src.m_transform.rotation;
					}
				}
				else
				{
					t.m_localPosition = src.m_transform.position;
					t.m_localRotation = src.m_transform.rotation;
				}
				Runtime.RefreshTree(root);
				return map[original];
			}
			finally
			{
				Runtime.s_assetMode = assetMode;
				Runtime.Resume();
			}
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.m_name);
			dst.m_activeSelf = src.m_activeSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.hideFlags = src.hideFlags;
			map[src] = dst;
			map[src.m_transform] = dst.m_transform;
			dst.m_transform.m_localPosition = src.m_transform.m_localPosition;
			dst.m_transform.m_localRotation = src.m_transform.m_localRotation;
			dst.m_transform.m_localScale = src.m_transform.m_localScale;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed)
				{
					continue;
				}
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour)
				{
					((Behaviour)nc).m_enabled = ((Behaviour)c).m_enabled;
				}
				dst.Attach(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.m_transform.m_children)
			{
				GameObject cc = CloneTree(child.m_gameObject, map);
				cc.m_transform.m_parent = dst.m_transform;
				dst.m_transform.m_children.Add(cc.m_transform);
			}
			return dst;
		}
	}
}
