/*
 * Button version of SpriteOverride. On Start it localizes the UIButton's normal, hover and pressed
 * sprite names, then applies normalSuffix to the target sprites. Hover and press events then move
 * the targets to hoverSuffix or pressedSuffix and back to normalSuffix when released.
 */
using Menu;
using UnityEngine;

namespace Menu
{
    [RequireComponent(typeof (UIButton))]
    public class UIButtonSpriteOverride : SpriteOverride
    {
        public string hoverSuffix = "normal";
        public string pressedSuffix = "active";
        public bool keepActive = true;

        void Start()
        {
            var button = GetComponent<UIButton>();
            var sprite = GetComponent<UISprite>();
            if(localized && button != null && sprite != null)
            {
                var localizedSuffix = getLocalizedSuffix();
                // Each state is checked on its own. A state whose "_en" sprite is missing from the
                // atlas keeps its original name.
                if(sprite.atlas.GetSprite(button.normalSprite + localizedSuffix) != null)
                    button.normalSprite = button.normalSprite + localizedSuffix;
                if(sprite.atlas.GetSprite(button.hoverSprite + localizedSuffix) != null)
                    button.hoverSprite = button.hoverSprite + localizedSuffix;
                if(sprite.atlas.GetSprite(button.pressedSprite + localizedSuffix) != null)
                    button.pressedSprite = button.pressedSprite + localizedSuffix;
            }
            SetName(normalSuffix);
        }

        protected void OnHover(bool isOver)
        {
            SetName(isOver ? hoverSuffix : normalSuffix);
        }

        protected void OnPress(bool isDown)
        {
            SetName(isDown ? pressedSuffix : normalSuffix);
        }
    }
}
