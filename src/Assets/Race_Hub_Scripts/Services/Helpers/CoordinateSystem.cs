using System;
using System.Collections.Generic;
using System.Numerics;
using Assets.Race_Hub_Scripts.Services.SimData;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Finds cars alongside the player on the ground plane and sets the Car_Left and Car_Right
    /// LEDs from them.
    /// </summary>
    public static class CoordinateSystem
    {
        private static float carWidth = 2f;
        private static float carLength = 4.4f;

        /// <summary>
        /// A car's place on the ground plane (X, Y) and its height, with Angle in degrees pointing
        /// from the car to its left side, as the readers compute it for their sim's axes.
        /// </summary>
        public class CarCoordinates
        {
            public float X;
            public float Y;
            public float Height;
            public float Angle;

            public CarCoordinates(float x, float y, float height)
            {
                X = x;
                Y = y;
                Height = height;
            }

            public CarCoordinates(float x, float y, float height, float angle) : this(x, y, height)
            {
                Angle = angle;
            }
        }

        public static void SetCarDimensions(float width, float length)
        {
            carWidth = width;
            carLength = length;
        }

        /// <summary>
        /// The direction in degrees of the line from (x1, y1) to (x2, y2), counter-clockwise from
        /// the X axis, in -180..180.
        /// </summary>
        public static float GetAngleOfLineBetweenTwoPoints(float x1, float y1, float x2, float y2)
        {
            return (float)(Math.Atan2(y2 - y1, x2 - x1) * 180.0 / Math.PI);
        }

        /// <summary>
        /// The car's forward direction (its local +Z, in a world with Y up) turned by the rotation
        /// and laid on the ground plane as (X, Z).
        /// </summary>
        public static Vector2 Get2DForwardVectorFromQuat(Quaternion rotation)
        {
            Vector3 forward = Vector3.Transform(Vector3.UnitZ, rotation);
            return new Vector2(forward.X, forward.Z);
        }

        /// <summary>
        /// A car is alongside when it overlaps the player's length and lies within two car widths
        /// to the side; its side is the sign of its offset along the player's Angle (left).
        /// </summary>
        public static void CheckCarLeftAndRight(CarCoordinates player, List<CarCoordinates> others)
        {
            double angle = player.Angle * Math.PI / 180.0;
            double leftX = Math.Cos(angle);
            double leftY = Math.Sin(angle);
            bool left = false;
            bool right = false;

            foreach (CarCoordinates other in others)
            {
                double dx = other.X - player.X;
                double dy = other.Y - player.Y;
                double side = dx * leftX + dy * leftY;
                double along = dx * leftY - dy * leftX;
                if (Math.Abs(along) < carLength && Math.Abs(side) <= 2 * carWidth && side != 0)
                {
                    left |= side > 0;
                    right |= side < 0;
                }
            }

            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, left);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, right);
        }
    }
}
