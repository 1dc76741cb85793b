using System;
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using UnityEngine;

namespace Mediators.DataObjects
{
    /// <summary>
    /// Base of the graph editors whose points the user drags: keeps the points (x and y in
    /// 0..1, sorted by x), reads y values off the line between them and tells listeners when the
    /// points change. The concrete editor draws the points and calls OnValuesUpdated and
    /// OnValuesUpdateEnded.
    /// </summary>
    public abstract class GraphEditorComponentBase : MonoBehaviour
    {
        [SerializeField]
        protected float minDistanceBetweenPoints = 0.05f;

        protected List<LineEntry> entries = new List<LineEntry>();
        protected bool graphEnabled = true;
        protected ButtonColorHandler buttonColorHandler;

        private readonly List<Action> valueUpdateActions = new List<Action>();
        private readonly List<Action> valueUpdateEndedActions = new List<Action>();

        public void AddValueUpdateActions(Action action) => valueUpdateActions.Add(action);

        public void AddValueUpdateEndedActions(Action action) => valueUpdateEndedActions.Add(action);

        protected void OnValuesUpdated() => valueUpdateActions.ForEach(action => action());

        protected void OnValuesUpdateEnded() => valueUpdateEndedActions.ForEach(action => action());

        public List<LineEntry> GetLineChartEntries() => entries.Select(e => new LineEntry(e.Position, e.Value)).ToList();

        public void SetLineChartEntries(List<LineEntry> lineEntries)
        {
            entries = lineEntries.Select(e => new LineEntry(e.Position, e.Value)).OrderBy(e => e.Position).ToList();
        }

        public float GetYValue(float x) => GetYValue(x, entries);

        public float[] GetYValuesFromExternalEntries(float[] xValues, List<LineEntry> lineEntries)
        {
            var sorted = lineEntries.OrderBy(e => e.Position).ToList();
            return xValues.Select(x => GetYValue(x, sorted)).ToArray();
        }

        /// <summary>
        /// Linear between the neighbouring points; flat before the first and after the last.
        /// </summary>
        private static float GetYValue(float x, List<LineEntry> sorted)
        {
            if (sorted.Count == 0)
                return x;
            if (x <= sorted[0].Position)
                return sorted[0].Value;
            for (int i = 1; i < sorted.Count; i++)
            {
                if (x <= sorted[i].Position)
                {
                    var left = sorted[i - 1];
                    var right = sorted[i];
                    var span = right.Position - left.Position;
                    return span <= 0 ? right.Value : Mathf.Lerp(left.Value, right.Value, (x - left.Position) / span);
                }
            }

            return sorted[sorted.Count - 1].Value;
        }

        public virtual void SetGraphEnabledState(bool state) => graphEnabled = state;

        public void SetButtonColorHandler(ButtonColorHandler handler) => buttonColorHandler = handler;

        /// <summary>
        /// True when every point is at least the minimum distance (along x) from the next.
        /// </summary>
        public bool CheckDataPointsForValidDistance()
        {
            for (int i = 1; i < entries.Count; i++)
            {
                if (entries[i].Position - entries[i - 1].Position < minDistanceBetweenPoints)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Drops every inner point that sits closer than the minimum distance to the point kept
        /// before it; the first and last points stay.
        /// </summary>
        public void CheckDistanceBetweenPoints()
        {
            if (entries.Count < 3)
                return;
            var kept = new List<LineEntry> { entries[0] };
            for (int i = 1; i < entries.Count - 1; i++)
            {
                if (entries[i].Position - kept[kept.Count - 1].Position >= minDistanceBetweenPoints)
                    kept.Add(entries[i]);
            }

            kept.Add(entries[entries.Count - 1]);
            entries = kept;
        }

        /// <summary>
        /// Clamps every point into 0..1 and sorts the points by x.
        /// </summary>
        public void ValidateGraphEditorValues()
        {
            foreach (var entry in entries)
            {
                entry.Position = Mathf.Clamp01(entry.Position);
                entry.Value = Mathf.Clamp01(entry.Value);
            }

            entries = entries.OrderBy(e => e.Position).ToList();
        }
    }
}
