using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the warnings that are enabled, one per line, until WarningDisable clears them all.
/// </summary>
public class WarningUIHandler : MonoBehaviour
{
    [SerializeField] private GameObject warningArea;
    [SerializeField] private TMP_Text warningText;

    private readonly List<string> warnings = new List<string>();

    /// <summary>
    /// Shows the warning with its error id. With keepOtherWarnings the warnings shown already
    /// stay; a warning already shown is not repeated.
    /// </summary>
    public void WarningEnable<T>(WarningUIObject<T> warning, bool keepOtherWarnings) where T : Enum
    {
        if (!keepOtherWarnings)
        {
            warnings.Clear();
        }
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
