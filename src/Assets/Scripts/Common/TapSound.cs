/*
 * Plays SoundName through SoundManager when the object is clicked, unless willPlayOnClick is off.
 * It plays as a sound effect or as background music depending on playType. The public methods play
 * a given or the configured name directly.
 */
using UnityEngine;
using Sound;

namespace Menu
{
    public class TapSound : MonoBehaviour
    {

        public enum PlayType
        {
            SE,
            BGM
        }

        public PlayType playType = PlayType.SE;
        public string SoundName = string.Empty;
        public bool willPlayOnClick = true;

        public void PlaySound(string name)
        {
            SoundManager.PlaySE(name);
        }

        public void PlayMusic(string name)
        {
            SoundManager.PlayBGM(name);
        }

        public void PlaySoundByDefault()
        {
            SoundManager.PlaySE(SoundName);
        }

        public void PlayBGMByDefault()
        {
            SoundManager.PlayBGM(SoundName);
        }

        public void OnClick()
        {
            if(!willPlayOnClick) return;
            // Any playType other than SE is played as BGM.
            if (playType == PlayType.SE)
            {
                PlaySoundByDefault();
            }
            else
            {
                PlayBGMByDefault();
            }
        }
    }
}
