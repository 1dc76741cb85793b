using UnityEngine;

/// <summary>
/// Logs pedal device events while debugging is on.
/// </summary>
public static class PedalDebugHandler
{
    public static void AddEvent(DevicePropertyEventArgs args)
    {
        Debug.Log($"Pedal event {args.property} [{args.index}]: {args.value}");
    }
}
