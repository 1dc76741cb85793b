using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Holds the text of the tooltip shown for the object it sits on.
/// </summary>
public class ToolTipInstantiator : MonoBehaviour
{
    public LocalizedString toolTipLocalizedString;
}
