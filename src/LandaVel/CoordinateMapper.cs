/*
 * Transforms a vector of normalized coordinates in place. It first permutes dimensions through a
 * per-index remap, then optionally collapses them into values[0] by box, radial or angle measure,
 * then flips, scales and wraps the results. Changing the remap or the multiplier raises a major
 * change through the inherited notifier, while NumDimensions only grows the remap array.
 * NumEffectiveDimensions reports the highest dimension count the settings refer to.
 */
using UnityEngine;
using System.Linq;
using System;

namespace LandaVel {
[Serializable]
public class CoordinateMapper : ChangeNotifier
{	[Serializable]
	public enum EDimensionRemap
	{	Default,
		X,
		Y,
		Z,
		W,
	}
	[Serializable]
	public enum ESingleDimensionMap
	{	Default,
		Box,
		Radial,
		Angle
	}
	public static string CoordinateName(int coordianteIndex)
	{	if (coordianteIndex == 0)
			return("X");
		if (coordianteIndex == 1)
			return("Y");
		if (coordianteIndex == 2)
			return("Z");
		if (coordianteIndex == 3)
			return("W");
		// Indices past 3 get a generic name; for example, 5 gives "C5".
		return ("C"+coordianteIndex);
	}
	
	[NonSerialized]
	public bool ExpandedInEditor;
	
	public ESingleDimensionMap SingleDimensionMapping;
	public bool SingleDimensionMappingFlip;
	public bool PingPong;
	public bool Repeat;
	
	[SerializeField]
	EDimensionRemap[] _DimensionRemap;
	public EDimensionRemap[] DimensionRemap
	{	get
		{	if (_DimensionRemap == null)
				_DimensionRemap = new EDimensionRemap[1];
			return _DimensionRemap;
		}
	}

	public void SetDimensionRemap(int index, EDimensionRemap remap)
	{	if (DimensionRemap[index] != remap)
		{	DimensionRemap[index] = remap;
			ForceMajorChange();
		}
	}

	[SerializeField]
	int _NumDimensions;
	public int NumDimensions
	{	get{return _NumDimensions;}
		// Growing resizes the remap array and pads the new entries with Default; shrinking keeps
		// the longer array. No change notification is raised here.
		set{if (_NumDimensions != value)
			{	_NumDimensions = value;
				if (_DimensionRemap == null)
				{	if (_NumDimensions > 0)
						_DimensionRemap = new EDimensionRemap[_NumDimensions];
				}
				if (_DimensionRemap != null)
				{	if (_NumDimensions > _DimensionRemap.Length)
						Array.Resize(ref _DimensionRemap, _NumDimensions);
				}
			}
		}
	}
	public int NumEffectiveDimensions
	{	get
		{	int maxDimensionIndex = 0;
			foreach (var v in DimensionRemap)
				maxDimensionIndex = Math.Max(maxDimensionIndex, (int)v);
			if (SingleDimensionMapping == ESingleDimensionMap.Box || SingleDimensionMapping == ESingleDimensionMap.Radial || SingleDimensionMapping == ESingleDimensionMap.Angle)
				maxDimensionIndex = Math.Max(maxDimensionIndex, 2);
			return maxDimensionIndex;
		}
	}
	
	[SerializeField]
	float _MappingMultiplier = 1.0f;
	public float MappingMultiplier
	{	get{return _MappingMultiplier;}
		set
		{	if (value != _MappingMultiplier)
			{	_MappingMultiplier = value;
				ForceMajorChange();
			}
		}
	}
	
    public void ApplyMapping(float[] values)
    {	var inputValues = (float[])(values.Clone());
        for (int iThis = Math.Min(values.Length, this.NumDimensions), i = 0; i < iThis; i++)
		{	if (DimensionRemap[i] != EDimensionRemap.Default)
			{	int mapping = (int)DimensionRemap[i] - 1;
				// A target beyond the supplied values is ignored, and that value stays unchanged.
				if (mapping < values.Length)
					values[i] = inputValues[(int)DimensionRemap[i]-1];
			}
		}
		if (SingleDimensionMapping != ESingleDimensionMap.Default)
		{	float newValue = 0;
			switch (SingleDimensionMapping)
			{	case ESingleDimensionMap.Radial:
					foreach(float val in values)
					{	float thisVal = (val*2)-1;
						// Each value is moved from 0..1 to -1..1 and the Euclidean length is
						// taken; for example, {1, 0.5} gives sqrt(1 + 0) = 1.
						newValue += (thisVal * thisVal);
					}
					newValue = Mathf.Sqrt(newValue);
					break;
				case ESingleDimensionMap.Angle:
					if (values.Length >= 2)
					{	float x = (values[0]*2)-1;
						float y = (values[1]*2)-1;
						// Atan2 gives -PI..PI, which is scaled to -0.5..0.5 and shifted to 0..1;
						// for example, inputs (0.5, 1) give x=0, y=1, angle 0, result 0.5. With
						// fewer than two values the result stays 0.
						newValue = Mathf.Atan2(x, y);
						newValue /= Mathf.PI * 2;
						newValue += 0.5f;
					}
					break;
				case ESingleDimensionMap.Box:
					// This is the largest distance from the centre 0.5 on any axis; for example,
					// {0.9, 0.4} gives max(0.8, 0.2) = 0.8.
					foreach(float val in values)
						newValue = Mathf.Max(Mathf.Abs((val*2)-1), newValue);
					break;
			}
			values[0] = newValue;
		}
		//Generic setting
		if (SingleDimensionMappingFlip)
			values[0] = 1.0f - values[0];
		for (int i = 0; i < values.Length; i++)
		{	values[i] *= MappingMultiplier;
			if (Repeat)
			{	if (PingPong)
					values[i] = Mathf.PingPong(values[i] * 2, 1);
				else
					values[i]  = Mathf.Repeat(values[i], 1);
			}
		}
    }
    /// <summary>
    /// Only the single-dimension mode is checked; remap, flip and wrapping do not affect this
    /// result.
    /// </summary>
    public bool IsMappingLinear
    {	get
    	{	if (SingleDimensionMapping != ESingleDimensionMap.Default)
    			return false;
    		return true;
    	}
    }
}
}
