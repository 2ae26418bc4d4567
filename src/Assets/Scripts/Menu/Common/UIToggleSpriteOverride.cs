/*
 * Toggle built on SpriteOverride: each click flips Value, and each state change updates two
 * things. base.SetName restyles targetSprites for hover and press, while the overridden SetName
 * rewrites the sibling UIButton's normalSprite after its last '#'. That button name always follows
 * Value alone, onNormalSuffix when on and normalSuffix when off, whatever the hover or press
 * state.
 */
using Menu;
using UnityEngine;

namespace Menu
{
    public class UIToggleSpriteOverride : SpriteOverride
    {
        private UIButton ToggleButton;	//トグルに使われるボタン
        protected bool value_;

        public string pressedSuffix = "active";
        public string hoverSuffix = "normal";
        public string onNormalSuffix = "active";
        public string onPressedSuffix = "active";
        public string onHoverSuffix = "active";
        
        //トグルの値
        public bool Value
        {
            get
            {
                return value_;
            }
            set
            {
                value_ = value;
                // base.SetName calls SpriteOverride's version directly, while the plain SetName
                // call reaches the override below. The setter runs even when the value does not
                // change.
                base.SetName(value ? onNormalSuffix : normalSuffix);
                SetName(Value ? onNormalSuffix : normalSuffix);
            }
        }
        
        void Start()
        {
            base.SetName(Value ? onNormalSuffix : normalSuffix);
            SetName(Value ? onNormalSuffix : normalSuffix);
        }

        protected void OnHover(bool isOver)
        {
            if (Value)
            {
                base.SetName(isOver ? onHoverSuffix : onNormalSuffix);
                SetName(Value ? onNormalSuffix : normalSuffix);
            }
            else
            {
                base.SetName(isOver ? hoverSuffix : normalSuffix);
                SetName(Value ? onNormalSuffix : normalSuffix);
            }

        }

        protected void OnPress(bool isDown)
        {
            if (Value)
            {
                base.SetName(isDown ? onPressedSuffix : onNormalSuffix);
                SetName(Value ? onNormalSuffix : normalSuffix);
            }
            else
            {
                base.SetName(isDown ? pressedSuffix : normalSuffix);
                SetName(Value ? onNormalSuffix : normalSuffix);
            }
        }

        //スプライトネームを改造し、見た目を変更する
        protected override void SetName( string suffix )
        {
            //もし、ボタンが設定されていて、かつnullでなければ
            ToggleButton = GetComponent<UIButton>();
            // The button is looked up on every call. Without one, only the target sprites change.
            if (ToggleButton != null)
            {
                //スプライト名の末尾から最後の"#"を探す
                int num = ToggleButton.normalSprite.LastIndexOf("#");
                //見つかったら
                if (num != -1)
                {
                    // The new name is written without an atlas lookup: "tgl#normal" with suffix
                    // "active" becomes "tgl#active".
                    var localizedSuffix = getLocalizedSuffix();
                    //"#"より前の部分を、デフォルトスプライト名の代わりに使用する。
                    ToggleButton.normalSprite = ToggleButton.normalSprite.Substring(0, num) + "#" + suffix + localizedSuffix;
                }
            }
        }

        protected void OnClick()
        {
            Toggle();
        }

        protected void Toggle()
        {
            Value = !Value;
        }
    }
}
