/*
 * Applies the current display profile's temperature thresholds to a wheel's tyre and brake
 * displays. Start loads the profile data, sets the brake particle's limit to the critical brake
 * temperature, and gives each color element a float matcher running grey, normal, warning and
 * critical colors.
 */
using Race_Hub_Scripts.SimSportsDevices;
using UnityEngine;

public class WheelInfoElement : MonoBehaviour
{

	[SerializeField]
	private WheelInfoElementData elementData;

	[SerializeField]
	private DisplayLayoutElementColor tireTextColor;
	[SerializeField]
	private DisplayLayoutElementColor brakeTextColor;
	[SerializeField]
	private DisplayLayoutElementColor brakeGraphicColor;
	[SerializeField]
	private DisplayLayoutElementParticle brakeParticle;

	/// /////////////////////////
	/// Colors
	/// ////////////////////////
	[SerializeField]
	private ColorStyleNamesDisplay nornalColorText;
	[SerializeField]
	private ColorStyleNamesDisplay normalColorGraphics = ColorStyleNamesDisplay.COLORPOP1_LIGHTBLUE;
	[SerializeField]
	private ColorStyleNamesDisplay warningColor = ColorStyleNamesDisplay.WARNING_YELLOW;
	[SerializeField]
	private ColorStyleNamesDisplay criticalColor = ColorStyleNamesDisplay.NEGATIVE_RED;

	// Use this for initialization
	void Start ()
	{
		GetProfileSettings();
	}

	private void GetProfileSettings()
	{
		var data = ProfileManagerHandler.Display.GetCurrentProfileSerializablesSingle();
		// Without profile data the serialized elementData is kept but nothing is applied to the
		// elements.
		if (data == null) return;
		elementData = data.wheelInfoElementData;
		UpdateDisplayLayoutElementsWithData();
	}

	private void UpdateDisplayLayoutElementsWithData()
	{
		brakeParticle.SetFloatLimit(elementData.brakeTempCritical);

		// Text elements use nornalColorText as the normal color, the brake graphic uses
		// normalColorGraphics.
		tireTextColor.UpdateFloatMatcher(CreateFloatMatcher(elementData.wheelTempNormal, elementData.wheelTempWarning, elementData.wheelTempCritical,true));
		brakeTextColor.UpdateFloatMatcher(CreateFloatMatcher(elementData.brakeTempNormal, elementData.brakeTempWarning, elementData.brakeTempCritical,true));
		brakeGraphicColor.UpdateFloatMatcher(CreateFloatMatcher(elementData.brakeTempNormal, elementData.brakeTempWarning, elementData.brakeTempCritical,false));
	}

	private DisplayColorFloatMatch CreateFloatMatcher(float normal, float warning, float critical, bool forTextElement)
	{
		DisplayColorFloatMatch match = new DisplayColorFloatMatch();
		ColorStyleNamesDisplay normalColor = forTextElement ? nornalColorText : normalColorGraphics;
		// Exactly 0 or below shows grey, while any positive value up to the normal threshold
		// blends normal color into itself and so stays normal.
		match.AddMatch(0, ColorStyleNamesDisplay.SUBTLE_GREY);
		match.AddMatch(float.Epsilon, normalColor); 
		match.AddMatch(normal, normalColor);
		// With the brake defaults, 825 lies halfway from 750 to 900, so the color is halfway in
		// HSV between normal and warning.
		match.AddMatch(warning, warningColor);
		match.AddMatch(critical, criticalColor);
		return match;
	}
}
