// Stands in for UnityEngine.Caching: remembers which bundle versions were downloaded (Caching.txt in EngineHost.DataFolder).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Caching
	{
		static string FilePath { get { return Application.DataFile("Caching.txt"); } }

		static HashSet<string> Load()
		{
			string path = FilePath;
			return File.Exists(path) ? new HashSet<string>(File.ReadAllLines(path)) : new HashSet<string>();
		}

		static string Entry(string url, int version)
		{
			return version + "\t" + url;
		}

		public static bool ready { get { return true; } }

		public static bool IsVersionCached(string url, int version)
		{
			return Load().Contains(Entry(url, version));
		}

		// Called by WWW.LoadFromCacheOrDownload when a download succeeds.
		internal static void MarkCached(string url, int version)
		{
			HashSet<string> entries = Load();
			if (entries.Add(Entry(url, version)))
				File.WriteAllLines(FilePath, entries.OrderBy(e => e, System.StringComparer.Ordinal));
		}

		public static bool CleanCache()
		{
			File.Delete(FilePath);
			return true;
		}
	}
}
