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
        [SerializeField]
        private Vector2 pointSize = new Vector2(10, 10);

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

        /// <summary>
        /// Gives each point its marker when the points were set anew (markers answer the mouse
        /// through their MouseOverUI) and keeps the markers on their points.
        /// </summary>
        private void LateUpdate()
        {
            if (indicatorList.Count != entries.Count || indicatorList.Exists(pair => pair.Val.entry != entries[pair.Key]))
            {
                indicatorList.ForEach(pair => Destroy(pair.Val.gameObject));
                indicatorList.Clear();
                for (int i = 0; i < entries.Count; i++)
                {
                    var marker = new GameObject("DataPoint" + i, typeof(RectTransform), typeof(Image), typeof(Button), typeof(LineEntryIdicator), typeof(MouseOverUI));
                    marker.transform.SetParent(chartArea, false);
                    ((RectTransform)marker.transform).sizeDelta = pointSize;
                    var indicator = marker.GetComponent<LineEntryIdicator>();
                    indicator.button = marker.GetComponent<Button>();
                    indicator.entry = entries[i];
                    marker.GetComponent<MouseOverUI>().CoroutineInformation(this, indicator, i);
                }
            }

            var rect = chartArea.rect;
            indicatorList.ForEach(pair => pair.Val.transform.localPosition = new Vector3(rect.xMin + pair.Val.entry.Position * rect.width, rect.yMin + pair.Val.entry.Value * rect.height));
        }
    }
}
