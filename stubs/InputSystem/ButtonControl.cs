// Stand-in for the Input System's ButtonControl (UnityEngine.InputSystem.Controls), written from the calls the project makes.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button's held state and its this-frame edges; the host drives it through
    /// Keyboard.Press, Keyboard.Release and Keyboard.AdvanceFrame.</summary>
    public class ButtonControl
    {
        public string name { get; protected set; }

        public string displayName { get; protected set; }

        public bool isPressed { get; private set; }

        public bool wasPressedThisFrame { get; private set; }

        public bool wasReleasedThisFrame { get; private set; }

        public bool IsPressed(float buttonPressPoint = 0)
        {
            return isPressed;
        }

        public float ReadValue()
        {
            return isPressed ? 1f : 0f;
        }

        internal void SetPressed(bool pressed)
        {
            if (pressed == isPressed)
            {
                return;
            }
            isPressed = pressed;
            if (pressed)
            {
                wasPressedThisFrame = true;
            }
            else
            {
                wasReleasedThisFrame = true;
            }
        }

        internal void ClearFrameFlags()
        {
            wasPressedThisFrame = false;
            wasReleasedThisFrame = false;
        }

        public override string ToString() => name;
    }
}
