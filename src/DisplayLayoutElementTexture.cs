using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills an image by the first game data value, normalized between the minimum and maximum input
/// values and clamped to 0..1.
/// </summary>
public class DisplayLayoutElementTexture : DisplayLayoutElementBase
{
    [SerializeField]
    private Image image;

    [SerializeField]
    private float minNormalizedInputValue;

    [SerializeField]
    private float maxNormalizedInputValue = 1f;

    public void SetMinAndMaxNormalizedInputValues(float min, float max)
    {
        minNormalizedInputValue = min;
        maxNormalizedInputValue = max;
    }

    protected override void DataUpdated()
    {
        if (image == null || data.Count == 0)
        {
            return;
        }
        var value = GameDataMediator.GetGameDataFloat(data[0]);
        image.fillAmount = NormalizationUtil.GetNormalizedValue(value, minNormalizedInputValue, maxNormalizedInputValue, true);
    }
}
