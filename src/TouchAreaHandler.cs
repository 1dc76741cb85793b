using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The display's touch areas for the next and previous layout, and the background fades between
/// them, which the display layout mediator sizes to the display.
/// </summary>
public class TouchAreaHandler : MonoBehaviour
{
    public Image touchAreaRight;
    public Image touchAreaLeft;
    public Image backgroundFadeTop;
    public Image backgroundFadeBottom;
}
