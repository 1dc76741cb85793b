using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

/// <summary>
/// The label parts of a button prefab that the UI builder sets.
/// </summary>
public class ButtonSerializedValues : MonoBehaviour
{
    public LocalizeStringEvent buttonLocalizationEvent;
    public TMP_Text buttonText;
}
