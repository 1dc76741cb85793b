using TMPro;
using UnityEngine;

/// <summary>
/// The message box of a calibration bar, shown while a calibration runs: a title and a message.
/// </summary>
public class CalibrationMessageHandler : MonoBehaviour
{
    public TMP_Text titleText;
    public TMP_Text messageText;
}
