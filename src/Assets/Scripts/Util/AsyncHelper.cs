using UnityEngine;

using System.Collections;

namespace Util
{
    public class AsyncHelper : AutoloadSingleton<AsyncHelper>
    {
        public static void SetTimeout(System.Action callback, float seconds)
        {
            // The coroutine runs on the singleton, so destroying its GameObject cancels every
            // pending callback. A null callback throws when the wait ends.
            Instance.StartCoroutine ( Instance.SetTimeoutCo (callback, seconds));
        }

        //specific WaitForSeconds and invoke callback method
        protected IEnumerator SetTimeoutCo(System.Action callback, float seconds){
            
            //some methods like DestroyImmediate cannot be called in Start, Awake scope.
            yield return new WaitForEndOfFrame();
            
            // The delay starts after the frame ends, so the total wait is seconds plus up to one
            // frame.
            yield return new WaitForSeconds(seconds);
            
            callback();
        }
    }
}
