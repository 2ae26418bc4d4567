/*
 * Builds resource paths for item icons from material master data and loads icon textures through a
 * shared cache capped at 100 entries. When a load returns null, an "Unknown" icon is substituted
 * unless the caller opts out.
 */
using System;
using Data;
using Table;

namespace Item
{
    public class Util
    {
        public static string IconPath = "Item/";
        public static string UnknownPath = IconPath + "Unknown";

        public static string GetIconPath(UserMaterialData material)
        {
            MaterialData masterData = TableManager.GetMaterialData(material.ItemID);
            // An ItemID with no master record maps to the Unknown icon path instead of failing.
            if ( masterData == null ) return UnknownPath;
            return IconPath + masterData.GraphicPath;
        }

        public static string GetIconPath(MaterialData material)
        {
            return IconPath + material.GraphicPath;
        }
    }

    public class ItemIconCache : CacheManager<ItemIconCache, UnityEngine.Texture>
    {
        protected override int MaxCacheCount
        {
            get { return 100; }
        }

        public static UnityEngine.Texture GetIcon(string resourcePath, bool loadUnknown = true)
        {
            // ".png" is appended here, so callers pass paths without an extension, in the form
            // GetIconPath returns them.
            var icon = GetResourceObject(resourcePath + ".png");
            if ( loadUnknown && icon == null )
            {
                icon = GetResourceObject(Util.UnknownPath + ".png");
            }
            return icon;
        }

        public static void GetIconAsync(string resourcePath, bool loadUnknown = true,Action<UnityEngine.Texture> callback = null)
        {
            GetResourceObjectAsync(resourcePath+".png", (icon)=>{
                // Even in the async path, the Unknown fallback is loaded synchronously before the
                // callback runs; when callback is null, the texture is loaded but not delivered.
                if(loadUnknown && icon == null)
                {
                    icon = GetResourceObject(Util.UnknownPath + ".png");
                }
                if(callback != null){
                    callback(icon);
                }
            });
        }
    }

}
