using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public class AssetLoader : AutoloadSingleton<AssetLoader>
{
	#region Fields

	/// <summary>
	/// Downloading is set when an entry is created, Ready after a successful WWW, and Unloaded once
	/// the entry is released or force-unloaded; waiting coroutines poll these values.
	/// </summary>
	protected enum BundleState
	{
		Downloading = 0,
		Ready,
		Locked,
		Unloaded,
	};

	/// <summary>
	/// One entry per url and crc pair; refCount starts at 1 for the coroutine that creates it and
	/// starts the download.
	/// </summary>
	protected class BundleData
	{
		public string	url;
		public uint		crc;
		public AssetBundle	bundle;
		public BundleState	state;
		public int		refCount;

		public BundleData(string _url, uint _crc)
		{
			url		= _url;
			crc		= _crc;
			bundle	= null;
			state	= BundleState.Downloading;
			refCount	= 1;
		}
	};

	/// <summary>
	/// Passing this as the asset makes LoadCo fetch and hold the bundle without loading any asset,
	/// so the result's data is null.
	/// </summary>
	protected	const	string		NotLoadAssetName		= "__NONE";
	/// <summary>
	/// The PlayerPrefs key is this prefix plus the bundle name; its value is the CRC string of the
	/// last successful DownloadAssetBundle.
	/// </summary>
	public	const	string		AssetBundleCrcPrefix	= "AssetBundle_CRC_";

	/// <summary>
	/// While true, ReleaseAssetBundle queues non-resident entries in unloadList instead of
	/// decrementing them, and ResumeUnload applies those releases later.
	/// </summary>
	protected	bool	suspendUnload		= false;
	public	TextAsset	assetFilesTable		= null;

	/// <summary>
	/// Entries are compared after GetLocalizeLanguage substitution. ReleaseAssetBundle never counts
	/// down or unloads these bundles. They leave bundleList only through UnloadAsserBundles,
	/// StopAll or UnloadAssetBundle.
	/// </summary>
	protected	string[]	residentAssetBundles	= new string[]
		{
			"effect.unity3d",
			"battleui.unity3d",
			"demo.unity3d",
			"field.unity3d",
			"item.unity3d",
			"ui.unity3d",
			"menu.unity3d",
			"sound.unity3d",
			"weapon.unity3d",
			"character/archer.unity3d",
			"character/lancer.unity3d",
		};

	private	List<BundleData>		bundleList		= new List<BundleData>();
	/// <summary>
	/// Holds in-flight requests so StopAll can dispose them.
	/// </summary>
	private	List<WWW>				workingWWWList	= new List<WWW>();
	private	List<BundleData>		unloadList		= new List<BundleData>();
	private	AssetFileManager		assetFileManager_	= new AssetFileManager();



	#endregion 

	#region get logic

	public struct Result<T>
	{
		public T		data;
		public object	tag;
		public string	error;
	}
	protected static string	AssetServerURL	= Common.Define.AssetServerURL;

	public static void SetServerURL(string url)
	{
		AssetServerURL	= url;
	}

	// 再チェック用に定義ファイルリストを毎回クリアするために呼んでください.
	public static void ResetFileList()
	{
		// Only drops the built tree; the next lookup rebuilds it from the file or the table.
		AutoloadSingleton<AssetLoader>.Instance.assetFileManager_.ResetFileList();
	}

	// 定義ファイルリストを消します.一部呼び出しにしか使わないでください.
	public static void ClearFileList()
	{
		AutoloadSingleton<AssetLoader>.Instance.assetFileManager_.Clear();
	}

	/// <summary>
	/// Returns 0 when the version table has no entry for the name, and that 0 is then used as the
	/// CRC in the URL key and cache lookups.
	/// </summary>
	protected static uint GetCrc(string bundleName)
	{
		var	assetVersion	= Table.TableManager.GetAssetVersion(bundleName);
		if (assetVersion != null)
		{
			return	assetVersion.GetCrc();
		}
		else
		{
			return	0;
		}
	}

	protected static string GetUrl(string bundleName)
	{
		return	AssetServerURL + "/" + bundleName;
	}

	/// <summary>
	/// Inverse of GetUrl, so it relies on the URL having been built with the current
	/// AssetServerURL. For example, server "abc" gives "abc/ui.unity3d", and Substring(4) returns
	/// "ui.unity3d".
	/// </summary>
	protected static string GetBundleName(string url)
	{
		return	url.Substring(AssetServerURL.Length + 1);
	}

	// AssetBundleの破棄を中断する.
	public static void SuspendUnload()
	{
		AutoloadSingleton<AssetLoader>.Instance.suspendUnload	= true;
	}

	// AssetBundleの破棄を再開する.
	public static void ResumeUnload()
	{
		AutoloadSingleton<AssetLoader>.Instance.suspendUnload	= false;

		// Each queued entry gets one release now that suspendUnload is false, so an entry queued
		// twice is decremented twice. ReleaseAssetBundle changes bundleList, not unloadList, so
		// this loop is not disturbed.
		foreach (var bundle in AutoloadSingleton<AssetLoader>.Instance.unloadList)
		{
			AutoloadSingleton<AssetLoader>.Instance.ReleaseAssetBundle(bundle);
		}
		AutoloadSingleton<AssetLoader>.Instance.unloadList.Clear();
	}

	/// <summary>
	/// Only resident bundles can report true. Non-resident paths return before the lookup, so the
	/// refCount increment in GetAssetBundle only touches resident entries, whose count
	/// ReleaseAssetBundle ignores.
	/// </summary>
	public static bool IsReady(string assetPath)
	{
		var	fileInfo	= AutoloadSingleton<AssetLoader>.Instance.assetFileManager_.GetAssetFileInfo(assetPath);
		if (fileInfo != null)
		{
			if (IsResident(fileInfo.bundleName) == false) {
				return	false;
			}

			uint		crc		= GetCrc(fileInfo.bundleName);
			string		url		= GetUrl(fileInfo.bundleName);

			BundleData	data	= AutoloadSingleton<AssetLoader>.Instance.GetAssetBundle(url, crc);

			if (data != null && data.state == BundleState.Ready)
			{
				return	true;
			}
		}

		return	false;
	}
	public static T Load<T>(string assetPath) where T : Object
	{
		var	fileInfo	= AutoloadSingleton<AssetLoader>.Instance.assetFileManager_.GetAssetFileInfo(assetPath);
		if (fileInfo != null)
		{
			return	Load<T>(assetPath, fileInfo.bundleName);
		}
		return	null;
	}
	// 注意！Bundle名はアセット名に影響を受けているため、Bundle名が変わるぞ気を付けるように
	protected static T Load<T>(string assetPath, string bundleName) where T : Object
	{
		uint		crc		= GetCrc(bundleName);
		string		url		= GetUrl(bundleName);

		// The loop below blocks the main thread, so another coroutine's download could not
		// advance. Waiting on it would just spin until the timeout.
		if (AutoloadSingleton<AssetLoader>.Instance.bundleList.Exists(x => x.url == url && x.crc == crc && x.state == BundleState.Downloading))
		{
			Common.Debug.LogErrorFormat("{0} is not ready to load. Bundle:{1} CRC:{2} URL:{3}", assetPath, bundleName, crc, url);
			return	null;
		}

		Result<T>	result	= new Result<T>();
		// The iterator is stepped by hand with MoveNext instead of StartCoroutine, so each yield,
		// including the WWW, is polled in a tight loop.
		var	coroutine	= AutoloadSingleton<AssetLoader>.Instance.LoadCo<T>(assetPath, url, crc, null, delegate (Result<T> obj )
				{
					result	= obj;
				});

		long	start	= Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now);

		// Busy-waits for at most 5000 ms. On timeout, the half-run iterator is handed to
		// StartCoroutine so it can still finish and release its references.
		while (true)
		{
			long	elapsed	= Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now) - start;
			if (5000 < elapsed)	// 5s no response.
			{
				Common.Debug.LogErrorFormat("{0} is not ready to load. Bundle:{1} CRC:{2} URL:{3}", assetPath, bundleName, crc, url);
				AutoloadSingleton<AssetLoader>.Instance.StartCoroutine(coroutine);	// let it end and release its bundle and request.
				return	null;
			}
			if (coroutine.MoveNext() == false)
			{
				break;
			}
		}
		// LoadCo calls the callback on every completed path, so data here is the loaded asset, or
		// null after a download error.
		return	result.data;
	}

	/// <summary>
	/// If the path is missing from the file table, the callback runs at once with only error set.
	/// </summary>
	public static void LoadAsync<T>(string assetPath, object tag, System.Action<Result<T>> callback = null) where T : Object
	{
		AssetFileManager.FileInfo	fileInfo	= AutoloadSingleton<AssetLoader>.Instance.assetFileManager_.GetAssetFileInfo(assetPath);
		if (fileInfo != null)
		{
			LoadAsync<T>(assetPath, fileInfo.bundleName, tag, callback);
		}
		else
		{
			string	errorMessage	= "Can't find in AssetFiles.csv:" + assetPath
				+ " Please build asset bundles again or to make sure if there is the asset exists.";

			Common.Debug.LogError(errorMessage);
			if (callback != null)
			{
				Result<T>	result	= new Result<T>();
				result.error	= errorMessage;
				callback(result);
			}
		}
	}
	public static void LoadAsync<T>(string assetPath, string bundleName, object tag, System.Action<Result<T>> callback = null) where T : Object
	{
		uint		crc		= GetCrc(bundleName);
		string		url		= GetUrl(bundleName);

		LoadAsync<T>(assetPath, url, crc, tag, callback);
	}
	public static void LoadAsync<T>(string asset, string url, uint crc, object tag, System.Action<Result<T>> callback = null) where T : Object
	{
		AutoloadSingleton<AssetLoader>.Instance.StartCoroutine(AutoloadSingleton<AssetLoader>.Instance.LoadCo<T>(asset, url, crc, tag, callback));
	}

	/// <summary>
	/// The tag is copied onto the result unchanged. Asset names are resolved under
	/// "Assets/Game/ABResources/".
	/// </summary>
	protected IEnumerator LoadCo<T>(string asset, string url, uint crc, object tag, System.Action<Result<T>> callback) where T : Object
	{
		Result<T>	ret		= new Result<T>();

		if (tag != null) {
			ret.tag	= tag;
		}

		string		path	= string.Empty;
		if (asset != NotLoadAssetName)
		{
			path				= "Assets/Game/ABResources/" + asset;
		}

		// LoadFromCacheOrDownload and the cache checks need the Unity cache to be ready, so the
		// coroutine waits frame by frame.
		while (Caching.ready == false)
		{
			yield return null;
		}

		// GetAssetBundle has already added a reference. The Ready branch releases it after the
		// callback. The Unloaded branch releases it and falls through to a fresh download with a
		// new entry.
		BundleData	data	= GetAssetBundle(url, crc);
		if (data != null)
		{
			// Waits here while another coroutine's download of the same bundle is still running.
			while (true)
			{
				if (data.state == BundleState.Ready)
				{
					if (asset != NotLoadAssetName)
					{
						ret.data	= data.bundle.LoadAsset<T>(path);
					}
					else
					{
						ret.data	= null;
					}

					if (callback != null)
					{
						callback(ret);
					}
					ReleaseAssetBundle(data);
					yield break;
				}

				if (data.state == BundleState.Unloaded)
				{
					ReleaseAssetBundle(data);
					break;
				}
					
				yield return	null;
			}
		}

		// The version is fixed at 1, so which cached copy is used is decided by the url and crc.
		using (var www = WWW.LoadFromCacheOrDownload(url, 1, crc))
		{
			// The entry is added before yielding so that concurrent LoadCo calls for the same
			// bundle find it and wait instead of downloading again.
			data	= new BundleData(url, crc);
			bundleList.Add(data);
			workingWWWList.Add(www);

			yield return	www;

			if (www.error != null)
			{
				ret.error	= "WWW download:" + www.error;
				Common.Debug.LogError(ret.error);
			}
			else
			{
				data.bundle	= www.assetBundle;
				data.state	= BundleState.Ready;
				if (asset != NotLoadAssetName)
				{
					ret.data	= data.bundle.LoadAsset<T>(path);
				}
				else
				{
					ret.data	= null;
				}
			}
			www.Dispose();
			workingWWWList.Remove(www);
			// Drops the reference created at construction. For a non-resident bundle with no other
			// holders, this unloads it right after LoadAsset, and Unload(false) leaves the loaded
			// asset alive.
			ReleaseAssetBundle(data);
		}
		if (callback != null)
		{
			callback(ret);
		}
	}
	/// <summary>
	/// For example, "[lo]/x.unity3d" becomes ShortLang followed by "/x.unity3d". Strings without
	/// the marker are returned as they are.
	/// </summary>
	protected static string GetLocalizeLanguage(string inStr)
	{
		if (inStr.IndexOf("[lo]") >= 0)
		{
			return inStr.Replace("[lo]", Common.LocalizeManager.ShortLang);
		}
		return	inStr;
	}
	public static bool IsResident(string name)
	{
		foreach (var path in AutoloadSingleton<AssetLoader>.Instance.residentAssetBundles)
		{
			string	tmp	= GetLocalizeLanguage(path);

			if (tmp == name)
			{
				return	true;
			}
		}
		return	false;
	}
	/// <summary>
	/// The counter is shared by every callback closure, and the final callback fires when it
	/// reaches the array length. Error results also count, but an empty array would never fire the
	/// callback.
	/// </summary>
	public static void LoadResidentAssets(System.Action callback = null)
	{
		int		loadedAssetCount	= 0;
		foreach (var path in AutoloadSingleton<AssetLoader>.Instance.residentAssetBundles)
		{
			string	tmpPath	= GetLocalizeLanguage(path);

			LoadAsync<GameObject>(NotLoadAssetName, tmpPath, null, delegate
			{
				++loadedAssetCount;

				if (loadedAssetCount == AutoloadSingleton<AssetLoader>.Instance.residentAssetBundles.Length)
				{
					if (callback != null)
					{
						callback();
					}
				}
			});
		}
	}
	/// <summary>
	/// Unload(true) also destroys objects loaded from each bundle. The list is cleared whatever the
	/// refCounts, resident bundles included, while unloadList and workingWWWList are left
	/// untouched.
	/// </summary>
	public static void UnloadAsserBundles()
	{
		foreach (BundleData data in AutoloadSingleton<AssetLoader>.Instance.bundleList)
		{
			if (data.bundle != null)
			{
				data.bundle.Unload(true);
			}
		}
		AutoloadSingleton<AssetLoader>.Instance.bundleList.Clear();
	}

	/// <summary>
	/// Every match increments refCount, so each caller owes exactly one ReleaseAssetBundle, or an
	/// equivalent decrement, for each non-null result.
	/// </summary>
	protected BundleData GetAssetBundle(string url, uint crc)
	{
		foreach (var data in bundleList)
		{
			if (data.url == url && data.crc == crc)
			{
				++data.refCount;
				if (IsResident(GetBundleName(url)) == false && suspendUnload)
				{
					Common.Debug.LogFormat("BundleRef++:{0} url:{1}", data.refCount, data.url);
				}
				return	data;
			}
		}
		return	null;
	}

	/// <summary>
	/// For example, refCount 2 goes to 1 and the bundle is kept, while 1 goes to 0 and the entry is
	/// removed, unloaded with Unload(false) and marked Unloaded. When suspended, the count is left
	/// alone and the entry is queued.
	/// </summary>
	protected void ReleaseAssetBundle(BundleData bundle)
	{
		if (IsResident(GetBundleName(bundle.url)) == false)
		{
			if (suspendUnload == false)
			{
				--bundle.refCount;
				Common.Debug.LogFormat("BundleRef--:{0} url:{1}", bundle.refCount, bundle.url);
				if (bundle.refCount <= 0)
				{
					bundleList.Remove(bundle);
					if (bundle.bundle != null)
					{
						bundle.bundle.Unload(false);
					}
					bundle.state	= BundleState.Unloaded;
					Common.Debug.LogFormat("BundleRef unloaded:{0}", bundle.url);
					Common.Debug.LogFormat("BundleRef Remain:{0}", bundleList.Count);
				}
			}
			else
			{
				unloadList.Add(bundle);
			}
		}
	}

	/// <summary>
	/// Returns false straight away if the cache is not ready. True requires the cache to hold
	/// version 1 of the URL and the stored CRC string to equal the table's current CRC.
	/// </summary>
	public static bool IsCached(string bundleName)
	{
		while (Caching.ready == false)
		{
			return false;
		}

		uint	crc				= GetCrc(bundleName);
		string	url				= GetUrl(bundleName);
		bool	isVersionCached	= Caching.IsVersionCached(url, 1);
		string	hadCrc			= PlayerPrefs.GetString(AssetBundleCrcPrefix + bundleName, string.Empty);

		if (isVersionCached && hadCrc == crc.ToString())
		{
			return	true;
		}
		return	false;
	}

	public static void DownloadAssetBundle(string bundleName, System.Action<string, float, string> callback = null)
	{
		uint		crc		= GetCrc(bundleName);
		string		url		= GetUrl(bundleName);

		AutoloadSingleton<AssetLoader>.Instance.StartCoroutine(AutoloadSingleton<AssetLoader>.Instance.DownloadAssetBundleCo(bundleName, url, crc, callback));
	}
	/// <summary>
	/// Callback sequence: (name, -1, null) if the URL is not cached, then progress values below 1
	/// while downloading, and finally (name, 1, error). A cached bundle with a matching CRC skips
	/// to the final call after one frame.
	/// </summary>
	protected IEnumerator DownloadAssetBundleCo(string name, string url, uint crc, System.Action<string, float, string> callback)
	{
		while (Caching.ready == false)
		{
			yield return null;
		}

		bool	isVersionCached	= Caching.IsVersionCached(url, 1);
		if (isVersionCached == false)
		{
			if (callback != null)
			{
				callback(name, -1, null);
			}
		}

		string	error		= null;
		string	hadCrc		= PlayerPrefs.GetString(AssetBundleCrcPrefix + name, string.Empty);

		if (isVersionCached && hadCrc == crc.ToString())
		{
			yield return	null;
		}
		else
		{
			// A live entry is waited on until Ready, then its bundle is unloaded and the entry
			// dropped. The refCount added by this lookup is discarded with it, and later loads
			// create a new entry.
			BundleData	data	= GetAssetBundle(url, crc);
			if (data != null)
			{
				while (data.state != BundleState.Ready)
				{
					yield return	null;
				}
				data.bundle.Unload(false);
				bundleList.Remove(data);
				data = null;
			}

			WWW				www		= WWW.LoadFromCacheOrDownload(url, 1, crc);
			workingWWWList.Add(www);
			while	(	(www.isDone==false)
					&&	(www.error == null)
					)
			{
				if (callback != null && www.progress < 1f)
				{
					callback(name, www.progress, null);
				}
				yield return	null;
			}

			if (www.error != null)
			{
				Common.Debug.LogErrorFormat("WWW download:{0} file:{1} CRC:{2} URL:{3}", www.error, name, crc, url);
				error	= www.error;
			}
			else
			{
				// The bundle is unloaded at once because this path only fills the cache.
				www.assetBundle.Unload(false);
			}
			www.Dispose();
			workingWWWList.Remove(www);
		}

		if (callback != null)
		{
			callback(name, 1, error);
		}

		// The CRC is written only on success, so IsCached stays false after a failed download.
		if (error == null)
		{
			PlayerPrefs.SetString(AssetBundleCrcPrefix + name, crc.ToString());
		}
	}

	/// <summary>
	/// Takes the name without the ".unity3d" extension and requires a version-table entry for it. A
	/// loaded bundle is force-unloaded whatever its refCount, and waiting LoadCo coroutines then
	/// see Unloaded and download again. Otherwise only the lookup's own increment is undone.
	/// </summary>
	public void UnloadAssetBundle(string bundleName, bool unloadAllLoadedObject = false)
	{
		string		url		= AssetServerURL + "/" + bundleName + ".unity3d";
		var			assetVersion	= Table.TableManager.GetAssetVersion(bundleName + ".unity3d");
		uint crc		= assetVersion.GetCrc();

		BundleData	data	= GetAssetBundle(url, crc);
		if (data != null  &&  data.bundle != null)
		{
			data.bundle.Unload(unloadAllLoadedObject);
			data.bundle	= null;
			data.state	= BundleState.Unloaded;
			bundleList.Remove(data);
		}
		else if (data != null)
		{
			--data.refCount;
		}
	}

	// 中断.
	public static void StopAll()
	{
		// Stopped coroutines never release their references. Only entries still Downloading are
		// dropped, so Ready entries stay in bundleList.
		AutoloadSingleton<AssetLoader>.Instance.StopAllCoroutines();

		foreach (var www in AutoloadSingleton<AssetLoader>.Instance.workingWWWList)
		{
			www.Dispose();
		}
		AutoloadSingleton<AssetLoader>.Instance.workingWWWList.Clear();

		AutoloadSingleton<AssetLoader>.Instance.bundleList.RemoveAll(x => x.state == BundleState.Downloading);
	}
			
	/// <summary>
	/// Keeps a tree of path segments in which leaf nodes carry the name of the bundle that holds
	/// that asset.
	/// </summary>
	internal class AssetFileManager
	{
		public class FileInfo
		{
			public string				name		= string.Empty;
			public List<FileInfo>		children	= null;

			public string				bundleName	= string.Empty;
		}

		private FileInfo	fileRoot	= null;

		public AssetFileManager()
		{
		}

		// アセットの格納先のバンドル名を調べる.
		public string GetBundleName(string assetPath)
		{
			FileInfo	fileInfo	= GetAssetFileInfo(assetPath);
			if (fileInfo != null)
			{
				return	fileInfo.bundleName;
			}
			return	string.Empty;
		}

		/// <summary>
		/// Builds the tree on first use, then follows one segment per level until it reaches a node
		/// without children or finds no match (null). For example, "ui/a.prefab" goes root, "ui",
		/// "a.prefab". Paths are split into at most 10 parts.
		/// </summary>
		public FileInfo GetAssetFileInfo(string assetPath)
		{
			if (fileRoot == null)
			{
				InitFileList();
			}

			string[]	tok	= assetPath.Split("/".ToCharArray(), 10);

			int		depth		= 0;
			FileInfo	parent	= fileRoot;
			while (parent != null && parent.children != null)
			{
				parent	= parent.children.Find(
						(c)=>
						{
							return c.name == tok[depth];
						}
					);
				++depth;
					
			}
			return	parent;
		}

		// 再チェック用に定義ファイルリストを毎回クリアするために呼んでください.
		public void ResetFileList()
		{
			fileRoot	= null;
		}

		// 定義ファイルリストを消します.一部呼び出しにしか使わないでください.
		public void Clear()
		{
			// Deleting the local file makes the next rebuild use assetFilesTable.
			ResetFileList();
			string	tmpPath	= Common.Define.LocalDetaFolder + "/AssetFiles.dat";
			if (System.IO.File.Exists(tmpPath))
			{
				System.IO.File.Delete(tmpPath);
			}
		}

		private void InitFileList()
		{
			fileRoot	= new FileInfo();

			var	inns	= GetAssetFileList();
			// The text is split on each CR and LF character with empty entries removed, so blank
			// lines do not count. The check below skips the first two remaining lines and keeps
			// only lines with exactly two non-empty comma fields.
			var	lines	= inns.Split("\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
			int	loop	= 0;
			foreach (var line in lines)
			{
				if (loop++ > 1)
				{
					var	tokens	= line.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
					if (tokens.Length == 2)
					{
						string	name		= tokens[0];
						string	bundleName	= tokens[1];
						string[]	tok	= name.Split("/".ToCharArray(), 10);
						if (tok.Length > 0)
						{
							AddPath(fileRoot, tok, 0, bundleName);
						}
					}
				}
			}
		}

		/// <summary>
		/// Existing segment nodes are reused and only the last segment gets the bundle name. A
		/// duplicate full path finds its leaf already present and keeps the first bundle name.
		/// </summary>
		private void AddPath(FileInfo parent, string[] pathToken, int depth, string bundleName)
		{
			// パス区切りを処理する.処理済みは除く.
			FileInfo	found	= null;
			if (parent.children != null)
			{
				found	= parent.children.Find(
						(c)=>
						{
							return c.name == pathToken[depth];
						}
					);
			}
			if (found != null)
			{
				if (pathToken.Length > (depth + 1))
				{
					AddPath(found, pathToken, depth + 1, bundleName);
				}
			}
			else
			{
				found	= new FileInfo();
				found.name	= pathToken[depth];
				if ((depth + 1) == pathToken.Length)
				{
					found.bundleName	= bundleName;
				}
				else
				{
					AddPath(found, pathToken, depth + 1, bundleName);
				}
				if (parent.children == null)
				{
					parent.children	= new List<FileInfo>();
				}
				parent.children.Add(found);
			}
		}

		private string GetAssetFileList()
		{
			string	tmpPath	= Common.Define.LocalDetaFolder + "/AssetFiles.dat";
			if (System.IO.File.Exists(tmpPath))
			{
				// A decrypted local copy is preferred, keyed by the user ID string. The
				// assetFilesTable text is used only when that file is absent.
				return	Util.Crypter.LoadWithDecrypt(tmpPath, Table.TableManager.UserID.ToString());
			}

			return	AutoloadSingleton<AssetLoader>.Instance.assetFilesTable.text;
		}
	}

	#endregion
};
