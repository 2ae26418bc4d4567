// Stand-in for UnityEngine.Resources: loads the plain asset files under src/Assets/resources/ (Unity's
// Resources folder). A path is given without its extension, as in Unity; a missing file loads as null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static List<ResourceRequest> s_requests = new List<ResourceRequest>();

		internal static string Root
		{
			get { return Path.Combine(EngineHost.SrcFolder, "Assets", "resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			path = path.Replace('\\', '/');
			string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? string.Empty);
			string file = Path.GetFileName(path);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			List<string> candidates = new List<string>();
			foreach (string f in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(f) == file && PlainAsset.IsAssetFile(f))
				{
					candidates.Add(f);
				}
			}
			candidates.Sort((a, b) => PlainAsset.Rank(a) != PlainAsset.Rank(b) ? PlainAsset.Rank(a).CompareTo(PlainAsset.Rank(b)) : string.CompareOrdinal(a, b));
			foreach (string f in candidates)
			{
				Object found = PlainAsset.Pick(PlainAsset.Load(f, Assets.s_resources), systemTypeInstance);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.m_path = path;
			r.m_type = type;
			s_requests.Add(r);
			return r;
		}

		// The asset of a LoadAsync is there on the next frame.
		internal static void ProcessPending()
		{
			foreach (ResourceRequest r in s_requests.ToArray())
			{
				r.m_asset = Load(r.m_path, r.m_type);
				r.m_progress = 1f;
				r.m_isDone = true;
			}
			s_requests.Clear();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is GameObject || assetToUnload is Component)
			{
				Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components or AssetBundles");
				return;
			}
			Assets.Forget(assetToUnload);
		}

		// Loaded assets stay cached while the game may hold them; there is no memory to give back here.
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.m_progress = 1f;
			op.m_isDone = true;
			return op;
		}

		internal static void Reset()
		{
			s_requests.Clear();
		}
	}
}
