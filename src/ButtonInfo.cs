using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Describes one dialog button: its label, its look, what it does and whether it closes the
/// dialog.
/// </summary>
[Serializable]
public class ButtonInfo
{
    public LocalizedString buttonText;
    public buttonType buttonType;
    public bool closeUIBuilderFrame = true;
    public UnityEvent onClick;

    private string buttonTextString;
    private Action action;

    public ButtonInfo()
    {
    }

    public ButtonInfo(string text, buttonType type, Action onPressed, bool closeFrame = true)
    {
        buttonTextString = text;
        buttonType = type;
        action = onPressed;
        closeUIBuilderFrame = closeFrame;
    }

    /// <summary>
    /// Adds the button to the frame the parent holds; the press runs the action first, then the
    /// inspector-set event.
    /// </summary>
    public Button CreateButton(Transform parent)
    {
        var frame = parent.GetComponent<UIBuilderFrame>();
        string text = buttonTextString ?? buttonText?.GetLocalizedString() ?? "";
        Button button = buttonType == buttonType.active
            ? DialogBoxBuilder.uiBuilder.AddButtonActive(frame, text)
            : DialogBoxBuilder.uiBuilder.AddButtonText(frame, text);
        button.onClick.AddListener(() =>
        {
            action?.Invoke();
            onClick?.Invoke();
        });
        return button;
    }
}
