using System;
using UnityEngine;

namespace UtilsGeneric
{
    /// <summary>
    /// Resolves a GameObject through a delegate at the time it is needed, so a request made on
    /// another thread touches the scene only when it is applied on the main thread.
    /// </summary>
    public static class GameObjectFetcherUtil
    {
        public static GameObject GetGameObject(Func<GameObject> fetcherFunc)
        {
            return fetcherFunc();
        }
    }
}
