/*
 * Sizes a pip guide and its textures to a game data maximum. Each frame it updates the maximum,
 * then, only when it changed, converts it into a pip count rounded up to whole groups of sub-pips
 * and passes the resulting top value to the pip handler and to every texture's input range.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

public class PipGuideDisplayElement : MonoBehaviour
{
    [SerializeField] private Display.PipGuideHandler pipGuideHandler;
    [SerializeField] private List<DisplayLayoutElementTexture> elementTexture;

    [SerializeField] private bool useGameMaxData;
    [ConditionalField(nameof(useGameMaxData), true), SearchableEnum, SerializeField] private GameDataIdentifier identifier;
    [ConditionalField(nameof(useGameMaxData), true), SerializeField] private float dataAmountMax;
    [ConditionalField(nameof(useGameMaxData), false), SearchableEnum, SerializeField] private GameDataIdentifier gameDataIdentifier;

    [ConditionalField(nameof(useGameMaxData), true), SerializeField] private float dataAmountPerPip = 1000;

    private bool dataAmountChanged;
    
    void Start()
    {
        GetAndCheckGameData();
        // Start forces one recalculation even when the maximum did not change, so the guide is
        // sized from the serialized values.
        CheckDataChanged(true);
    }

    void Update()
    {
        GetAndCheckGameData();
        CheckDataChanged();
    }

    void GetAndCheckGameData()
    {
        if (useGameMaxData)//Only used for when this is basically fuel that can refuel. i.e pipMax can be higher than the value first detected.
        {
            float value = GameDataMediator.GetGameDataFloat(gameDataIdentifier);
            
            // In this mode the maximum follows the live value both up and down, but ignores zero
            // and negative readings.
            if (value != dataAmountMax && value > 0)
            {
                dataAmountMax = value;
                dataAmountChanged = true;
            }
        }
        else
        {
            float value = GameDataMediator.GetGameDataFloat(identifier);
            
            // Otherwise the maximum only grows, keeping the highest value seen, starting from the
            // serialized dataAmountMax.
            if (value > dataAmountMax)
            {
                dataAmountMax = value;
                dataAmountChanged = true;
            }
        }
    }

    void CheckDataChanged(bool skipCheck = false)
    {
        if (dataAmountChanged || skipCheck)
        {
            var pipAmountData = Mathf.CeilToInt(dataAmountMax / dataAmountPerPip);

            if (pipGuideHandler.SubPipPerPip > 0)
            {
                // With dataAmountMax 4500, dataAmountPerPip 1000 and SubPipPerPip 1: 4.5 rounds up
                // to 5 pips, groups are 2 wide, 5 / 2 gives 2 full groups with remainder 1, so the
                // count rises to 6 and the top value becomes 6000. Counts smaller than one group
                // are left as they are.
                int totalPipits = pipAmountData / (pipGuideHandler.SubPipPerPip + 1);

                if (totalPipits > 0)
                {
                    int remainder = pipAmountData % (pipGuideHandler.SubPipPerPip + 1);
                    if (remainder != 0)
                    {
                        pipAmountData = pipAmountData - remainder + pipGuideHandler.SubPipPerPip + 1;
                    }
                }
            }

            float maxPipValue = dataAmountPerPip * pipAmountData;
            pipGuideHandler.SetMinAndMaxPipValue( maxPipValue);
            // At least one pip is requested even when the maximum is zero, while the top value
            // passed above stays 0.
            pipGuideHandler.SetPipAmount(pipAmountData > 0 ? pipAmountData : 1);
            foreach (var item in elementTexture)
            {
                item.SetMinAndMaxNormalizedInputValues(0f, maxPipValue);
            }
            dataAmountChanged = false;
        }
    }
}
