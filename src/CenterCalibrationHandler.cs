/*
 * Turns a 16-bit input into a centred wheel angle and applies it to the registered rotation
 * objects, the rotated wheel images and split degree labels made of a sign, a whole-number value
 * and a degree mark. The fields hold the values derived by the latest SetWheelRotation call, and
 * AddRotationObject extends the list that later calls update.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CenterCalibrationHandler
{
    [SerializeField] private Image[] wheelGraphics;
    [SerializeField] private List<WheelbaseRotationObject> rotationObjects;
    [SerializeField] private TextMeshProUGUI[] degreesTexts;
    [SerializeField] private TextMeshProUGUI[] degreesTextsEnd;
    [SerializeField] private TextMeshProUGUI[] degreesTextsStart;

    private float rotationMaxFactor = 0f;
    private float normalizedRotationRange = 0f;
    private float wheelRotation = 0f;
    private float wheelRotationEuler = 0f;

    public void SetWheelRotation(float input, float maxAngle, bool rotationObjectsOnly = false)
    {
        rotationMaxFactor = maxAngle / 360.0f;

        normalizedRotationRange = NormalizationUtil.GetNormalizedValue(input, 0, ushort.MaxValue);
        // Shifts the turn fraction down by half the range so the midpoint is zero: with maxAngle
        // 900 the factor is 2.5, and a normalized value of 1 gives 2.5 - 1.25 = 1.25 turns, or 450
        // degrees.
        wheelRotation = normalizedRotationRange * rotationMaxFactor - rotationMaxFactor / 2.0f;
        wheelRotationEuler = wheelRotation * 360.0f;

        // Avoid incorrect wheel rotations
        if (Mathf.Abs(wheelRotation) > rotationMaxFactor)
        {
            // Reached only when the normalized value lies outside about -0.5 to 1.5, and then no
            // object, image or label changes.
            return;
        }

        foreach (var rotationObject in rotationObjects)
        {
            rotationObject?.SetRotation(-wheelRotationEuler);
        }

        if (rotationObjectsOnly) return;

        foreach (var wheelGraphic in wheelGraphics)
        {
            if (wheelGraphic != null)
            {
                wheelGraphic.transform.eulerAngles = new Vector3(0, 0, -wheelRotationEuler);
            }
        }

        float degrees = wheelRotation;

        if (degrees < 0)
        {
            degrees *= -1;
        }
        degrees *= 360;

        var textDegrees = degrees.ToString("0");
        foreach (var degreesText in degreesTexts)
        {
            if (degreesText != null)
            {
                degreesText.text = textDegrees;
            }
        }

        foreach (var degreesTextEnd in degreesTextsEnd)
        {
            if (degreesTextEnd != null)
            {
                degreesTextEnd.text = "°";
            }
        }

        foreach (var degreesTextStart in degreesTextsStart)
        {
            if (degreesTextStart != null)
            {
                // The minus sign appears only when the rounded text just written is at least 1, so
                // -0.4 degrees displays as 0 with no sign.
                if (wheelRotation < 0 && int.Parse(degreesTexts[0].text) >= 1)
                {
                    degreesTextStart.text = "-";
                }
                else
                {
                    degreesTextStart.text = "";
                }
            }
        }
    }

    public void AddRotationObject(WheelbaseRotationObject rotationObject)
    {
        rotationObjects.Add(rotationObject);
    }
}
