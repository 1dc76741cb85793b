using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

/// <summary>
/// Shows a particle effect while the first game data value is above a limit, e.g. glowing brakes
/// above their critical temperature.
/// </summary>
public class DisplayLayoutElementParticle : DisplayLayoutElementBase
{
    [SerializeField]
    private GameObject particles;

    [SerializeField]
    private float floatLimit;

    public void SetFloatLimit(float limit)
    {
        floatLimit = limit;
    }

    protected override void DataUpdated()
    {
        if (particles == null || data.Count == 0)
        {
            return;
        }
        var active = GameDataMediator.GetGameDataFloat(data[0]) > floatLimit;
        if (particles.activeSelf != active)
        {
            particles.SetActive(active);
        }
    }
}
