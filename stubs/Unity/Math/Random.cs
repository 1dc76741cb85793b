// Stand-in for the engine's Random (UnityEngine), written from the calls the project makes.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        // Inclusive of both 0 and 1, like the engine.
        public static float value
        {
            get
            {
                lock (Generator)
                {
                    return Generator.Next(0x1000001) / 16777216F;
                }
            }
        }

        // Both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // Max is exclusive; with min > max the result lies in (max, min]; equal bounds give min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            long span = System.Math.Abs((long)maxExclusive - minInclusive);
            long offset;
            lock (Generator)
            {
                offset = span <= int.MaxValue ? Generator.Next((int)span) : (long)(Generator.NextDouble() * span);
            }
            return (int)(minInclusive < maxExclusive ? minInclusive + offset : minInclusive - offset);
        }
    }
}
