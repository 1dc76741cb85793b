/// <summary>
/// Holds a device-defines path and the name of an existing device to copy, which the constructor
/// sets together.
/// </summary>
public class CodemastersDeviceConfig
{
    public string pathToDeviceDefines;
    public string existingDeviceToCopyName;

    public CodemastersDeviceConfig(string pathToDeviceDefines, string existingDeviceToCopyName)
    {
        this.pathToDeviceDefines = pathToDeviceDefines;
        this.existingDeviceToCopyName = existingDeviceToCopyName;
    }
}
