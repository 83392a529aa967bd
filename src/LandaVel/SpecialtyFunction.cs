/*
 * Holds the settings shared by specialty functions: enable flag, display name, blend function and
 * intensity, normalization parameters, and the streams to read and write.
 */
using UnityEngine;
using System;

namespace LandaVel {
[Serializable]
public class SpecialtyFunction
{	public bool Enabled = true;
	public string InternalName;
	/// <summary>
	/// Falls back to the blend function's name when the internal name is null or empty.
	/// </summary>
	public string Name
	{	get
		{	if (InternalName != null && InternalName.Length > 0)
				return InternalName;
			return Function.ToString ();
		}
	}

	public EValueBlendMath Function;
	public float FunctionIntensity;

	public float NormalizeMidrange = 0.5f;
	public float NormalizeMultiplier = 0.5f;
	[Serializable]
	public enum ENormalization
	{	None,
		MidrangeAndMultiplier
	}
	public ENormalization NormalizationMethod;
	public EStreamToModify StreamIn;
	public EStreamToModify StreamOut;
}
}
