/*
 * Loads cut-in sprites through the shared CacheManager, appending ".png" to each path, and reports
 * 50 as its maximum cache count.
 */
using UnityEngine;

namespace Battle{
public class CutinIconCache : CacheManager<CutinIconCache, Sprite> {
	protected override int MaxCacheCount { get{ return 50;} }

	public static Sprite GetIcon( string resourcePath ){
		Sprite _obj = CacheManager<CutinIconCache,Sprite>.GetResourceObject( resourcePath + ".png");
		return _obj;
	}

	


}
}
