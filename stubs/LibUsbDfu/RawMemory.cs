// Stand-in for DeviceProgramming's memory image, written from the calls the project makes.
using System.Collections.Generic;
using System.Linq;

namespace DeviceProgramming.Memory
{
    /// <summary>
    /// A firmware image: segments that do not overlap.
    /// </summary>
    public class RawMemory
    {
        private readonly List<Segment> _segments = new List<Segment>();

        public IEnumerable<Segment> Segments => _segments.OrderBy(x => x.StartAddress);

        /// <summary>
        /// False, and nothing added, when the segment overlaps one already there.
        /// </summary>
        public bool TryAddSegment(Segment segment)
        {
            if (_segments.Any(x => segment.StartAddress < x.EndAddress && x.StartAddress < segment.EndAddress))
                return false;
            _segments.Add(segment);
            return true;
        }
    }
}
