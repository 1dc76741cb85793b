/*
 * Base for layout elements driven by device inputs: each frame it averages the selected inputs and
 * hands the result to InputUpdated. Optional steps run in order: inversion as 1 minus the value,
 * then remapping through NormalizationUtil with the configured range. Subclasses override Setup,
 * which runs once from Start, and InputUpdated, which receives the combined value every Update.
 */
using System.Collections.Generic;
using QuavaVex.Services;
using MyBox;
using ServicesAndManagers;
using UnityEngine;

public class DisplayLayoutElementDeviceInputBase : MonoBehaviour
{
    [SearchableEnum]
    [SerializeField]
    protected List<DeviceInputType> inputs;

    /// <summary>
    /// Set through OverrideTest; nothing in this class reads it.
    /// </summary>
    protected bool overrideElementData;

    [SerializeField]
    protected bool InvertInput;
    [SerializeField]
    bool customizeInputRange;
    [SerializeField, ConditionalField(nameof(customizeInputRange))]
    float inputRangeMin;
    [SerializeField, ConditionalField(nameof(customizeInputRange))]
    float inputRangeMax = 1;

    float currentInputCombined;

    void Start()
    {
        Setup();
    }

    void Update()
    {
        GetInput();
    }

    void GetInput()
    {
        // With no inputs an error is reported each frame and subclasses receive 0.
        if (inputs.Count == 0)
        {
            ErrorInformer.AddErrorWithTrace("There are no inputs selected for this display layout!!");
            InputUpdated(0);
            return;
        }
        
        currentInputCombined = 0;
        foreach (var input in inputs)
        {
            currentInputCombined += DeviceInputService.GetDeviceInput(input);
        }
        // Mean of all inputs, e.g. 0.2 and 0.6 give 0.4.
        currentInputCombined /= inputs.Count;
        
        if (InvertInput)
        {
            // Assumes a 0 to 1 input, e.g. 0.4 becomes 0.6; this happens before range remapping.
            currentInputCombined = 1 - currentInputCombined;
        }
        
        if (customizeInputRange)
        {
            currentInputCombined = NormalizationUtil.GetNormalizedValue(currentInputCombined,inputRangeMin,inputRangeMax);
        }

        InputUpdated(currentInputCombined);
    }

    protected virtual void InputUpdated(float input) {
        ErrorInformer.AddErrorWithTrace("Base input updated implementation called. Did you forget to override?");
    }
    protected virtual void Setup() { }

    public void OverrideTest(bool enable)
    {
        overrideElementData = enable;
    }

    public virtual void SetColor(Color color)
    {
        Debug.LogWarning("Display Layout Element - attempted to set color, but this element has no SetColor implementation.");
    }
}
