/*
 * Unity component that wraps a graph editor. Init forwards the editor's live and end-of-edit
 * events into two listener lists filled through the Add methods. The remaining methods pass line
 * entries, y lookups, point-distance checks, validation and the enabled state straight to the
 * editor.
 */
using System;
using System.Collections.Generic;
using AwesomeCharts;
using Mediators.DataObjects;
using UnityEngine;
using UnityEngine.UI;

namespace Handlers.Pedals
{
    [Serializable]
    public class PedalMapComponentHandler : MonoBehaviour
    {
        [SerializeField]
        private GraphEditorComponentBase graphEditor;

        [SerializeField]
        private GraphComponentBase graph;

        /// <summary>
        /// Listeners run during an edit and when it ends; the Add methods fill them and nothing
        /// clears them.
        /// </summary>
        private List<Action> graphEditedAction = new List<Action>();
        private List<Action> graphEditedEndAction = new List<Action>();

        /// <summary>
        /// Call once before editing; each call registers both handlers with the editor again.
        /// </summary>
        public void Init()
        {
            graphEditor.AddValueUpdateActions(OnGraphEdited);
            graphEditor.AddValueUpdateEndedActions(OnGraphEditedEnd);
        }

        private void OnGraphEdited()
        {
            graphEditedAction.RunActionList();
        }

        private void OnGraphEditedEnd()
        {
            graphEditedEndAction.RunActionList();
        }

        public float GetGraphYValue(float x)
        {
            return graphEditor.GetYValue(x);
        }

        public void AddOnGraphEditedAction(Action action)
        {
            graphEditedAction.Add(action);
        }

        public void AddOnGraphEditedEndAction(Action action)
        {
            graphEditedEndAction.Add(action);
        }

        public List<LineEntry> GetLineChartEntries()
        {
            return graphEditor.GetLineChartEntries();
        }

        public void SetLineChartEntries(List<LineEntry> entries)
        {
            graphEditor.SetLineChartEntries(entries);
        }

        /// <summary>
        /// Evaluates y for each x against the given entries instead of the editor's current ones.
        /// </summary>
        public float[] GetYValuesFromExternalEntries(float[] xValues, List<LineEntry> lineEntries)
        {
            return graphEditor.GetYValuesFromExternalEntries(xValues, lineEntries);
        }

        public void SetGraphEditorEnabledState(bool state)
        {
            graphEditor.SetGraphEnabledState(state);
        }

        public void SetMinDataPointsForGraph()
        {
            graphEditor.CheckDistanceBetweenPoints();
        }

        public bool CheckDataPointsForValidDistance()
        {
            return graphEditor.CheckDataPointsForValidDistance();
        }

        public void ValidateGraphEditorValues()
        {
            graphEditor.ValidateGraphEditorValues();
        }

        public void SetButtonColorHandlerInGraphEditor(ButtonColorHandler buttonColorHandler)
        {
            graphEditor.SetButtonColorHandler(buttonColorHandler);
        }
    }
}
