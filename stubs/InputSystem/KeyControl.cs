// Stand-in for the Input System's KeyControl (UnityEngine.InputSystem.Controls), written from the calls the project makes.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key)
        {
            keyCode = key;
            string keyName = key.ToString();
            name = char.ToLowerInvariant(keyName[0]) + keyName.Substring(1);
            displayName = keyName.StartsWith("Digit") ? keyName.Substring(5) : keyName;
        }

        public Key keyCode { get; }
    }
}
