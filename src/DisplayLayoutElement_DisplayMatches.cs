/*
 * Maps values to display colors from configured lists. DisplayColorFloatMatch holds ascending
 * float thresholds, clamps to the end colors and blends between neighbouring thresholds in HSV
 * space. DisplayColorStringMatch returns the color of the first matching string entry, or the last
 * match it found.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

[System.Serializable]
public class DisplayColorFloatMatch
{
	[SerializeField]
	private List<SerializableKeyValuePair<float, ColorStyleNamesDisplay>> floatMatches = new List<SerializableKeyValuePair<float, ColorStyleNamesDisplay>>();
	ColorStyleNamesDisplay lastColor;

	public Color GetMatch(float value)
	{
		var lowIndex = 0;

		var highIndex = floatMatches.Count - 1;

		if (value <= floatMatches[0].Key)
		{
			return (ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[0].Val));
		}
		if (value >= floatMatches[highIndex].Key)
		{
			return (ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[highIndex].Val));
		}

		// This is for values in the middle;
		for (int i = 0; i < floatMatches.Count - 1; i++)
		{
			// A key equal to the next one never brackets a value, since it also needs value < next
			// key.
			if (value >= floatMatches[i].Key && value < floatMatches[i + 1].Key)
			{
				lowIndex = i;
				break;
			}
		}

		if (lowIndex >= floatMatches.Count - 1)
		{
			return (ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[lowIndex].Val));
		}

		var colorOut = ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[lowIndex].Val);
		Color nextColor = ColorStyleUtil.GetDisplayColorFromStyle(floatMatches[lowIndex + 1].Val);
		// Position of the value between the bracketing keys, used as the blend factor.
		var normalizedValue = NormalizationUtil.GetNormalizedValue(value, floatMatches[lowIndex].Key, floatMatches[lowIndex + 1].Key);

		Color.RGBToHSV(colorOut, out float currentH, out float currentS, out float currentV);
		Color.RGBToHSV(nextColor, out float newH, out float newS, out float newV);

		// Hue is blended linearly, not by the shortest way round the hue circle, so blending two
		// hues far apart passes through the hues in between.
		float lerpH = Mathf.Lerp(currentH, newH, normalizedValue);
		float lerpS = Mathf.Lerp(currentS, newS, normalizedValue);
		float lerpV = Mathf.Lerp(currentV, newV, normalizedValue);

		return Color.HSVToRGB(lerpH, lerpS, lerpV);
	}
	/// <summary>
	/// Appends without sorting; callers must add thresholds in ascending order.
	/// </summary>
	public void AddMatch(float limit, ColorStyleNamesDisplay color)
	{
		SerializableKeyValuePair<float, ColorStyleNamesDisplay> serializablematch = new SerializableKeyValuePair<float, ColorStyleNamesDisplay>();
		serializablematch.Key = limit;
		serializablematch.Val = color;
		floatMatches.Add(serializablematch);
	}
}

[System.Serializable]
public class DisplayColorStringMatch
{
	[SerializeField] 
	bool containString;
	[SerializeField]
	private List<SerializableKeyValuePair<string, ColorStyleNamesDisplay>> stringMatches;
	ColorStyleNamesDisplay lastColor;
	public ColorStyleNamesDisplay GetMatch(string str)
	{
		foreach(var match in stringMatches)
		{
			// With containString on, a substring test is tried before the exact test for each
			// entry, and the first entry that matches wins.
			if (containString && str.Contains(match.Key))
			{
				lastColor = match.Val;
				return match.Val;
			}

			if(str == match.Key)
			{
				lastColor = match.Val;
				return match.Val;
			}
		}

		// No match repeats the previous result, or the enum's default value before any match.
		return lastColor;
	}
}
