/*
 * A paddle that also stores a clutch bite point in two linked forms: a 0–1 norm and a 0–100 raw
 * integer. Each setter keeps the other form in step.
 */
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    public class HIO_PaddleClutch : HIO_Paddle
    {
        // Clutch is the same as a paddle, but it has set the Bitepoint position. 
        public float BitePointNorm { get; private set; } = 0.75f;
        public int BitePointRaw { get; private set; } = 75;

        public HIO_PaddleClutch(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, HIO_HIDAxis axis, HIO_HIDButton button) : base(orientation, position, inputMapping, axis, button)
        {
        }
        
        public void SetBitePointNorm(float bitePointNorm)
        {
            BitePointNorm = bitePointNorm;
            // Rounds to the nearest percent: 0.756 gives 75.6 + 0.5 = 76.1, stored as 76. Unlike
            // SetBitePointRaw, it reports no change flag.
            BitePointRaw = (int)(BitePointNorm * 100 + 0.5f);
        }
        
        public bool SetBitePointRaw(int bitePointRaw)
        {
            if (bitePointRaw == BitePointRaw) return false;
            BitePointRaw = bitePointRaw;
            // Dividing by 100f keeps the fraction, so 75 gives 0.75 rather than integer 0.
            BitePointNorm = BitePointRaw / 100f;
            return true;
        }
    }
}
