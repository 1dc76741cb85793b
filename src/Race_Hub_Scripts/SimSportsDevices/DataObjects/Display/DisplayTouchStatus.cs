using System;
using System.Numerics;
using QuavaVex.SimSportsDevices.Devices.Display;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.Display
{
    /// <summary>
    /// Decoded touch report for a display, holding both raw pixel and normalized coordinates.
    /// </summary>
    public class DisplayTouchStatus
    {
        /// <summary>X and Y resolution of the display</summary>
        public Vector2 DisplayResolution;

        public byte ReportId;
        public byte TouchStatusUnion;
        public DISPLAY_TOUCH_EVENT TouchEvent;
        public DISPLAY_TOUCH_TYPE TouchType;
        public bool Detect;

        private byte[] auxData = new byte[4];

        /// <summary>Touch input position in resolution of the display</summary>
        public Vector2 TouchInputRaw;

        /// <summary>Touch input position in a normalized (0-1) space.</summary>
        public Vector2 TouchInputNormalized;

        public DisplayTouchStatus(Vector2 displayResolution)
        {
            DisplayResolution = displayResolution;
        }

        /// <summary>Collapse UX x y coordinates as a single 0-1 normalized x and y coordinates.</summary>
        public bool SetTouchCoordinates(ushort xPos, ushort yPos)
        {
            // Compared before overwriting, so the result reports a change against the previous
            // sample.
            var dataWasUpdated = (xPos != TouchInputRaw.X || yPos != TouchInputRaw.Y);

            // To raw unsigned values
            TouchInputRaw.X = (float) xPos;
            TouchInputRaw.Y = (float) yPos;
            // Normalize
            TouchInputNormalized.X = TouchInputRaw.X / DisplayResolution.X;
            TouchInputNormalized.Y = TouchInputRaw.Y / DisplayResolution.Y;

            return dataWasUpdated;
        }

        /// <summary>
        /// Takes a touch report from the display; true when anything in it changed.
        /// </summary>
        public bool SetDataFromTouchStatus(USB_DISPLAY_TOUCH_STATUS_TYPE touchStatus)
        {
            ReportId = touchStatus.ReportId;
            BitConverter.GetBytes(touchStatus.AuxData).CopyTo(auxData, 0);
            var statusUpdated = ParseStatusUnion(touchStatus.TouchStatusUnion);
            return SetTouchCoordinates(touchStatus.X, touchStatus.Y) | statusUpdated;
        }

        /// <summary>
        /// Bit layout: bits 0-3 event, bits 4-6 type, bit 7 detect. For example, 0x93 gives event
        /// 3, type 1, detect true.
        /// </summary>
        private bool ParseStatusUnion(byte status)
        {
            var dataWasUpdated = TouchStatusUnion != status;

            // Save the raw status payload
            TouchStatusUnion = status;
            // First four bits are the event type
            TouchEvent = (DISPLAY_TOUCH_EVENT) (status & 15);
            // Next three bits are the touch type
            TouchType = (DISPLAY_TOUCH_TYPE) (( status & 112) >> 4);
            // Final bit is the touch detection enable flag
            Detect = ((status & 128) >> 7) != 0;

            return dataWasUpdated;
        }
    }
}
