/*
 * Loads prefabs through the shared CacheManager, appending ".prefab" to each path, and reports 50
 * as its maximum cache count.
 */
using UnityEngine;

namespace Battle{
public class CutinObjCacheController : CacheManager<CutinObjCacheController, GameObject> {
	protected override int MaxCacheCount { get{ return 50;} }

	public static GameObject GetObj( string resourcePath ){
		GameObject _obj = CacheManager<CutinObjCacheController,GameObject>.GetResourceObject( resourcePath + ".prefab");
		return _obj;
	}

	


}
}
