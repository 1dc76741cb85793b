// Stand-in for the Input System's InputValue (com.unity.inputsystem), written from the calls the project makes.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The value an input action hands to its On&lt;Action&gt; message; a test builds one with the
    /// value the control reads.
    /// </summary>
    public class InputValue
    {
        private readonly object value;

        public InputValue(object value)
        {
            this.value = value;
        }

        public TValue Get<TValue>() where TValue : struct
        {
            return (TValue)value;
        }
    }
}
