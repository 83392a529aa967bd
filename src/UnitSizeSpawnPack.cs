using System;
using UnityEngine;
using LandaVel;

/// <summary>
/// Holds one ObjectInfo per unit size so spawners can look up the object for a given EUnitSize.
/// </summary>
[System.Serializable]
public class UnitSizeSpawnPack
{
	/// <summary>
	/// Object to represent a small spawn
	/// </summary>
	public ObjectInfo Small;
	/// <summary>
	/// Object to represent a medium spawn
	/// </summary>
	public ObjectInfo Medium;
	/// <summary>
	/// Object to represent a large spawn
	/// </summary>
	public ObjectInfo Large;
	/// <summary>
	/// Object to represent a boss spawn
	/// </summary>
	public ObjectInfo Boss;

	public void OnGUIIconBarChoose()
	{
		Small = Edit.ObjectField(Small, "Small");
		Medium = Edit.ObjectField(Medium, "Medium");
		Large = Edit.ObjectField(Large, "Large");
		Boss = Edit.ObjectField(Boss, "Boss");
	}

	/// <summary>
	/// Returns null when no object is assigned for the size, so callers must check before
	/// instantiating.
	/// </summary>
	public GameObject GetPrefab(EUnitSize size)
	{
		if (Get(size))
			return Get(size).Prefab;
		else
			return null;
	}

	public ObjectInfo Get(EUnitSize size)
	{
		switch (size)
		{
			case EUnitSize.Small:
				return Small;
			case EUnitSize.Medium:
				return Medium;
			case EUnitSize.Large:
				return Large;
			case EUnitSize.Boss:
				return Boss;
		}
		// Any size outside the four listed cases yields null.
		return null;
	}
}
