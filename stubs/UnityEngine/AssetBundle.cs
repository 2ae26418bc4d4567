// Stand-in for UnityEngine.AssetBundle: a bundle is a folder of the checkout holding plain asset files
// (src/Assets/Game/ABResources/ for the game's bundles). The host / server stand-in makes one with
// `new AssetBundle(folder)`; LoadAsset takes the asset's project path ("Assets/Game/ABResources/Menu/X.prefab",
// resolved under EngineHost.SrcFolder) or a path relative to the folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		string m_folder;
		bool m_unloaded;
		Dictionary<string, Object> m_loaded = new Dictionary<string, Object>();

		public AssetBundle(string folder)
		{
			m_folder = Path.GetFullPath(folder);
			m_name = Path.GetFileName(m_folder.TrimEnd('/', '\\'));
		}

		string Resolve(string name)
		{
			if (name == null)
			{
				return null;
			}
			string[] tries = { Path.Combine(EngineHost.SrcFolder, name), Path.Combine(m_folder, name) };
			foreach (string t in tries)
			{
				string full = Path.GetFullPath(t);
				if (full.StartsWith(m_folder) && File.Exists(full))
				{
					return full;
				}
			}
			return null;
		}

		public bool Contains(string name)
		{
			return Resolve(name) != null;
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)LoadAsset(name, typeof(T));
		}

		public Object LoadAsset(string name, Type type)
		{
			if (m_unloaded)
			{
				Debug.LogError("AssetBundle '" + m_name + "' was unloaded: cannot load " + name);
				return null;
			}
			string file = Resolve(name);
			Object found = file == null ? null : PlainAsset.Pick(PlainAsset.Load(file, m_loaded), type);
			return found ?? PlainAsset.BlankArt(name, type);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in m_loaded.Values)
				{
					if (o != null)
					{
						Assets.MarkDestroyed(o);
					}
				}
			}
			m_loaded.Clear();
			m_unloaded = true;
		}
	}
}
