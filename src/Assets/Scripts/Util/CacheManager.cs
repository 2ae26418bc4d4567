/*
 * Keeps loaded assets of one type per subclass, keyed by resource path, and reuses them on later
 * requests. A hit refreshes usedTime. A miss first evicts the least recently used entry when the
 * list is over the limit, then loads through AssetLoader, either at once or by a coroutine that
 * polls each frame until AssetLoader's callback arrives. State lives on the singleton Instance, so
 * all static entry points share one list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//Type: CacheManager派生クラス CType: データ型
public class CacheManager<Type, CType> : AutoloadSingleton<Type> where Type : CacheManager<Type, CType> where CType : UnityEngine.Object
{
    /// <summary>
    /// Eviction runs only when Count exceeds this value before an add, so the list settles at
    /// MaxCacheCount + 1. With 50, a miss at 50 entries adds the 51st, and each later miss removes
    /// one and adds one.
    /// </summary>
    protected virtual int MaxCacheCount
    {
        get
        {
            return 50;
        }
    }

    protected class CacheInfo
    {
        public string path;
        /// <summary>
        /// DateTime.Now.Ticks of the last hit or load. The smallest value marks the entry that
        /// RemoveOldestUnit drops.
        /// </summary>
        public long usedTime;
        public UnityEngine.Object cacheObj;
    }
    protected List<CacheInfo> cacheList = new List<CacheInfo>();

    /// <summary>
    /// 外部公開用 Cacheマネージャ利用時はこの関数を通じて、データを読み込む
    /// </summary>
    public static CType GetResourceObject(string resourcePath)
    {
        // Linear search by exact, case-sensitive path; the first matching entry is used.
        var cache = Instance.cacheList.Find(x => x.path.Equals(resourcePath));
        if(cache != null)
        {
            cache.usedTime = System.DateTime.Now.Ticks;
            var cachedUnit = cache.cacheObj as CType;
            return cachedUnit;
        }

        if (Instance.cacheList.Count > Instance.MaxCacheCount)
        {
            Instance.RemoveOldestUnit();
        }

        // The loaded value is added without a check, so whatever AssetLoader.Load returns for this
        // path is what later hits give back.
        var resource = AssetLoader.Load<CType>(resourcePath);

        cache = new CacheInfo();
        cache.cacheObj = resource;
        cache.usedTime = System.DateTime.Now.Ticks;
        cache.path = resourcePath;
        Instance.cacheList.Add(cache);

        return resource;
    }

    /// <summary>
    /// Gets the resource object async.
    /// </summary>
    /// <returns>The resource object async.</returns>
    /// <param name="resourcePath">Resource path.</param>
    /// <param name="callback">Callback Type => CType</param>
    public static void GetResourceObjectAsync(string resourcePath, System.Action<CType> callback = null)
    {
        Instance.StartCoroutine(Instance.GetResourceObjectCo(resourcePath, callback));
    }

    /// <summary>
    /// Gets the resource object co.
    /// </summary>
    /// <returns>The resource object co.</returns>
    /// <param name="resourcePath">Resource path.</param>
    /// <param name="callback">Callback.</param>
    protected IEnumerator GetResourceObjectCo(string resourcePath, System.Action<CType> callback)
    {
        CacheInfo info = Instance.cacheList.Find(x => x.path.Equals(resourcePath));

        CType resource = null;
        if (info != null)
        {
            info.usedTime = System.DateTime.Now.Ticks;
            resource = info.cacheObj as CType;
        }
        else
        {
            if (Instance.cacheList.Count > Instance.MaxCacheCount)
            {
                Instance.RemoveOldestUnit();
            }

            // Set inside the load callback on success and failure alike, so the loop below ends
            // either way. On failure nothing is cached and callback receives null.
            bool loaded = false;

            AssetLoader.LoadAsync<CType>(resourcePath, null, 
                (AssetLoader.Result<CType> ret) => {
                if (ret.error != null || ret.data == null)
                {
                    Common.Debug.LogWarningFormat("Cache.LoadAsync.Faild:{0} e:{1}", resourcePath, ret.error);
                }
                else
                {
                    resource = ret.data;

                    info = new CacheInfo();
                    info.cacheObj = resource;
                    info.usedTime = System.DateTime.Now.Ticks;
                    info.path = resourcePath;

                    Instance.cacheList.Add(info);
                }

                loaded = true;
                return;
            }
            );

            // Yields one frame at a time. If AssetLoader calls back before returning, loaded is
            // already true and the coroutine goes straight to the callback.
            while (!loaded)
            {
                yield return null;
            }
        }

        //invoke callback
        if (callback != null)
        {
            callback.Invoke(resource);
        }
    }

    protected void RemoveOldestUnit()
    {
        long oldest = long.MaxValue;
        CacheInfo oldestInfo = null;

        // Strict less-than keeps the earliest entry in list order when two entries share the same
        // tick value.
        foreach (var info in cacheList)
        {
            if (info.usedTime < oldest)
            {
                oldest = info.usedTime;
                oldestInfo = info;
            }
        }

        //Unload asset is meaningless when cacheObj is still Mono.Behaviour
        if (oldestInfo != null)
        {
            Resources.UnloadAsset(oldestInfo.cacheObj);
            oldestInfo.cacheObj = null;

            cacheList.Remove(oldestInfo);

            oldestInfo = null;
        }
    }

    /// <summary>
    /// clear unit cache.
    /// </summary>
    public static void RemoveAll()
    {
        // Drops the entries without calling Resources.UnloadAsset, unlike eviction.
        Instance.cacheList.Clear();
    }

    /// <summary>
    /// Gets the cache list.
    /// </summary>
    /// <returns>The cache list.</returns>
    public string GetCacheList()
    {
        string message = string.Empty;

        int count = 1;

        // Entries with no object are skipped and do not use up a number, so the output reads "1:
        // a", "2: b" with no gaps.
        foreach( var c in cacheList)
        {
            if(c == null || c.cacheObj == null)
            {
                continue;
            }
            message += count++ + ": " + c.cacheObj.name + System.Environment.NewLine;
        }

        return message;
    }

    /// <summary>
    /// Dumps the cached object.
    /// for debug
    /// </summary>
    protected void DumpCachedObject()
    {
        string message = "Cached units.";
        foreach (var info in cacheList)
        {
            message += string.Format("\npath:{0} time:{1} obj:{2}", info.path, info.usedTime, info.cacheObj.ToString());
        }
        Common.Debug.Log(message);
    }
}
