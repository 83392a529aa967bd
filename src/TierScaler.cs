/*
 * Scales a value by tier as the sum of a flat term, a linear term and an exponential term.
 */
using UnityEngine;

[System.Serializable]
public class TierScaler
{
	public float TierMultiplier;
	public float DefaultBaseValue = 100;
	
	public float BaseMultiplier = 1;
	public float PowBase = 1.2f;
	public float TierPowExponentMultiplier = 1; 
	
	/// <summary>
	/// With the field defaults (TierMultiplier 0), Get(100, 2) = 100 + 0 + (1.2^2 - 1) * 100 = 144.
	/// Tier 0 gives baseValue * BaseMultiplier.
	/// </summary>
	public float Get(float baseValue, float tier)
	{
		float ret =  baseValue * BaseMultiplier;
		ret += tier * TierMultiplier * baseValue;
		
		ret += (Mathf.Pow(PowBase, TierPowExponentMultiplier * tier) - 1) * baseValue;
		
		return ret;
	}
	
	public float Scaler(float tier)
	{
		return Get(1, tier);
	}
}
