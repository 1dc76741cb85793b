using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Holds the text of the tooltip shown for the object it sits on, whether it is shown, and
/// whether it shows below the cursor.
/// </summary>
public class ToolTipInstantiator : MonoBehaviour
{
    public LocalizedString toolTipLocalizedString;
    public bool toolTipEnabled = true;
    /// <summary>Shows the tooltip below the cursor instead of above it, e.g. near the bottom of a list.</summary>
    public bool SetToolTipBelowCursor;
}
