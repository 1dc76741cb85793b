using System;
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using UnityEngine;

namespace Handlers.Pedals
{
    /// <summary>
    /// The response-curve ("pedal map") editor of one pedal: wraps its graph editor, turns the
    /// edited points into the firmware curve (one output of 0..100 per input percent) and marks
    /// the live input on the graph.
    /// </summary>
    public class PedalMapDataHandler : MonoBehaviour
    {
        private const int ResponseCurvePointCount = 101;
        private const float InputMaxValue = 65535f;

        [SerializeField]
        private PedalMapComponentHandler pedalMapComponentHandler;
        [SerializeField]
        private RectTransform graphArea;
        [SerializeField]
        private RectTransform inputIndicator;

        private PedalPin pedalPin;
        private readonly List<Action<ushort[], PedalPin>> pedalEditedActions = new List<Action<ushort[], PedalPin>>();
        private readonly List<Action<PedalPin>> pedalEditedEndActions = new List<Action<PedalPin>>();

        public void Init(PedalPin pin)
        {
            pedalPin = pin;
            pedalMapComponentHandler.Init();
            pedalMapComponentHandler.AddOnGraphEditedAction(OnGraphEdited);
            pedalMapComponentHandler.AddOnGraphEditedEndAction(() => pedalEditedEndActions.ForEach(action => action(pedalPin)));
        }

        private void OnGraphEdited()
        {
            var output = GetFirmwareDataFromUiData(GetLineChartEntries(), ResponseCurvePointCount);
            pedalEditedActions.ForEach(action => action(output, pedalPin));
        }

        public void AddPedalEditedAction(Action<ushort[], PedalPin> action) => pedalEditedActions.Add(action);

        public void AddPedalEditedEndAction(Action<PedalPin> action) => pedalEditedEndActions.Add(action);

        public void SetPedalMapEnabledState(bool state) => pedalMapComponentHandler.SetGraphEditorEnabledState(state);

        public void SetButtonColorHandlerInGraphEditor(ButtonColorHandler buttonColorHandler)
            => pedalMapComponentHandler.SetButtonColorHandlerInGraphEditor(buttonColorHandler);

        /// <summary>
        /// Places the input marker: x is the input after the deadzones, y the output after the
        /// response curve, both 16-bit.
        /// </summary>
        public void SetInputData(int deadzone, int responseCurve)
        {
            var size = graphArea.rect.size;
            inputIndicator.anchoredPosition = new Vector2(size.x * deadzone / InputMaxValue, size.y * responseCurve / InputMaxValue);
        }

        public List<LineEntry> GetLineChartEntries() => pedalMapComponentHandler.GetLineChartEntries();

        public void SetLineChartEntries(List<LineEntry> entries) => pedalMapComponentHandler.SetLineChartEntries(entries);

        public void ValidateGraphEditorValues() => pedalMapComponentHandler.ValidateGraphEditorValues();

        /// <summary>
        /// Samples the curve at pedalMapDataCount evenly spaced inputs from 0 to 1 and scales each
        /// output to 0..100.
        /// </summary>
        public ushort[] GetFirmwareDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
        {
            var xValues = Enumerable.Range(0, pedalMapDataCount).Select(i => (float)i / Math.Max(1, pedalMapDataCount - 1)).ToArray();
            return pedalMapComponentHandler.GetYValuesFromExternalEntries(xValues, lineEntries)
                .Select(y => (ushort)Mathf.Clamp(Mathf.RoundToInt(y * 100f), 0, 100)).ToArray();
        }
    }
}
