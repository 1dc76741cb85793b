using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours a graphic from the first game data value, through colour steps that blend between
/// their values.
/// </summary>
public class DisplayLayoutElementColor : DisplayLayoutElementBase
{
    [SerializeField]
    private Graphic graphic;

    [SerializeField]
    private DisplayColorFloatMatch floatMatcher = new DisplayColorFloatMatch();

    public void UpdateFloatMatcher(DisplayColorFloatMatch matcher)
    {
        floatMatcher = matcher;
    }

    protected override void DataUpdated()
    {
        if (graphic == null || data.Count == 0)
        {
            return;
        }
        graphic.color = floatMatcher.GetMatch(GameDataMediator.GetGameDataFloat(data[0]));
    }
}
