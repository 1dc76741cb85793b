using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the warnings enabled in the last status check, one per line, until WarningDisable clears them all.
/// </summary>
public class WarningUIHandler : MonoBehaviour
{
    [SerializeField] private GameObject warningArea;
    [SerializeField] private TMP_Text warningText;

    private readonly List<string> warnings = new List<string>();
    private int warningsFrame = -1;

    /// <summary>
    /// Shows the warning with its error id. With keepOtherWarnings the warnings shown in the same
    /// frame (the same status check) stay, so a check lists the current warnings only; a warning
    /// already shown is not repeated.
    /// </summary>
    public void WarningEnable<T>(WarningUIObject<T> warning, bool keepOtherWarnings) where T : Enum
    {
        if (!keepOtherWarnings || warningsFrame != Time.frameCount)
        {
            warnings.Clear();
        }
        warningsFrame = Time.frameCount;
        string text = warning.warningText.GetLocalizedString(warning.ErrorId);
        if (!warnings.Contains(text))
        {
            warnings.Add(text);
        }
        warningText.text = string.Join("\n", warnings);
        warningArea.SetActive(true);
    }

    public void WarningDisable()
    {
        warnings.Clear();
        warningText.text = "";
        warningArea.SetActive(false);
    }
}
