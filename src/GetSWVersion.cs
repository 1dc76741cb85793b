/*
 * Shows the application version in a label and binds F11 and F12 to copying the version or build
 * number to the clipboard. The label is finished only after the software update service reports
 * that it is initialised, and then gains suffixes for a debug build, the release type and a
 * distribution warning. In the editor, every deserialization of the component copies the inspector
 * flag into a static field and writes the selected versionType to an XML settings file under
 * Assets/PostBuildData.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using TMPro;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Application = UnityEngine.Application;

public class GetSWVersion : SingletonMonoBehaviour<GetSWVersion>, ISerializationCallbackReceiver
{
    public TMP_Text versionLabel;
    public SWVersionType versionType;
    /// <summary>
    /// Set for every version type except RELEASE and REVIEWERRELEASE; it adds the distribution
    /// warning line.
    /// </summary>
    private bool notForPublicUse;
    private static string defaultDirectoryPath = "";
    private static readonly string fileNamePostBuildSettings = "\\PostBuild Settings.xml";
    private const string SettingsXMLRootName = "PostBuildSettings";
    public bool disableAutoVersioning = false;
    /// <summary>
    /// Static copy of the serialized flag, set in OnAfterDeserialize and readable without an
    /// instance.
    /// </summary>
    public static bool DisableAutoVersioning = false;

    // Start is called before the first frame update
    private void Start()
    {
        StartCoroutine(SetVersionLabels());
    
        KeyboardShortcutManager.RunActionWithKeyCombination(CopyVersionToClipboard, new() { Keyboard.current.f11Key } );
        KeyboardShortcutManager.RunActionWithKeyCombination(CopyBuildToClipboard, new() { Keyboard.current.f12Key } );
    }

    private void CopyVersionToClipboard()
    {
        if (Application.isEditor)
        {
            // In the editor the build part is generated on the fly: a 14-digit local timestamp in
            // yyyyMMddHHmmss format is appended after a dot.
            Clipboard.SetText(Application.version + "." + DateTime.Now.ToString("yyyyMMddHHmmss"));
            DialogBoxHandler.AddToNotificationQueueSuccess("RaceHub version number generated and copied to clipboard");
        }
        else
        {
            Clipboard.SetText(Application.version);
            DialogBoxHandler.AddToNotificationQueueSuccess("RaceHub version number copied to clipboard");
        }
    }
    
    private void CopyBuildToClipboard()
    {
        if (Application.isEditor)
        {
            Clipboard.SetText(DateTime.Now.ToString("yyyyMMddHHmmss"));
            DialogBoxHandler.AddToNotificationQueueSuccess("RaceHub build number generated and copied to clipboard");
        }
        else
        {
            string[] strings = Application.version.Split(".");
            if (strings.Length == 4)
            {
                Clipboard.SetText(strings[3]);
                DialogBoxHandler.AddToNotificationQueueSuccess("RaceHub build number copied to clipboard");
            }
            else
            {
                DialogBoxHandler.AddToNotificationQueueError("Couldn't copy RaceHub build number. Maybe build number isn't presented in the expected format?");
            }
        }
    }

    IEnumerator SetVersionLabels()
    {
        // Outside the editor the raw version is shown at once, before the wait below.
        if (!Application.isEditor)
        {
            versionLabel.text = Application.version;
        }

        // Polls once per frame until the update service is initialised, then rewrites the label.
        while (!SoftwareUpdateManager.SoftwareUpdateServiceInitialized)
            yield return new WaitForEndOfFrame();

        if (versionType != SWVersionType.RELEASE && versionType != SWVersionType.REVIEWERRELEASE)
        {
            versionLabel.text = Application.version;
            notForPublicUse = true;
        }
        else
        {
            // Release types show the update service's presentable string instead of
            // Application.version.
            versionLabel.text = SoftwareUpdateService.GetCurrentVersionPresentableString(false);
        }

        if (Debug.isDebugBuild && !Application.isEditor) versionLabel.text += " DEV";

        // RELEASE has no case and adds nothing; REVIEWERRELEASE adds no text and only reports a
        // message.
        switch (versionType)
        {
            case SWVersionType.PREALPHA:
                versionLabel.text += " PRE-ALPHA";
                break;
            case SWVersionType.ALPHA:
                versionLabel.text += " ALPHA";
                break;
            case SWVersionType.BETA:
                versionLabel.text += " BETA";
                break;
            case SWVersionType.RELEASECANDIDATE:
                versionLabel.text += " RELEASE CANDIDATE";
                break;
            case SWVersionType.DEVTEST:
                versionLabel.text += " DEV TEST";
                break;
            case SWVersionType.USERTEST:
                versionLabel.text += " USER TEST";
                break;
            case SWVersionType.REVIEWERRELEASE:
                ErrorInformer.AddMessage("Reviewer release detected!");
                break;
        }

        if (notForPublicUse) versionLabel.text += "\nNOT FOR DISTRIBUTION";
    }

    public void OnBeforeSerialize()
    {
       
    }
        
    /// <summary>
    /// Runs after Unity deserializes the component; outside the editor it returns at once, so the
    /// XML file is only written while in the editor.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (!Application.isEditor) return;

        DisableAutoVersioning = disableAutoVersioning;

        BuildPostBuildXml();
    }

    private void BuildPostBuildXml()
    {
        // The path is built from the process's working directory with backslash separators, and
        // the folder is created if it does not exist.
        defaultDirectoryPath = System.IO.Directory.GetCurrentDirectory() + @"\Assets\PostBuildData";
        
        if (!System.IO.Directory.Exists(defaultDirectoryPath))
        {
            System.IO.Directory.CreateDirectory(defaultDirectoryPath);
        }

        XDocument doc = new XDocument();
        // Writes a PostBuildSettings root element with a single versionType element that holds the
        // enum name.
        XElement root = new XElement(SettingsXMLRootName, 
            new XElement("versionType", versionType)
            );
        doc.Add(root);
            
        using (TextWriter writer = StreamWriterWrapper.GetStreamWriter(param => new StreamWriter(param), defaultDirectoryPath + fileNamePostBuildSettings, out var e, true))
        {
            // If the wrapper reports an exception, it is rethrown before anything is written.
            if (e != null)
                throw e;
        
            doc.Save(writer);
        }
    }
}
