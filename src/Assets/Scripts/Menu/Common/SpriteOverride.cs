/*
 * Switches each target sprite to a state variant by replacing the text after the last '#' in its
 * name with a suffix. When localized is set and the short language is "en", "_en" is appended.
 * Subclasses call SetName with their state suffixes.
 */
using Common;
using UnityEngine;

namespace Menu
{
    public class SpriteOverride : MonoBehaviour
    {
        public UISprite[] targetSprites;
        public bool localized;

        public string normalSuffix = "normal";

        protected virtual void SetName(string suffix)
        {
            var localizedSuffix = getLocalizedSuffix();

            foreach(var sprite in targetSprites)
            {
                if(sprite != null)
                {
                    // For example, "btn#normal" with suffix "active" in English becomes
                    // "btn#active_en". The name changes only if the atlas has that sprite, so a
                    // missing variant keeps the current look, and names without '#' are skipped.
                    var keyIndex = sprite.spriteName.LastIndexOf("#");
                    if(keyIndex != -1)
                    {
                        var key = sprite.spriteName.Substring(0, keyIndex) + "#" + suffix + localizedSuffix;
                        var spriteData = sprite.atlas.GetSprite(key);
                        if(spriteData != null)
                        {
                            sprite.spriteName = key;
                        }
                    }
                }
            }
        }

        protected string getLocalizedSuffix()
        {
            var localizedSuffix = string.Empty;
            if(localized && LocalizeManager.ShortLang == "en")
            {
                localizedSuffix = "_en";
            }
            return localizedSuffix;
        }
    }
}
