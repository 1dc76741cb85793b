using System.Collections;
using ServicesAndManagers;
using UnityEngine;

/// <summary>
/// Runs coroutines for classes that are not MonoBehaviours.
/// </summary>
public class CoroutineHandler : SingletonMonoBehaviour<CoroutineHandler>
{
    public static Coroutine StartCoroutineExternal(IEnumerator routine)
    {
        return Instance.StartCoroutine(routine);
    }

    public static void StopCoroutineExternal(Coroutine coroutine)
    {
        if (coroutine != null)
        {
            Instance.StopCoroutine(coroutine);
        }
    }
}
