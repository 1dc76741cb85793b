using System.Threading;
using QuavaVex.Services;

namespace ServicesAndManagers
{
    /// <summary>
    /// This service provides information about if the caller is the main thread or not.
    /// </summary>
    public class ThreadService : SingletonMonoBehaviour<ThreadService>
    {
        /// <summary>
        /// Returns the Main Thread that the game started on.
        /// </summary>
        private static Thread MainThread { get; set; }

        /// <summary>
        /// Must run on the main thread before any IsCallerMainThread call; until then every call
        /// returns false.
        /// </summary>
        private void Awake()
        {
            MainThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Returns false if the function is not performed on the main thread
        /// </summary>
        /// <param name="suppressWarning">if the caller is not on the main thread and you don't want the warning, use this</param>
        /// <returns></returns>
        public static bool IsCallerMainThread(bool suppressWarning = false)
        {
            // The null check makes calls before Awake report not-main-thread instead of comparing
            // against null.
            if (MainThread != null && Thread.CurrentThread == MainThread)
            {
                return true;
            }

            if (!suppressWarning)
            {
                // Logged with a stack trace so the off-thread caller can be found.
                ErrorInformer.AddErrorWithTrace("Caller was not Main Thread!");
            }
            
            return false;
        }
    }
}
