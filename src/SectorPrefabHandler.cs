using TMPro;
using UnityEngine;

/// <summary>
/// One sector time readout of the display: its elements, which the sector time spawner binds to
/// the sector's game data, its label and the fade that removes an outdated readout.
/// </summary>
public class SectorPrefabHandler : MonoBehaviour
{
    public DisplayLayoutElementBase sectorTime;
    public DisplayLayoutElementBase sectorDelta;
    public DisplayLayoutElementBase elementColor;
    public DisplayLayoutElementBase deltaElementColor;
    public DisplayLayoutElementBase invalidIcon;
    public TMP_Text descriptor;
    public FadeUpImage fadeScript;
    public int sectorNumber;
}
