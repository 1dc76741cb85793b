using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.PMR_UDPFormat
{
    /// <summary>
    /// Reads the game's packets field by field from a start index: little-endian numbers, bools
    /// and counts as one byte, strings and lists as a one-byte length followed by their items. A
    /// packet that ends early throws, so a short packet is never read as whole.
    /// </summary>
    internal sealed class PacketReader
    {
        private readonly byte[] data;
        private int index;

        public PacketReader(byte[] data, int startIdx)
        {
            this.data = data;
            index = startIdx;
        }

        public void Skip(int count)
        {
            if (index + count > data.Length)
            {
                throw new ArgumentException("The packet ends before its fields do.");
            }
            index += count;
        }

        public byte ReadByte()
        {
            Skip(1);
            return data[index - 1];
        }

        public bool ReadBool() => ReadByte() != 0;

        public int ReadInt()
        {
            Skip(4);
            return BitConverter.ToInt32(data, index - 4);
        }

        public uint ReadUInt()
        {
            Skip(4);
            return BitConverter.ToUInt32(data, index - 4);
        }

        public float ReadFloat()
        {
            Skip(4);
            return BitConverter.ToSingle(data, index - 4);
        }

        public string ReadString()
        {
            int length = ReadByte();
            Skip(length);
            return Encoding.UTF8.GetString(data, index - length, length);
        }

        public List<float> ReadFloatList()
        {
            int count = ReadByte();
            var values = new List<float>(count);
            for (int i = 0; i < count; i++)
            {
                values.Add(ReadFloat());
            }
            return values;
        }

        public Vec3 ReadVec3() => new Vec3 { x = ReadFloat(), y = ReadFloat(), z = ReadFloat() };

        public Quaternion ReadQuat() => new Quaternion(ReadFloat(), ReadFloat(), ReadFloat(), ReadFloat());
    }
}
