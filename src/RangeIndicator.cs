using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a wheelbase's rotation range: the lock angle and the full angle as texts, two fills for
/// the parts of the range, and a marker at the wheel's position (-1 to 1 across the bar).
/// </summary>
public class RangeIndicator : MonoBehaviour
{
    [SerializeField] private TMP_Text maxLockText;
    [SerializeField] private TMP_Text maxAngleText;
    [SerializeField] private Image negativeFillImage;
    [SerializeField] private Image positiveFillImage;
    [SerializeField] private RectTransform centerMarker;

    public void UpdateText(int maxLock, int maxAngle)
    {
        if (maxLockText != null) maxLockText.text = maxLock + "°";
        if (maxAngleText != null) maxAngleText.text = maxAngle + "°";
    }

    public void UpdateRange(float negativeFill, float positiveFill, float center)
    {
        if (negativeFillImage != null) negativeFillImage.fillAmount = Mathf.Clamp01(negativeFill);
        if (positiveFillImage != null) positiveFillImage.fillAmount = Mathf.Clamp01(positiveFill);
        if (centerMarker == null) return;

        float position = Mathf.Clamp01((center + 1f) / 2f);
        centerMarker.anchorMin = new Vector2(position, centerMarker.anchorMin.y);
        centerMarker.anchorMax = new Vector2(position, centerMarker.anchorMax.y);
    }
}
