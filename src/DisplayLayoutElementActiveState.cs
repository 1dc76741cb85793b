/*
 * Turns a list of GameObjects on or off from subscribed game data, with an optional invert. The
 * state can come from per-identifier bool subscriptions set up in Setup, or from polling in
 * DataUpdated when lookEveryFrame is set. Polling either ORs the bool values or compares the first
 * identifier's float against a limit. While the game is not connected, changes are ignored unless
 * onlyRunIfGameIsRunning is off, except for the default applied in OnEnable.
 */
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Assets.Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;
using UnityEngine;

public class DisplayLayoutElementActiveState : DisplayLayoutElementBase
{
    [SerializeField]
    private bool defaultDesiredState = true;
    [SerializeField]
    private List<GameObject> objectsToSetStateOn;
    
    [SerializeField] 
    private bool onlyRunIfGameIsRunning = true;
    
    [SerializeField]
    private bool getBoolFromFloat;
    [SerializeField, ConditionalField(nameof(getBoolFromFloat))] // Designed for driving rumble
    private float floatLimit;

    [SerializeField]
    private bool InvertState;

    [SerializeField]
    private bool lookEveryFrame;

    void OnEnable()
    {
        // Passes ignoreConstraints so the default state applies even while disconnected.
        SetActiveState(defaultDesiredState, true);
    }
    protected override void DataUpdated()
    {
        // Polling happens only here; with getBoolFromFloat on but lookEveryFrame off, neither this
        // nor Setup updates the state, so it stays at the OnEnable default.
        if (lookEveryFrame)
        {
            bool currentState = false;
            if (getBoolFromFloat)
            {
                foreach (var d in data)
                {
                    currentState = GameDataMediator.GetGameDataFloat(d) > floatLimit;
                    break; // Only uses the first of the subscribed identifiers
                }
            }
            else
            {
                // True if any subscribed bool is true; with no identifiers the state is false.
                foreach (var d in data)
                {
                    bool gameValue = GameDataMediator.GetGameDataBool(d);
                    if (gameValue)
                    {
                        currentState = true;
                        break;
                    }
                }
            }
            SetActiveState(currentState);
        }
    }

    protected override void Setup()
    {
        // Event subscriptions are used only in plain bool mode; the other modes rely on polling.
        if (!lookEveryFrame && !getBoolFromFloat)
        {
            foreach (var d in data)
            {
                GameDataMediator.AddSubscriptionToGameDataHandler<bool>(d, state => SetActiveState(state));
            }
        }
    }

    private void SetActiveState(bool state, bool ignoreConstraints = false)
    {
        // Skips the change while not Connected if the element is restricted to a running game.
        if (GlobalData.ConnectionInfo != ConnectionState.Connected && onlyRunIfGameIsRunning && !ignoreConstraints)
        {
            return;
        }
        if (InvertState)
        {
            state = !state;
        }

        foreach (var obj in objectsToSetStateOn)
        {
            // The first null entry logs a warning and stops the loop, so later objects in the list
            // keep their state.
            if (obj == null || this.gameObject == null)
            {
                Debug.LogWarning("Object to set active state on doesn't exist, or the object with this script on it doesn't exist. Check that the object hasn't been deleted, or that you don't have an empty reference in your layout.");
                return;
            }

            obj.SetActive(state);
        }
    }
}
