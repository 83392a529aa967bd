/*
 * Stretches a GUI camera horizontally so a layout built for one aspect ratio fills screens of
 * other ratios. Each frame, GUICamera divides the live screen aspect by the ratio that
 * ScreenResolution reports and writes the result into the x scale.
 */
using System;
using UnityEngine;
using LandaVel;

public class GUICamera : AdvancedMonoBehavior
{
	public bool ScaleToUIRatio = true;
	public ScreenResolution NativeResolution = new ScreenResolution();

	// Use this for initialization
	protected void Start ()
	{
	}
	
	// Update is called once per frame
	protected void Update ()
	{
		if ( ScaleToUIRatio ) {
			// Screen aspect over native aspect: a 1024x768 screen with a 16:9 native ratio gives
			// 1.333 / 1.778 = 0.75, while 1920x1080 gives 1.
			float scaleRatio = (float) Screen.width / Screen.height / NativeResolution.RatioMultiplier;
			this.transform.localScale = new Vector3( scaleRatio, 1, 1 );
		}
	}
}

[System.Serializable]
[AddComponentMenu("Custom Scripts/GUI/GUICamera")]
public class ScreenResolution
{
	public enum EScreenRatio { screenRatio4to3, screenRatio16to10, screenRatio16to9 };
	public EScreenRatio Ratio = EScreenRatio.screenRatio16to9;
	
	internal float RatioMultiplier { get {
			switch ( Ratio ) {
			case ScreenResolution.EScreenRatio.screenRatio16to10:
				return 16f / 10f;
			case ScreenResolution.EScreenRatio.screenRatio16to9:
				return 16f / 9f;
			case ScreenResolution.EScreenRatio.screenRatio4to3:
				return 4f / 3f;
			}
			// Reached only for a Ratio value outside the three enum members.
			return 1;
		} }
}
