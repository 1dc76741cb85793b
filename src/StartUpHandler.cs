/*
 * Applies the start-minimized and start-with-Windows settings at startup behind a blackout
 * overlay. It also keeps the start-with-Windows registry entry in step with later changes to that
 * setting. The entry is a value in the current user's Run key holding the executable's full path,
 * and failures show a dialog carrying a numeric code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using QuavaVex.Services;
using ServicesAndManagers;
using MenuHandling.DialogBoxes;
using Microsoft.Win32;

public class StartUpHandler : SingletonMonoBehaviour<StartUpHandler>
{
    [SerializeField] LocalizedString setStartupErrorTitle;
    [SerializeField] LocalizedString setStartupErrorText;
    [SerializeField] GameObject blackOutObject;

    private void Start()
    {
        blackOutObject.SetActive(true);
        // Later changes to StartWithWindows reach StartWithWindowsState through SettingChanged.
        SettingsManager.RaceHubSettingChangedEvent += SettingChanged;
        StartCoroutine(StartSettingHandler());
    }

    private void SettingChanged(object sender, Race_Hub_Scripts.Events.RaceHubSettingChangedEventArgs e)
    {
        // Other settings are ignored. The value is cast to bool, so events for this setting must
        // carry one.
        if (!object.Equals(e.Setting, RaceHubSettingsBool.StartWithWindows))
        {
            return;
        }

        StartWithWindowsState((bool)e.Value);
    }

    private void StartWithWindowsState(bool state)
    {
        // Opened writable and created when missing; code 0 is shown if creation also fails.
        RegistryKey rkApp = Registry.CurrentUser.OpenSubKey
               (@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree);

        if (rkApp == null)
        {
            rkApp = Registry.CurrentUser.CreateSubKey
                (@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            if (rkApp == null)
            {
                SpawnStartWithWindowsError(0);
                return;
            }
        }

        // Goes one folder up from Application.dataPath, appends productName plus .exe, and
        // resolves the result to an absolute path.
        string executablePath = System.IO.Path.GetFullPath(Application.dataPath + "/../" +  Application.productName + ".exe");

        // Code for the dialog. Codes 1 and 2 are set only after SetValue or DeleteValue return, so
        // a throw from either call reports -1.
        int errorCode = -1;
 
        try
        {
            if (state == true)
            {                
                rkApp.SetValue("RaceHub", executablePath, RegistryValueKind.String);
                errorCode = 1;
            }
            else
            {                
                // With false, a missing value is not an error.
                rkApp.DeleteValue("RaceHub", false);
                errorCode = 2;
            }
        }

        catch (System.Exception ex)
        {
            ErrorInformer.AddMessage("Tried to change start with windows state. But couldn't.");
            ErrorInformer.AddException(ex);
            SpawnStartWithWindowsError(errorCode);
        }
    }

    private void SpawnStartWithWindowsError(int errorCode)
    {
        // The code string is the only format argument of the error text.
        setStartupErrorText.Arguments = new List<System.Object>();
        setStartupErrorText.Arguments.Add(errorCode.ToString());

        DialogBoxHandler.SpawnConfirmationDialog(setStartupErrorTitle, setStartupErrorText, UIBuilderSerializedVars.Instance.defaultOKText);
    }

    private void StartMinimized(bool state)
    {
        ErrorInformer.AddMessage("Start minimized state is: " + state.ToString());
        if (state)
        {            
            RaceHubWindowHandler.MinimizeWindow();
        }
    }

    IEnumerator StartSettingHandler()
    {
        // Both settings are read before waiting, so the values present at startup are used.
        bool hideWhenMinimizedInit = SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartMinimized);
        bool startWithWindowsInit = SettingsManager.GetBoolSetting(RaceHubSettingsBool.StartWithWindows);

        //Wait for possible resolution difference coroutine to finish before trying to minimize the window.
        while (ResolutionChangeUtil.resolutionChangeHappening)
        {
            yield return new WaitForEndOfFrame();
        }
        StartMinimized(hideWhenMinimizedInit);

        //Wait one more frame to not have MinimizeWindow() problems.
        yield return new WaitForEndOfFrame();
        StartWithWindowsState(startWithWindowsInit);

        // The overlay is hidden only after the minimize and registry steps.
        blackOutObject.SetActive(false);
        
    }
}
