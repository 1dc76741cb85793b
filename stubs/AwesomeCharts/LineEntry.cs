// Stand-in for AwesomeCharts' LineEntry (AwesomeCharts asset), written from the calls the project makes.
namespace AwesomeCharts
{
    /// <summary>
    /// One point of a line chart: its position on the x axis and its value.
    /// </summary>
    public class LineEntry
    {
        public float Position { get; set; }
        public float Value { get; set; }

        public LineEntry(float position, float value)
        {
            Position = position;
            Value = value;
        }
    }
}
