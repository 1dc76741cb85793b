using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches between two sets of game objects every toggleInterval seconds: while the state is on
/// the "on" objects are active, otherwise the "off" objects. Each switch tells the callbacks.
/// </summary>
public class GenericToggleGameobjects : MonoBehaviour
{
    [SerializeField] private List<GameObject> gameObjectsOn;
    [SerializeField] private List<GameObject> gameObjectsOff;
    [SerializeField] private float toggleInterval = 10f;

    private readonly List<Action<bool>> stateChangeCallbacks = new List<Action<bool>>();
    private bool state;
    private float timer;

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer >= toggleInterval)
        {
            ResetStateAndTimer(!state);
        }
    }

    public void AddStateChangeCallback(Action<bool> callback)
    {
        stateChangeCallbacks.Add(callback);
    }

    /// <summary>
    /// Sets the state and starts the interval again.
    /// </summary>
    public void ResetStateAndTimer(bool newState)
    {
        timer = 0f;
        state = newState;
        gameObjectsOn.ForEach(x => x.SetActive(state));
        gameObjectsOff.ForEach(x => x.SetActive(!state));
        stateChangeCallbacks.TryRunActionListWithT(state);
    }
}
