/*
 * Drives a modal input-locking overlay built from a spinner, a title, message text and a loading
 * bar. Callers reach it through static methods on the singleton instance. Each public setter first
 * checks whether it runs on the main thread. On the main thread it touches the Unity objects
 * directly; on any other thread it records the change for Update to apply on the next frame. Show
 * and hide requests go through a concurrent queue of target-and-state pairs applied in order,
 * while the loading bar value and message string use a flag plus a latest-value field, so only the
 * last value set between frames is shown.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using ServicesAndManagers;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices.XML;
using TMPro;
using UnityEngine;
using UtilsGeneric;

public class InputLockerManager : SingletonMonoBehaviour<InputLockerManager>
{
    [SerializeField] private RandomStringInText messageText;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private LoadingBarHandler loadingBarHandler;
    [SerializeField] private GameObject spinner;
    [SerializeField] private GameObject inputLocker;
    
    private bool updateLoadingBarValue;
    private float loadingBarValueNew;
    private bool setMessageText;
    private string messageTextString;
    /// <summary>
    /// Filled from any thread by the Async methods and drained only in Update; the fetcher lambdas
    /// read Instance fields when the request is applied, not when it is queued.
    /// </summary>
    private readonly ConcurrentQueue<GameObjectFetcherAndEnableState> _elementChangeQueue = new ();

    private void Update()
    {
        // Drains every pending show/hide request in enqueue order, so a hide queued after a show
        // for the same object wins.
        while (_elementChangeQueue.Count != 0)
        {
            if (_elementChangeQueue.TryDequeue(out var element))
            {
                var gameObject = GameObjectFetcherUtil.GetGameObject(element.FetcherFunc);
                // Hiding the locker itself goes through DisableInputLocker so the child elements
                // are reset just as on a main-thread call; showing the locker or toggling any
                // other element only sets its active state.
                if(gameObject == inputLocker && element.Enabled == false)
                    DisableInputLocker();
                else
                    gameObject.SetActive(element.Enabled);
            }
        }

        if (updateLoadingBarValue)
        {
            // Clearing the flag before applying means a background write arriving after this point
            // raises it again and is picked up next frame.
            updateLoadingBarValue = false;
            SetLoadingBarValueNormalized(loadingBarValueNew);
        }

        if (setMessageText)
        {
            setMessageText = false;
            // A null string queued from a worker thread is shown as empty text.
            messageText.text.text = messageTextString ?? string.Empty;
        }
    }

    #region EnableInputLocker

    public static void EnableInputLocker()
    {
        if (ThreadService.IsCallerMainThread() == false)
        {
            EnableInputLockerAsync();
            return;
        }

        Instance.inputLocker.SetActive(true);
    }


    private static void EnableInputLockerAsync()
    {
        Instance._elementChangeQueue.Enqueue(new GameObjectFetcherAndEnableState(true, () => Instance.inputLocker));
    }

    #endregion

    #region DisableInputLocker

    public static void DisableInputLocker()
    {
        if (ThreadService.IsCallerMainThread() == false)
        {
            DisableInputLockerAsync();
            return;
        }
        
        //restore the initial setup
        SetSpinnerEnable(true);
        SetTitleEnable(true);
        SetMessageTextEnable(true);
        SetLoadingBarEnable(false);
        
        // The children are reset before hiding, so the next EnableInputLocker shows spinner, title
        // and message with the loading bar hidden unless a caller changes them in between.
        Instance.inputLocker.SetActive(false);
    }
    private static void DisableInputLockerAsync()
    {
        Instance._elementChangeQueue.Enqueue(new GameObjectFetcherAndEnableState(false, () => Instance.inputLocker));
    }

    #endregion
    

    #region MessageText

    public static void SetMessageTextEnable(bool state)
    {
        if (ThreadService.IsCallerMainThread() == false)
        {
            SetMessageTextEnableAsync(state);
            return;
        }
        
        Instance.messageText.gameObject.SetActive(state);
    }

    protected static void SetMessageTextEnableAsync(bool state)
    {
        Instance._elementChangeQueue.Enqueue(new GameObjectFetcherAndEnableState(state, () => Instance.messageText.gameObject));
    }

    public static void SetMessageTextString(string text)
    {
        if (ThreadService.IsCallerMainThread() == false)
        {
            SetMessageTextStringAsync(text);
            return;
        }
        
        // Unlike the worker-thread path, a null here is passed straight to the text component.
        Instance.messageText.text.text = text;
    }
    
    private static void SetMessageTextStringAsync(string text)
    {
        Instance.messageTextString = text;
        Instance.setMessageText = true;
    }
    #endregion
    #region Title
    
    public static void SetTitleEnable(bool state)
    {
        if (ThreadService.IsCallerMainThread() == false)
        {
            SetTitleEnableAsync(state);
            return;
        }
        
        Instance.title.gameObject.SetActive(state);
    }

    private static void SetTitleEnableAsync(bool state)
    {
        Instance._elementChangeQueue.Enqueue(new GameObjectFetcherAndEnableState(state, () => Instance.title.gameObject));
    }

    #endregion
    #region LoadingBar

    public static void SetLoadingBarEnable(bool state)
    {
        if (ThreadService.IsCallerMainThread() == false)
        {
            SetLoadingBarEnableAsync(state);
            return;
        }
        
        Instance.loadingBarHandler.gameObject.SetActive(state);
    }

    private static void SetLoadingBarEnableAsync(bool state)
    {
        Instance._elementChangeQueue.Enqueue(new GameObjectFetcherAndEnableState(state, () => Instance.loadingBarHandler.gameObject));
    }

    #endregion

    #region Spinner

    public static void SetSpinnerEnable(bool state)
    {
        if (ThreadService.IsCallerMainThread() == false)
        {
            SetSpinnerEnableAsync(state);
            return;
        }
        
        Instance.spinner.SetActive(state);
    }

    private static void SetSpinnerEnableAsync(bool state)
    {
        Instance._elementChangeQueue.Enqueue(new GameObjectFetcherAndEnableState(state, () => Instance.spinner.gameObject));
    }

    #endregion

    public static void SetLoadingBarValueNormalized(float normalizedValue)
    {
        if (ThreadService.IsCallerMainThread() == false)
        {
            SetLoadingBarValueNormalizedAsync(normalizedValue);
            return;
        }
        
        Instance.loadingBarHandler.SetLoadingBarValueNormalized(normalizedValue);
    }

    private static void SetLoadingBarValueNormalizedAsync(float normalizedValue)
    {
        // Two writes in one frame, say 0.3 then 0.8, leave only 0.8 for Update to apply.
        Instance.updateLoadingBarValue = true;
        Instance.loadingBarValueNew = normalizedValue;
    }

    public static bool IsInputLockerActive()
    {
        if (ThreadService.IsCallerMainThread(false) == false)
        {
            // The active state is read only on the main thread; other threads get an error report
            // and false, which looks the same as an inactive locker.
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return false;
        }

        return Instance.inputLocker.activeSelf;
    }
}

/// <summary>
/// Pairs a desired active state with a deferred lookup of the GameObject it applies to, queued by
/// InputLockerManager for its Update loop.
/// </summary>
public class GameObjectFetcherAndEnableState
{
    public bool Enabled { get; }

    public Func<GameObject> FetcherFunc { get; }

    public GameObjectFetcherAndEnableState(bool enabled, Func<GameObject> fetcherFunc)
    {
        Enabled = enabled;
        FetcherFunc = fetcherFunc;
    }
}
