// Stand-in for AwesomeCharts' LineEntryIdicator (AwesomeCharts asset), written from the calls the project makes.
using UnityEngine;
using UnityEngine.UI;

namespace AwesomeCharts
{
    /// <summary>
    /// The marker a line chart draws on one of its points: its button and the point it marks.
    /// </summary>
    public class LineEntryIdicator : MonoBehaviour
    {
        public Button button;
        public LineEntry entry;
    }
}
