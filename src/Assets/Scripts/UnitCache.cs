/*
 * Caches up to 1000 unit icon textures, appending .png to the path and substituting the dummy icon
 * when a load fails and loadDummy is set. CalcCharaEvo is a plain pair of count and max, both
 * starting at zero.
 */
using System;
using UnityEngine;

namespace Chara{
    public class UnitIconCache : CacheManager<UnitIconCache,Texture>
    {
	    protected override int MaxCacheCount {
		    get {
			    return 1000;
		    }
	    }
        public static Texture GetIcon(string resourcePath, bool loadDummy = true)
        {
	        Texture icon = GetResourceObject(resourcePath + ".png");
	        if(loadDummy && icon == null) {
		        icon = GetResourceObject(Util.DummyIconPath + ".png");
	        }
			return icon;
        }
		
        public static void GetIconAsync(string resourcePath, bool loadDummy = true, Action<Texture> callback = null)
        {
	        GetResourceObjectAsync(resourcePath + ".png",
			(icon) => {
				if(loadDummy && icon == null) {
					// The async path falls back to a synchronous load of the dummy icon.
					icon = GetResourceObject(Util.DummyIconPath + ".png");
				}
				if(callback != null){
					callback(icon);
				}
			});
        }
    }

	public class CalcCharaEvo{
		public int count;
		public int max;
		public CalcCharaEvo(){
			count = 0;
			max = 0;
		}
	}
}
