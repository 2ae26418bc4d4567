using System.Collections;

namespace Thread
{
    /// <summary>
    /// 別スレッドで ThreadFunction を動かし、コルーチンで終わりを待つ仕事
    /// </summary>
    public class Job
    {
        private bool isDone = false;
        private object handle = new object();
        private System.Threading.Thread thread = null;

        public bool IsDone
        {
            get
            {
                lock (handle)
                {
                    return isDone;
                }
            }
            private set
            {
                lock (handle)
                {
                    isDone = value;
                }
            }
        }

        public virtual void Start()
        {
            thread = new System.Threading.Thread(Run);
            thread.Start();
        }

        protected virtual void ThreadFunction()
        {
        }

        /// <summary>
        /// 終わるまで毎フレーム待つ
        /// </summary>
        public IEnumerator WaitFor()
        {
            while (!IsDone)
            {
                yield return null;
            }
        }

        private void Run()
        {
            try
            {
                ThreadFunction();
            }
            catch (System.Exception e)
            {
                // Unity と同じく、スレッドの例外はログに出すだけ
                Common.Debug.LogError(e.ToString());
            }
            IsDone = true;
        }
    }
}
