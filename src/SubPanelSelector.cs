using System;

/// <summary>
/// Sub-panels keyed by a type (e.g. the kind of wheel button selected); only the chosen type's
/// panel is shown.
/// </summary>
[Serializable]
public class SubPanelSelector<T> : GenericToggleGameobjectsWithIdentifier<T>
{
    public void SetPanelActive(T panelType)
    {
        SetActiveWithIdentifier(panelType);
    }
}
