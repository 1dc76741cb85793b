using System.Collections.Generic;
using Mediators.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.UI;

namespace AwesomeCharts
{
    /// <summary>
    /// The editable line chart of a response curve: each point's marker (a LineEntryIdicator with
    /// a MouseOverUI) registers in indicatorList and reports hover, press, release and delete;
    /// a pressed point follows the cursor inside the chart area until released.
    /// </summary>
    public class LineChartWrapper : GraphEditorComponentBase
    {
        public bool wrapperEnabled = true;
        public bool currentlyDraggingPoint;
        public List<SerializableKeyValuePair<int, LineEntryIdicator>> indicatorList = new List<SerializableKeyValuePair<int, LineEntryIdicator>>();

        [SerializeField]
        private RectTransform chartArea;
        [SerializeField]
        private Text coordinateText;

        private int draggedIndex = -1;

        public bool IsOverDataPoint { get; set; }
        public int HoverIndex { get; set; }

        public override void SetGraphEnabledState(bool state)
        {
            base.SetGraphEnabledState(state);
            wrapperEnabled = state;
        }

        /// <summary>
        /// Shows the point's input and output in percent.
        /// </summary>
        public void CalculatePercentageCoordinate(LineEntry entry)
        {
            coordinateText.text = $"{Mathf.RoundToInt(entry.Position * 100)}% / {Mathf.RoundToInt(entry.Value * 100)}%";
        }

        public void GraphPointSetterStart(int index)
        {
            draggedIndex = index;
            currentlyDraggingPoint = true;
        }

        /// <summary>
        /// Ends a drag; listeners hear that the edit ended.
        /// </summary>
        public void ResetDataPointsState()
        {
            if (!currentlyDraggingPoint)
                return;

            currentlyDraggingPoint = false;
            draggedIndex = -1;
            OnValuesUpdateEnded();
        }

        /// <summary>
        /// Removes the point; a curve keeps at least two.
        /// </summary>
        public void DeleteDataPoint(int index)
        {
            if (entries.Count <= 2 || index < 0 || index >= entries.Count)
                return;

            entries.RemoveAt(index);
            OnValuesUpdated();
            OnValuesUpdateEnded();
        }

        private void Update()
        {
            if (!currentlyDraggingPoint || !wrapperEnabled || draggedIndex < 0 || draggedIndex >= entries.Count)
                return;

            var rect = chartArea.rect;
            Vector2 local = chartArea.InverseTransformPoint(Input.mousePosition);
            var minX = draggedIndex > 0 ? entries[draggedIndex - 1].Position : 0f;
            var maxX = draggedIndex < entries.Count - 1 ? entries[draggedIndex + 1].Position : 1f;
            entries[draggedIndex].Position = Mathf.Clamp((local.x - rect.xMin) / rect.width, minX, maxX);
            entries[draggedIndex].Value = Mathf.Clamp01((local.y - rect.yMin) / rect.height);
            OnValuesUpdated();
        }
    }
}
