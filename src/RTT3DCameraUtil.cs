using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reference-counted owner of the render-to-texture 3D camera and its effects camera. They stay
/// active while any subscriber ID is registered.
/// </summary>
public class RTT3DCameraUtil : MonoBehaviour
{
    private static List<int> subscribers = new List<int>();
    public GameObject RTT3DCamera;
    public GameObject RTT3DCameraEffects;
    private static GameObject RTT3DCameraStatic;
    private static GameObject RTT3DCameraEffectsStatic;
    public GameObject[] RTT3DLayers;
    private static RTT3DCameraUtil _instance;
    public static RTT3DCameraUtil instance
    {
        get
        {
            return _instance;
        }
    }

    private static bool _alreadyRenderingAFrame = false;
    private static float _timeRenderCorotineStarted = 0;

    /// <summary>
    /// Typically called before the 1st frame update of, first time this object is set active.
    /// From this point, you can use coroutines on this object (StartCoroutine())
    /// </summary>
    private void Start()
    {
        // Static copies let the static subscribe, unsubscribe and render methods work without an
        // instance reference.
        RTT3DCameraStatic = RTT3DCamera;
        RTT3DCameraEffectsStatic = RTT3DCameraEffects;
        EnableRTTRenderLayers();
    }

    /// <summary>
    /// This is where your singleton instance is assigned.
    /// </summary>
    private void Awake()
    {
        SingletonInstanceCheck();
    }

    /// <summary>
    /// Test instance not null and not this instance
    /// Destroy this instance if we have reach this point
    /// </summary>
    private void SingletonInstanceCheck()
    {
        // The first instance wins; later copies destroy their whole GameObject.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    /// <summary>
    /// Enables the RTT Cameras
    /// </summary>
    /// <param name="subscriberInstanceID">Identifier of the instannce that calls the funciton</param>
    public static void EnableRTT3DCamera(int subscriberInstanceID)
    {
        // Duplicate subscriptions from the same ID are ignored, so one Disable call always
        // releases it.
        if(!subscribers.Contains(subscriberInstanceID))
        {
            if(RTT3DCameraStatic.activeSelf == false)
            {
                RTT3DCameraStatic.SetActive(true);
            }

            if (RTT3DCameraEffectsStatic.activeSelf == false)
            {
                RTT3DCameraEffectsStatic.SetActive(true);
            }

            subscribers.Add(subscriberInstanceID);
        }
    }

    /// <summary>
    /// Disables the RTT Cameras
    /// </summary>
    /// <param name="subscriberInstanceID">Identifier of the instannce that calls the funciton</param>
    public static void DisableRTT3DCamera(int subscriberInstanceID)
    {
        if(subscribers.Contains(subscriberInstanceID))
        {
            subscribers.Remove(subscriberInstanceID);
            // Shrinks the list's storage after each removal.
            subscribers.TrimExcess();

            // The camera objects may already be destroyed, for example during teardown; the
            // subscriber is still removed.
            if(RTT3DCameraStatic == null || RTT3DCameraEffectsStatic == null)
            {
                return;
            }

            // The cameras turn off only when the last subscriber leaves.
            if (RTT3DCameraStatic.activeSelf == true && subscribers.Count == 0)
            {
                RTT3DCameraStatic.SetActive(false);
            }

            if(RTT3DCameraEffectsStatic.activeSelf == true && subscribers.Count == 0)
            {
                RTT3DCameraEffectsStatic.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Enables the RTT Cameras for 1 frame to render 3D elements
    /// </summary>
    public static IEnumerator Render1Frame()
    {
        // Debounce: a new request is dropped while another is running, unless the running one
        // started over 0.1 s ago, in which case it is assumed stuck and the request proceeds.
        if (!_alreadyRenderingAFrame || Time.time - _timeRenderCorotineStarted > 0.1f)
        {
            _alreadyRenderingAFrame = true;
            _timeRenderCorotineStarted = Time.time;
        }
        else
        {
            yield break;
        }

        // With subscribers present the cameras are already on, so nothing is toggled.
        if (subscribers.Count == 0)
        {
            RTT3DCameraStatic.SetActive(true);
            RTT3DCameraEffectsStatic.SetActive(true);
            // Two end-of-frame waits give the cameras at least one full rendered frame before they
            // switch off again.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Checked again because a subscriber may have joined during the wait and needs the
            // cameras kept on.
            if (subscribers.Count == 0)
            {
                RTT3DCameraStatic.SetActive(false);
                RTT3DCameraEffectsStatic.SetActive(false);
            }
        }

        // Reached only by a request that passed the debounce check; dropped requests exit earlier
        // without touching the flag.
        _alreadyRenderingAFrame = false;
    }

    public void HandleRender1Frame()
    {
        StartCoroutine(Render1Frame());
    }

    public void EnableRTTRenderLayers()
    {
        foreach (var item in RTT3DLayers)
        {
            // Null entries in the inspector array are skipped.
            if(item == null)
            {
                continue;
            }
            item.SetActive(true);
        }
    }
}
