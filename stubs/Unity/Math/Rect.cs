// Stand-in for the engine's Rect (UnityEngine), written from the calls the project makes.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// These edges and size are read-only here; the engine gives each a setter, and setting
        /// xMin or yMin keeps the opposite edge fixed.
        /// </summary>
        [JsonIgnore]
        public float xMin => x;

        [JsonIgnore]
        public float yMin => y;

        [JsonIgnore]
        public float xMax => x + width;

        [JsonIgnore]
        public float yMax => y + height;

        [JsonIgnore]
        public Vector2 size => new Vector2(width, height);

        // Left and bottom edges inclusive, right and top exclusive.
        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
        public static bool operator !=(Rect lhs, Rect rhs) => !(lhs == rhs);

        public bool Equals(Rect other) => x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0}, y:{1}, width:{2}, height:{3})", x.ToString("F2", CultureInfo.InvariantCulture), y.ToString("F2", CultureInfo.InvariantCulture), width.ToString("F2", CultureInfo.InvariantCulture), height.ToString("F2", CultureInfo.InvariantCulture));
        }
    }
}
