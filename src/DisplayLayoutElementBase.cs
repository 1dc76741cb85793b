using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

/// <summary>
/// Base of the elements of display layouts and LED effects, which show game data. Subclasses
/// override DataUpdated, which runs every frame, and Setup, which runs once at Start. An element
/// marked as an LED effect registers itself with the LED effect service, whose menu then sets its
/// state, temp state and colours through the identifier's actions.
/// </summary>
public class DisplayLayoutElementBase : MonoBehaviour
{
    [SearchableEnum]
    [SerializeField]
    protected List<GameDataIdentifier> data = new List<GameDataIdentifier>();

    [SerializeField]
    private bool registerAsLedEffect;

    [SerializeField]
    protected DisplayLayoutElementIdentifier identifier = new DisplayLayoutElementIdentifier();

    /// <summary>While true, until overrideDataEndTime, the effect shows a demo instead of game data.</summary>
    protected bool overrideData;
    protected float overrideDataEndTime;

    protected virtual void DataUpdated()
    {
    }

    protected virtual void Setup()
    {
    }

    public IEnumerable<GameDataIdentifier> GetDataIdentifiers()
    {
        return data;
    }

    public void AddGameData(GameDataIdentifier identifier)
    {
        data.Add(identifier);
    }

    public void ClearGameData()
    {
        data.Clear();
    }

    /// <summary>
    /// Wires the identifier's actions to this element (a state or colours set tell the service of
    /// the change) and registers it with the LED effect service under its identifier.
    /// </summary>
    public void RegisterSelf()
    {
        identifier.Serializables.GameDataIdentifiers = data;
        identifier.setStateAction = state =>
        {
            identifier.Serializables.state = state;
            LEDEffectService.EffectUpdated();
        };
        identifier.setStateTempAction = state => identifier.Serializables.tempState = state;
        identifier.setColorAction = colors =>
        {
            identifier.Serializables.Color = colors;
            LEDEffectService.EffectUpdated();
        };
        identifier.overrideDataAction = (state, time) =>
        {
            overrideData = state;
            overrideDataEndTime = Time.time + time;
        };
        identifier.stopEffectAction = () => overrideData = false;
        LEDEffectService.RegisterEffect(identifier, this);
    }

    /// <summary>Takes the data and settings of a loaded profile's entry for this element.</summary>
    public void SetupFromSerializables(DisplayLayoutElementIdentifierSerializables serializables)
    {
        identifier.Serializables = serializables;
        data = serializables.GameDataIdentifiers;
    }

    void Start()
    {
        Setup();
        if (registerAsLedEffect)
        {
            RegisterSelf();
        }
    }

    void Update()
    {
        if (overrideData && Time.time >= overrideDataEndTime)
        {
            overrideData = false;
        }
        DataUpdated();
    }
}
