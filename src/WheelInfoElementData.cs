/*
 * Serializable tyre and brake temperature thresholds read from a display profile; each normal,
 * warning, critical trio must ascend for the color matchers built from it.
 */
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

[System.Serializable]
public class WheelInfoElementData
{
	[SerializeField]
	public float wheelTempNormal = 85;
	[SerializeField]
	public float wheelTempWarning = 100;
	[SerializeField]
	public float wheelTempCritical = 120; // These values are in celcius and chosen somewhat arbitrarily
	[SerializeField]
	public float brakeTempNormal = 750;
	[SerializeField]
	public float brakeTempWarning = 900;
	[SerializeField]
	public float brakeTempCritical = 1000;
}
