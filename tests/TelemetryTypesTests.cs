/*
 * Tests of the telemetry helper types, run without starting the program. ByteCaster reads packed
 * structs from bytes and compares buffers, and Misc decodes null-ended strings and prints floats
 * in hex. CustomTimes builds and formats lap times, and CoordinateSystem sets the car-left and
 * car-right LED values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace Tests
{
    public class TelemetryTypesTests
    {
        /// <summary>
        /// Pack = 1 leaves no padding, so the struct takes 7 bytes: format at 0, id at 2 and speed
        /// at 3.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Packet
        {
            public ushort format;
            public byte id;
            public float speed;
        }

        [Fact]
        public void ByteCasterReadsPacketStructsByLayoutAndRefusesShortPackets()
        {
            // Nine bytes, two more than the struct needs; the extra bytes are ignored.
            byte[] bytes = new byte[9];
            BitConverter.GetBytes((ushort)2024).CopyTo(bytes, 0);
            bytes[2] = 6;
            BitConverter.GetBytes(41.5f).CopyTo(bytes, 3);

            Packet packet = ByteCaster.GetStructure<Packet>(bytes);
            Assert.Equal(new object[] { (ushort)2024, (byte)6, 41.5f }, new object[] { packet.format, packet.id, packet.speed });
            // The extension-method form gives the same result.
            Assert.Equal(41.5f, bytes.GetStructure<Packet>().speed);
            Exception shortPacket = null;
            // Six bytes are one short of the struct's 7, which throws ArgumentException.
            try { ByteCaster.GetStructure<Packet>(new byte[6]); } catch (Exception e) { shortPacket = e; }
            Assert.IsType<ArgumentException>(shortPacket);
            Assert.True(ByteCaster.BuffersEqual(bytes, (byte[])bytes.Clone(), 9));
            // The first 3 bytes hold 2024 and 6, so they differ from a zeroed buffer.
            Assert.False(ByteCaster.BuffersEqual(bytes, new byte[9], 3));
        }

        [Fact]
        public void MiscDecodesNullEndedStringsWithinTheirFieldAndNamesFloatsInHex()
        {
            byte[] utf16 = Encoding.Unicode.GetBytes("xxmonza\0junk");
            // The offset is in bytes (4 skips "xx") and the length in characters: 3 gives "mon",
            // while 33, more than the array holds, stops at the null.
            Assert.Equal("monza", Misc.Unicode_Array_2_String(utf16, 4, 33));
            Assert.Equal("mon", Misc.Unicode_Array_2_String(utf16, 4, 3));
            byte[] utf8 = Encoding.UTF8.GetBytes("Pérez\0Max");
            // é takes two bytes, so the null is at byte 6 and "Max" starts at byte 7.
            Assert.Equal("Pérez", Misc.UTF8_Array_2_String(utf8, 0, utf8.Length));
            Assert.Equal("Max", Misc.UTF8_Array_2_String(utf8, 7, 32));
            // The IEEE 754 bit pattern of 1.0, printed as hex.
            Assert.Equal("0x3F800000", Misc.ToHexString(1f));
        }

        [Fact]
        public void CustomTimesTakesIntegersAsMillisecondsAndShowsTimesAsSimsDo()
        {
            // An int is taken as milliseconds and a float as seconds; a double needs its TimeType.
            Assert.Equal(83456, new CustomTimes(83456, false, 3).totalTimeInMS);
            Assert.Equal(83456, new CustomTimes(83.456f).totalTimeInMS);
            Assert.Equal(2500, new CustomTimes(2.5, false, 3, false, TimeType.Seconds).totalTimeInMS);
            Assert.Equal(2500, new CustomTimes(2500.0, false, 3, false, TimeType.Milliseconds).totalTimeInMS);

            Assert.Equal("1:23.456", new CustomTimes(83456).ToString());
            // Digits are cut, not rounded: 83.456 with one decimal gives 1:23.4.
            Assert.Equal("1:23.4", new CustomTimes(83456).ToString(1));
            // 3723999 ms is 1 h 2 min 3.999 s; with no decimals it shows 1:02:03, again cut.
            Assert.Equal("1:02:03", new CustomTimes(3723999, false, 0).ToString());
            // The fourth argument adds a sign, + for a positive time.
            Assert.Equal("+0.250", new CustomTimes(250, false, 3, true).ToString());
            Assert.Equal("-0.250", new CustomTimes(-250, false, 3, true).ToString());
            // A default time prints as placeholder dashes.
            Assert.Equal("-:--.---", new CustomTimes().ToString(3));
        }

        [Fact]
        public void CoordinateSystemLightsTheSideOfACarAlongsideOnly()
        {
            // Cars are 2 wide and 4.4 long; the player sits at the origin with heading 90.
            CoordinateSystem.SetCarDimensions(2f, 4.4f);
            var player = new CoordinateSystem.CarCoordinates(0, 0, 0, 90);
            bool[] Check(params (float x, float y)[] others)
            {
                var cars = new List<CoordinateSystem.CarCoordinates>();
                foreach (var (x, y) in others)
                {
                    cars.Add(new CoordinateSystem.CarCoordinates(x, y, 0));
                }
                // Each call sets both flags, so a check also clears a side lit by the previous
                // call.
                CoordinateSystem.CheckCarLeftAndRight(player, cars);
                return new[] { GlobalSimData.GetValue_LedDictionary(LED_EventNew.Car_Left), GlobalSimData.GetValue_LedDictionary(LED_EventNew.Car_Right) };
            }

            // The offsets 2.2 and -2.2 are half the 4.4 length.
            Assert.Equal(new[] { true, false }, Check((1f, 2.2f)));
            Assert.Equal(new[] { false, true }, Check((-3f, -2.2f), (10f, 2f)));
            // Cars 6 across or 9 along light neither side.
            Assert.Equal(new[] { false, false }, Check((6f, 0.5f), (0f, 9f)));
        }
    }
}
