using UnityEngine;

/// <summary>
/// The colour scheme of the graph editor's point buttons, handed by the map screens to their
/// graph editor.
/// </summary>
public class ButtonColorHandler : MonoBehaviour
{
}
