using UnityEngine;

namespace Battle
{
    public class TimeBarController : MonoBehaviour
    { 
        public UISprite GuargeSprite;	// 中の長さを変更する
        public UILabel WaitLabel;

        public void SetGuargeSpriteLangth(float inLength)
        {
            GuargeSprite.width = (int)((float)325f * inLength);
        }
    }
}
