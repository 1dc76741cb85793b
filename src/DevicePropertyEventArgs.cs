using System;

/// <summary>
/// A property of a device that changed, with its new value; index is the pin or LED it belongs
/// to, or -1 when it belongs to the whole device.
/// </summary>
public class DevicePropertyEventArgs : EventArgs
{
    public readonly DevicePropertyEventType property;
    public readonly int index;
    public readonly object value;

    public DevicePropertyEventArgs(DevicePropertyEventType property, int index, object value)
    {
        this.property = property;
        this.index = index;
        this.value = value;
    }

    public DevicePropertyEventArgs(DevicePropertyEventType property, object value) : this(property, -1, value)
    {
    }
}
