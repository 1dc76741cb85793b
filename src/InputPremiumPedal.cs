using UnityEngine;
using UnityEngine.InputSystem;

    /// <summary>
    /// Stores the latest pedal axis values received from Input System messages.
    /// </summary>
    public class InputPremiumPedal : MonoBehaviour
    {
        public float throttle;
        public float brake;
        public float clutch;
        // Public float the real time since startup when input timestamp was last registered
        public float lastInputTimeStamp = 0;

        // <summary>
        // Invoked by pedal event when the throttle pedal in moved. Value is between 0 for fully released and 1 for
        // fully pressed.
        // <summary>
        public void OnThrottle(InputValue value)
        {
            throttle = value.Get<float>();
            // Only throttle input updates the timestamp; brake and clutch leave it unchanged.
            lastInputTimeStamp = Time.realtimeSinceStartup;
        }

        public void OnBrake(InputValue value)
        {
            brake = value.Get<float>();
        }

        public void OnClutch(InputValue value)
        {
            clutch = value.Get<float>();
        }
    }
