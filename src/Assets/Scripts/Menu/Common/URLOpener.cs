/*
 * Opens TargetURI with Application.OpenURL on click when willOpenOnClick is set. OpenURL and
 * OpenTargetURL open a given or the configured URI directly.
 */
using UnityEngine;

namespace Menu
{
    public class URLOpener : MonoBehaviour
    {
        public string TargetURI = string.Empty;
        public bool willOpenOnClick = true;

        public void OpenURL(string uri)
        {
            Application.OpenURL(uri);
        }

        public void OpenTargetURL()
        {
            OpenURL(TargetURI);
        }

        public void OnClick()
        {
            if(!willOpenOnClick) return;
            OpenURL(TargetURI);
        }
    }
}
