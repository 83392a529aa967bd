/*
 * Produces colors by stacking a list of layers: each enabled layer blends its color over the
 * running result, with an optional per-layer mix amount. MixerContainer owns the layers, their
 * per-dimension cache sizes and a change monitor. Bind wires each layer into that monitor so that
 * a major change clears every layer cache. ValueMixer hands single lookups and line-segment fills
 * to the container and watches the container's monitor. Single lookups guard against deep re-entry
 * by setting an error flag and returning solid red.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LandaVel;

[ExecuteInEditMode]
public class ValueMixer : Value
{	[Serializable]
	public class MixerContainer
	{	[SerializeField]
		int[] DimensionCacheSizes = new int[]{64};
		public int GetDimensionCacheSize(int dimensionIndex)
		{	return DimensionCacheSizes[(Mathf.Clamp(dimensionIndex, 0, DimensionCacheSizes.Length-1))];
		}
		/// <summary>
		/// The array grows to index+1 only when the index is at or past the last slot; the new slots
		/// keep the last size, as GetDimensionCacheSize gave them. A real size change clears every
		/// layer cache.
		/// </summary>
		public void SetDimensionCacheSize(int dimensionIndex, int size)
		{	if (dimensionIndex >= DimensionCacheSizes.Length-1)
			{	int oldLength = DimensionCacheSizes.Length;
				Array.Resize(ref DimensionCacheSizes, dimensionIndex + 1);
				for (int i = oldLength; i <= dimensionIndex; i++)
					DimensionCacheSizes[i] = DimensionCacheSizes[oldLength-1];
			}
			if (GetDimensionCacheSize(dimensionIndex) != size)
			{	DimensionCacheSizes[dimensionIndex] = size;
				this.ClearLayerCache();
			}
		}
		internal void AssureLayerCacheSettings()
		{	int numEffectiveDimensions = this.NumEffectiveDimensions;
			int[] cacheDimensionSizes = new int[numEffectiveDimensions];
			for (int i = 0; i < numEffectiveDimensions; i++)
				cacheDimensionSizes[i] = DimensionCacheSizes[Mathf.Clamp(i, 0, DimensionCacheSizes.Length-1)];
			foreach (var l in Layer)
			{	if (!Global.IsEqual(l.CacheDimensionSizes, cacheDimensionSizes))
				{	Debug.Log("Cache layer settings different");
					l.ClearCache();
					// Each layer gets its own copy of the size array.
					l.CacheDimensionSizes = (int[])cacheDimensionSizes.Clone();
				}
			}
		}
		/// <summary>
		/// Sizes are synced first, then every layer is cleared, whether or not its sizes changed.
		/// </summary>
		internal void ClearLayerCache()
		{	AssureLayerCacheSettings();
			foreach (var l in Layer)
				l.ClearCache();
		}
		public ValueLayer FirstEnabledLayer
		{	get
			{	foreach (var l in Layer)
				{	if (l.Enabled)
						return l;
				}
				return null;
			}
		}
		/// <summary>
		/// The widest layer decides; with no layers this is 0.
		/// </summary>
		public int NumEffectiveDimensions
		{	get
			{	int val = 0;
				foreach (var l in Layer)
					val = Math.Max(l.NumEffectiveDimensions, val);
				return val;
			}
		}
		public List<ValueLayer> Layer = new List<ValueLayer>();
		GUIInlineListSelectionHandler<ValueLayer> _LayerSelector = null;
		public GUIInlineListSelectionHandler<ValueLayer> LayerSelector
		{	get
			{	if (_LayerSelector == null)
				{	_LayerSelector = new GUIInlineListSelectionHandler<ValueLayer>();
					_LayerSelector.ObjectList = Layer;
					_LayerSelector.AutoChangeOnManagementObjects.Add(this);
					_LayerSelector.ElementsPerLine = 1;
				}
				return _LayerSelector;
			}
		}
		
		int CurrentGetColorCallCount = 0;
		public bool CircularReferenceDetected = false;
		/// <summary>
		/// Only Color arrays are handled. Every enabled layer is read through one element index
		/// map, taken from the first enabled layer's unblended cache. Where a layer has per-element
		/// intensity or blend caches, they override its scalar multipliers element by element.
		/// </summary>
		public void FillLineSegment<T>(T[] values, int startIndex, int numValues, float[] startCoordiante, float[] endCoordiante)
		{	if (typeof(T) == typeof(Color))
			{	Color[] mixedColor = new Color[numValues];
				for (int i = 0; i < numValues; i++)
					mixedColor[i] = Color.white;
				int[] layerIndexMap = null;
				bool firstLayer = true;
				foreach (var layer in Layer)
				{	if (layer.Enabled)
					{	var blendingMode = layer.BlendMode;
						if (layerIndexMap == null)
							layerIndexMap = layer.UnblendedColorCache.GetElementIndexMapLineSegment(startCoordiante, endCoordiante, numValues);
						if (firstLayer)
						{	Color dfc = Value.DefaultStartingColor(blendingMode);
							for (int i = 0; i < numValues; i++)
								mixedColor[i] = dfc;
						}
						Color[] cachedColor = layer.UnblendedColorCache.CachedData;
						float[] multipliers = layer.Intensity.UsefulCachedData;
						float[] blendMultipliers = layer.Blend.UsefulCachedData;
						int index;
						float blendMuliplier = layer.BlendMultiplier;
						float intensityMultiplier = layer.Intensity.Multiplier;
						var channelAlteration = layer.ChannelAlteration;
						for (int i = 0; i < numValues; i++)
						{	index = layerIndexMap[i];
							if (multipliers != null)
								intensityMultiplier = multipliers[index];
							if (blendMultipliers != null)
								blendMuliplier = blendMultipliers[index];
							var thisColor = Value.InterpolateForColor(mixedColor[i], cachedColor[index], intensityMultiplier, blendingMode);
							if (channelAlteration != EColorChannelOutputMethods.Normal)
								ValueLayer.ApplyChannelAlterationPreBlend(ref thisColor, ref mixedColor[i], channelAlteration);
							if (layer.ColorFilter != null)
								layer.ColorFilter.Filter(ref thisColor, mixedColor[i]);
							// Below 1, the layered result is mixed back toward the color
							// underneath by this multiplier.
							if (blendMuliplier < 1.0f)
								thisColor = Value.InterpolateForColor(mixedColor[i], thisColor, blendMuliplier, EValueBlendMath.Mix);
							mixedColor[i] = thisColor;
						}
						firstLayer = false;
					}
				}
				Color[] valuesColorArray = values as Color[];
				// Results are copied into the caller's array from startIndex onward, so values
				// must have room for numValues entries there.
				foreach (var col in mixedColor)
				{	valuesColorArray[startIndex] = col;
					startIndex++;
				}
			}
			else
				Debug.LogError("Unhandled");
		}
		
		private Color GetColorInternal(ref float[] dimensions)
		{	Color colorVal = Color.white;
			// The flag turns true at the first enabled layer, which starts from its blend mode's
			// default color and is applied at full strength.
			bool firstLayer = false;
			foreach (var l in Layer)
			{	if (l.Enabled)
				{	float blendMuliplier = l.BlendMultiplier;
					if (!firstLayer)
					{	firstLayer = true;
						colorVal = Value.DefaultStartingColor(l.BlendMode);
						blendMuliplier = 1.0f;
					}
					var previousColor = colorVal;
					colorVal = l.EvaluateForColor(colorVal, dimensions);
					// Later layers with a multiplier below 1 mix the new color with the previous
					// one by that multiplier.
					if (blendMuliplier < 1.0f)
						colorVal = Value.InterpolateForColor(previousColor, colorVal, l.BlendMultiplier, EValueBlendMath.Mix);
				}
			}
			return colorVal;
		}
		public Color GetColor(params float[] dimensions)
		{	try
			{	CurrentGetColorCallCount++;
				if (CurrentGetColorCallCount > 10)
				{	CircularReferenceDetected = true;
					throw new System.Exception("Circular Reference");
				}
				Color colorVal;
				if (dimensions.Length > 0)
				{	colorVal = GetColorInternal(ref dimensions);
				}
				else
				{	float[] fallbackDimensions = new float[]{0.5f};
					colorVal = GetColorInternal(ref fallbackDimensions);
				}
				CurrentGetColorCallCount--;
				return colorVal;
			}
			catch(System.Exception)
			{	CircularReferenceDetected = true;	
				return new UnityEngine.Color(1.0f, 0.0f, 0.0f, 1.0f);		//Return solid red, this *should* immediately flag the user that something went wrong
			}
		}
		
		public void PreOnGUIEditor()
		{	CircularReferenceDetected = false;
			// Resetting the error flag and depth counter here lets lookups run again on each
			// editor GUI pass.
			CurrentGetColorCallCount = 0;
			// The mixer gets at least one layer before the editor draws it.
			if (Layer.Count == 0)
				Layer.Add(new ValueLayer());
			AssureLayerCacheSettings();

		}
		internal PropertyChangedMonitor Monitor = new PropertyChangedMonitor();
		/// <summary>
		/// A new monitor is created on each bind, and every layer is bound and watched. Only
		/// arguments containing the major-change marker clear the layer caches, and Bind ends by
		/// clearing them once.
		/// </summary>
		internal void Bind()
		{	Monitor = new PropertyChangedMonitor();
			Monitor.ChangeDelegates.Add((object o)=>
			{	bool changedTypeRequiresCacheReset = false;
				string argString = (o as string);
				if (argString != null && argString.Contains(ChangeNotifier.PropertyMajorChange))
					changedTypeRequiresCacheReset = true;
				if (changedTypeRequiresCacheReset)
					this.ClearLayerCache();
			});
			foreach (var l in Layer)
			{	Debug.Log("Bound to "+l);
				l.Bind();
				Monitor.Watch(l);
			}
			ClearLayerCache();
		}
	}
	public MixerContainer Mixer = new MixerContainer();
	public bool CollapseDeselected = false;
	public bool WideAspect = false;
	
	public override bool IsErrorDetected
	{	get
		{	if (Mixer.CircularReferenceDetected)
				return true;
			return base.IsErrorDetected;
		}
	}
	public List<ValueLayer> Layers
	{	get
		{	AssureBindDependancies();
			return Mixer.Layer;
		}
	}
	public void LayerListAdjusted()
	{	PropertyMonitor = null;
		Mixer.ClearLayerCache();
		this.Changed();
	}

	public override Color GetColor (params float[] dimensions)
	{	if (this.ColorCache.CachedData != null)
		{	
		}
		return Mixer.GetColor(dimensions);
	}
	public override void FillLineSegmentWithoutPostProcess<T>(T[] values, int startIndex, int numValues, float[] startCoordiante, float[] endCoordiante)
	{	Mixer.FillLineSegment(values, startIndex, numValues, startCoordiante, endCoordiante);
	}

	internal override void BindDependancies ()
	{	base.BindDependancies ();
		Debug.Log("Bound dependancies for "+this);
		// Mixer.Bind replaces Mixer.Monitor, so the container must be bound before its monitor is
		// watched.
		Mixer.Bind();
		PropertyMonitor.Watch(Mixer.Monitor);
		// NumDimensions is raised to at least the widest layer's dimension count and never drops
		// below 1; for example, a stored 0 with layers using 2 dimensions gives 2.
		_NumDimensions = Mathf.Max(new int[]{_NumDimensions, (this.Mixer.NumEffectiveDimensions), 1});
	}
	protected override void PrepareCache (Type cacheType, int[] dimensionSizes)
	{	Mixer.AssureLayerCacheSettings();
		base.PrepareCache (cacheType, dimensionSizes);
	}
	protected override bool IsGenerator
	{	get
		{	return true;
		}
	}
	private void OnInspectorGUI()
	{	AssureBindDependancies();
	}
}
