/*
 * Runs in the boot scene. On start it shrinks the built player into a borderless 300×400 window
 * centred on the screen, caps the frame rate at 30 and shows the application version. From the
 * second LateUpdate on, once SingleInstanceCheck reports no other instance, it starts loading the
 * main scene asynchronously, at most once per component. After that load it shows a blackout
 * object for a frame and then unloads the loading scene. Both coroutines return at once in the
 * editor.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BootUpUI : MonoBehaviour
{
    private bool                    firstFrame;

    private bool                    loading;

    public string                   mainSceneName;

    public string                   loadingSceneName;

    [SerializeField]
    public RaceHubWindowHandler     windowHandler;

    [SerializeField]
    public TMP_Text version;

    [SerializeField]
    private GameObject blackoutObject;

    private void Start()
    {
        windowHandler.UpdateCurrentWindowInformation(true);

        ResolutionChangeUtil.resolutionChangeHappening = true;

        StartCoroutine(HandleResolution());

        Application.backgroundLoadingPriority   = ThreadPriority.Low;

        Application.targetFrameRate             = 30;
        version.text                            = Application.version;
    }

    private void LateUpdate()
    {
        // firstFrame is only set by the else branch, so the first LateUpdate never starts a load.
        // The loading flag then keeps the coroutine from being started twice.
        if (firstFrame && !loading && SingleInstanceCheck.noInstanceDetected)
        {
            StartCoroutine(LoadAsyncScene());
            loading = true;
        }
        else
        {
            firstFrame = true;
        }
    }

    private IEnumerator HandleResolution()
    {
        if (Application.isEditor)
        {
            yield break;
        }

        int width = 300;
        int height = 400;

        // Centres the window on the current display: on a 1920×1080 screen, xPos = 960 − 150 = 810
        // and yPos = 540 − 200 = 340.
        int xPos        = Screen.currentResolution.width / 2 - width / 2;
        int yPos        = Screen.currentResolution.height / 2 - height / 2;

        Screen.SetResolution(width, height, false);

        // Each step waits for the end of a frame, so resizing, moving and border removal happen on
        // separate frames.
        yield return new WaitForEndOfFrame();

        windowHandler.SetNewWindowPos(xPos, yPos, (short)width, (short)height);

        yield return new WaitForEndOfFrame();

        windowHandler.ShowWindowBorders(false);

        yield return new WaitForEndOfFrame();
    }

    private IEnumerator LoadAsyncScene()
    {
        if (Application.isEditor)
        {
            yield break;
        }

        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(mainSceneName);

        while (!asyncLoad.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        blackoutObject.SetActive(true);

        yield return new WaitForEndOfFrame();

        SceneManager.UnloadSceneAsync(loadingSceneName);
    }
}
