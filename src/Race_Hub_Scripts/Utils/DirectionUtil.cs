/*
 * Maps a hat-switch angle, normalized to 0..1, to a HatDirectionType, and a HatDirectionType to a
 * selector indicator input. The static constructor builds DirectionMap once by splitting the unit
 * range into equal sectors, one per non-None direction. AngleToHatDirection then scans those
 * sectors for the one containing the angle.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;

namespace Race_Hub_Scripts.Utils
{
    public static class DirectionUtil
    {
        /// <summary>
        /// Each value is a sector as (start, end) in 0..1; X greater than Y marks a sector that
        /// wraps past 1 back to 0.
        /// </summary>
        public static readonly Dictionary<HatDirectionType, Vector2> DirectionMap = new();

        private static readonly Dictionary<HatDirectionType, SelectorIndicatorIdentifierInput> HatToSelectorIndicatorMap = new()
        {
            {HatDirectionType.None, SelectorIndicatorIdentifierInput.NONE},
            {HatDirectionType.Up, SelectorIndicatorIdentifierInput.UP},
            {HatDirectionType.Right, SelectorIndicatorIdentifierInput.RIGHT},
            {HatDirectionType.Down, SelectorIndicatorIdentifierInput.DOWN},
            {HatDirectionType.Left, SelectorIndicatorIdentifierInput.LEFT},
            {HatDirectionType.UpRight, SelectorIndicatorIdentifierInput.UP_RIGHT},
            {HatDirectionType.DownRight, SelectorIndicatorIdentifierInput.DOWN_RIGHT},
            {HatDirectionType.DownLeft, SelectorIndicatorIdentifierInput.DOWN_LEFT},
            {HatDirectionType.UpLeft, SelectorIndicatorIdentifierInput.UP_LEFT},
        };

        static DirectionUtil()
        {
            GenerateDirectionMap();
        }

        public static HatDirectionType AngleToHatDirection(float angle)
        {
            // Inputs are clamped first, so -0.2 is treated as 0 and 1.5 as 1.
            angle = Math.Clamp(angle, 0, 1);
            foreach ((var hatDirection, var range) in DirectionMap)
            {
                if (range.X > range.Y)
                {
                    // A wrapping sector matches either the tail from X up to 1 or the head from 0
                    // up to Y.
                    if ((angle >= range.X && angle <= 1) || (angle >= 0 && angle <= range.Y))
                    {
                        return hatDirection;
                    }
                }
                else
                {
                    if (angle >= range.X && angle <= range.Y)
                    {
                        return hatDirection;
                    }
                }
            }
            // Reached when no sector contains the angle.
            return HatDirectionType.None;
        }

        public static SelectorIndicatorIdentifierInput HatDirectionToSelectorIndicator(HatDirectionType hatDirection)
        {
            // The dictionary indexer throws KeyNotFoundException for a value that is not in the
            // map.
            return HatToSelectorIndicatorMap[hatDirection];
        }

        private static void GenerateDirectionMap()
        {
            var list = new List<HatDirectionType>();
            foreach (HatDirectionType dir in Enum.GetValues(typeof(HatDirectionType)))
            {
                if (dir != HatDirectionType.None)
                {
                    list.Add(dir);
                }
            }
            // The sector count is the numeric value of the last non-None direction in enum order,
            // not the list length. For example, eight directions valued 1 to 8 give a size of
            // 0.125 and a half-width of 0.0625. The first direction is then centred at 0 and spans
            // 0.9375 to 0.0625.
            var directionCount = (int)list[^1];
            var size = 1f / directionCount;
            var middle = size / 2;

            for (var i = 0; i < list.Count; i++)
            {
                var centerAngle = i * size;

                var left = centerAngle - middle;
                if (left < 0)
                {
                    // Moves a negative start into 0..1, which turns that sector into a wrapping
                    // one with X > Y.
                    left += 1;
                }
                var right = centerAngle + middle;

                var vector = new Vector2(left, right);
                DirectionMap[list[i]] = vector;
            }
        }
    }
}
