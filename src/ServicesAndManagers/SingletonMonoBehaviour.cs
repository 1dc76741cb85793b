using UnityEngine;

namespace ServicesAndManagers
{
    /// <summary>
    /// Base of the scene services: one instance of T lives in the loaded scene, reached through
    /// Instance. The instance is looked up on first use, so it is found even before its own Awake.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>(true);
                }
                return _instance;
            }
        }

        /// <summary>
        /// A second instance of T destroys its whole GameObject, so only the first one found stays.
        /// </summary>
        protected void SingletonInstanceCheck()
        {
            if (Instance != this)
            {
                Destroy(gameObject);
            }
        }
    }
}
