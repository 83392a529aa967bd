/*
 * Pins the colour rules with xUnit: how a ValueMixer stacks its ValueLayers, how one layer turns a
 * coordinate into intensity and colour, how a self-referencing mixer is flagged, how
 * SpecialtyColorFunctions pass colours through their streams, how CoordinateMapper reshapes
 * coordinates and how MultiDimensionalValueCache fills and indexes its array. Assets come from
 * ScriptableObject.CreateInstance through Asset, and colours are checked as full RGBA through
 * Near.
 */
using System.Collections.Generic;
using LandaVel;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs tests that share a collection name one after another, never in parallel with other
/// classes in "Frames in process".
/// </summary>
[Collection("Frames in process")]
public class ColourRuleTests
{
	/// <summary>
	/// A fresh asset of any Value type with only BaseColor set, the starting colour the layers
	/// below read.
	/// </summary>
	static T Asset<T>(Color baseColor) where T : Value
	{
		T v = ScriptableObject.CreateInstance<T>();
		v.BaseColor = baseColor;
		return v;
	}

	/// <summary>
	/// Each channel is rounded to three decimals before comparing, alpha included, so an alpha
	/// above 1 such as 1.25 must match as it is.
	/// </summary>
	static void Near(Color expected, Color actual)
	{
		Assert.Equal(expected.r, actual.r, 3);
		Assert.Equal(expected.g, actual.g, 3);
		Assert.Equal(expected.b, actual.b, 3);
		Assert.Equal(expected.a, actual.a, 3);
	}

	[Fact]
	public void MixerStacksItsLayersByBlendModeIntensityAndBlend()
	{
		ValueMixer mixer = ScriptableObject.CreateInstance<ValueMixer>();
		// The first enabled layer always applies at full blend; a disabled layer is skipped.
		mixer.Mixer.Layer.Add(new ValueLayer { ReferencedValue = Asset<Value>(new Color(0.5f, 0.5f, 0.5f, 1)), BlendMode = EValueBlendMath.Mix, BlendMultiplier = 0 });
		mixer.Mixer.Layer.Add(new ValueLayer { ReferencedValue = Asset<Value>(Color.blue), BlendMode = EValueBlendMath.Add, Enabled = false });
		ValueLayer red = new ValueLayer { ReferencedValue = Asset<Value>(Color.red), BlendMode = EValueBlendMath.Add, BlendMultiplier = 0.5f };
		// Intensity 0.5 halves red to (0.5, 0, 0, 0.5) before the add, giving (1, 0.5, 0.5, 1.5)
		// over the grey; BlendMultiplier 0.5 then lands halfway back, at (0.75, 0.5, 0.5, 1.25).
		red.Intensity.Multiplier = 0.5f;
		mixer.Mixer.Layer.Add(red);
		// The same call precedes the circular-reference check in the self-reference test; here the
		// flag must stay false because no layer points back at the mixer.
		mixer.Mixer.PreOnGUIEditor();

		// grey + red * 0.5, then halfway back to grey.
		Near(new Color(0.75f, 0.5f, 0.5f, 1.25f), mixer.GetColor(0.3f));
		Assert.False(mixer.Mixer.CircularReferenceDetected);
	}

	[Fact]
	public void MixerCacheSizeSetPastTheEndLeavesTheDimensionsBetweenAtTheLastSize()
	{
		ValueMixer.MixerContainer mixer = new ValueMixer.MixerContainer();
		// Only dimension 2 is set, yet dimension 1 in between reads 64 and dimension 2 the 16
		// given.
		mixer.SetDimensionCacheSize(2, 16);
		Assert.Equal(64, mixer.GetDimensionCacheSize(1));
		Assert.Equal(16, mixer.GetDimensionCacheSize(2));
	}

	[Fact]
	public void LayerReadsIntensityThroughItsMappingAndMovesGreyscaleToAlpha()
	{
		ValueLayer layer = new ValueLayer { ReferencedValue = Asset<Value>(Color.red), BlendMode = EValueBlendMath.Mix, ChannelAlteration = EColorChannelOutputMethods.MoveGreyscaleToAlpha };
		// With the flip and the curve on, coordinate 0 reads the full multiplier 0.8 and
		// coordinate 1 reads 0.
		layer.CoordinateMapper.SingleDimensionMappingFlip = true;
		layer.Intensity.UseCurve = true;
		// The intensity is also the mix weight: red goes 0 + 1 * 0.8 = 0.8 and alpha goes 1 +
		// (0.299 - 1) * 0.8 = 0.439 from black's alpha 1.
		layer.Intensity.Multiplier = 0.8f;

		Assert.Equal(0.8f, layer.EvaluateIntensity(0), 3);
		Assert.Equal(0f, layer.EvaluateIntensity(1), 3);
		// Red with its greyscale (0.299) as alpha, mixed onto opaque black at the intensity 0.8.
		Near(new Color(0.8f, 0, 0, 0.439f), layer.EvaluateForColor(Color.black, 0));
	}

	[Fact]
	public void LayerWithoutAReferenceDrawsItsInternalValue()
	{
		// ReferencedValue stays null; full red over black at coordinate 0 shows the layer falls
		// back to _InternalValue at full intensity.
		ValueLayer layer = new ValueLayer { _InternalValue = Asset<Value>(Color.red), BlendMode = EValueBlendMath.Mix };
		Near(Color.red, layer.EvaluateForColor(Color.black, 0));
	}

	[Fact]
	public void MixerThatReferencesItselfIsReportedAndGivesRed()
	{
		ValueMixer mixer = ScriptableObject.CreateInstance<ValueMixer>();
		mixer.Mixer.Layer.Add(new ValueLayer { ReferencedValue = mixer, BlendMode = EValueBlendMath.Mix });
		mixer.Mixer.PreOnGUIEditor();

		// The loop ends instead of recursing: GetColor returns plain red and both the container's
		// flag and the asset's IsErrorDetected turn true.
		Near(Color.red, mixer.GetColor(0.5f));
		Assert.True(mixer.Mixer.CircularReferenceDetected);
		Assert.True(mixer.IsErrorDetected);
	}

	/// Two functions that each add 0.25 grey to a 0.2 grey texel; the second one's streams vary.
	[Theory]
	[InlineData(EStreamToModify.Auto, EStreamToModify.Auto, 0.7f)]       // the second reads the stack the first wrote
	[InlineData(EStreamToModify.Original, EStreamToModify.Auto, 0.45f)]  // it reads the untouched original instead
	[InlineData(EStreamToModify.Auto, EStreamToModify.Stack, 0.2f)]      // nothing writes the final stream
	public void SpecialtyColorFunctionsPassColoursThroughTheirStreams(EStreamToModify secondIn, EStreamToModify secondOut, float expected)
	{
		Texture2D texel = new Texture2D(1, 1);
		texel.SetPixel(0, 0, new Color(0.2f, 0.2f, 0.2f, 1));
		ValueTextureReference value = ScriptableObject.CreateInstance<ValueTextureReference>();
		value.TextureReference = texel;
		// Alpha 0, so each add leaves the texel's alpha at 1, which is why every expected colour
		// ends in 1.
		Color quarter = new Color(0.25f, 0.25f, 0.25f, 0);
		value.SpecialtyColorFunctions.Add(new SpecialtyColorFunction { Function = EValueBlendMath.Add, ColorParameter = quarter, FunctionIntensity = 1 });
		// Auto then Auto sums 0.2 + 0.25 + 0.25 = 0.7; reading Original gives 0.2 + 0.25 = 0.45,
		// the first add dropped; writing only Stack leaves 0.2.
		value.SpecialtyColorFunctions.Add(new SpecialtyColorFunction { Function = EValueBlendMath.Add, ColorParameter = quarter, FunctionIntensity = 1, StreamIn = secondIn, StreamOut = secondOut });
		// Disabled: the expected values hold only if its white is never added.
		value.SpecialtyColorFunctions.Add(new SpecialtyColorFunction { Function = EValueBlendMath.Add, ColorParameter = Color.white, FunctionIntensity = 1, Enabled = false });

		Near(new Color(expected, expected, expected, 1), value.GetColor(0.5f, 0.5f));
	}

	/// <summary>
	/// Traced cases: Radial at (1, 1) gives sqrt 2 = 1.41421; Flip turns 0.3 into 0.7; Repeat with
	/// multiplier 2 turns 0.7 into 1.4 and keeps 0.4.
	/// </summary>
	[Theory]
	[InlineData(CoordinateMapper.ESingleDimensionMap.Radial, false, false, false, 1f, 1f, 1f, 1.41421f)]
	[InlineData(CoordinateMapper.ESingleDimensionMap.Box, false, false, false, 1f, 0.75f, 0.1f, 0.8f)]
	[InlineData(CoordinateMapper.ESingleDimensionMap.Angle, false, false, false, 1f, 1f, 0.5f, 0.75f)]
	[InlineData(CoordinateMapper.ESingleDimensionMap.Default, true, false, false, 1f, 0.3f, 0f, 0.7f)]
	[InlineData(CoordinateMapper.ESingleDimensionMap.Default, false, true, false, 2f, 0.7f, 0f, 0.4f)]
	[InlineData(CoordinateMapper.ESingleDimensionMap.Default, false, true, true, 1f, 0.75f, 0f, 0.5f)]
	public void CoordinateMapperMapsTheFirstCoordinate(CoordinateMapper.ESingleDimensionMap map, bool flip, bool repeat, bool pingPong, float multiplier, float x, float y, float expected)
	{
		CoordinateMapper mapper = new CoordinateMapper { SingleDimensionMapping = map, SingleDimensionMappingFlip = flip, Repeat = repeat, PingPong = pingPong, MappingMultiplier = multiplier };
		float[] values = { x, y };
		mapper.ApplyMapping(values);
		Assert.Equal(expected, values[0], 3);
		Assert.Equal(mapper.IsMappingLinear, map == CoordinateMapper.ESingleDimensionMap.Default);
	}

	[Fact]
	public void CoordinateMapperRemapsDimensionsFromTheInput()
	{
		CoordinateMapper mapper = new CoordinateMapper { NumDimensions = 2 };
		mapper.SetDimensionRemap(0, CoordinateMapper.EDimensionRemap.Y);
		mapper.SetDimensionRemap(1, CoordinateMapper.EDimensionRemap.X);
		float[] values = { 0.2f, 0.9f };
		// Both outputs come from the values as they were before the call; reading back the first
		// write would give 0.9 twice.
		mapper.ApplyMapping(values);
		Assert.Equal(new[] { 0.9f, 0.2f }, values);
		Assert.Equal(2, mapper.NumEffectiveDimensions);
	}

	[Fact]
	public void CacheFillsRowsDimensionZeroFirstAndRefillsAfterAResize()
	{
		int filled = 0;
		List<float> asked = new List<float>();
		MultiDimensionalValueCache<float> cache = new MultiDimensionalValueCache<float>();
		// Records each x asked for and returns x + 10 * y, so every cached value shows where it
		// was sampled.
		cache.GetValueDelegate = c => { asked.Add(c[0]); return c[0] + 10 * c[1]; };
		cache.CacheFilledDelegate = () => filled++;
		cache.SetDimensionSize(0, 4);
		cache.SetDimensionSize(1, 2);

		// Coordinates run i / size: x 0, 0.25, 0.5, 0.75 and y 0 or 0.5 (worth 5); x varies
		// fastest, and two reads fill once, asking each of the 8 cells once.
		Assert.Equal(new[] { 0, 0.25f, 0.5f, 0.75f, 5, 5.25f, 5.5f, 5.75f }, cache.CachedData);
		Assert.Same(cache.CachedData, cache.CachedData);
		Assert.Equal(1, filled);
		Assert.Equal(8, asked.Count);
		// Index is x + 4 * y, so (1, 1) is 5; (9, 9) lies outside and lands on the last cell, 7.
		Assert.Equal(5, cache.GetElementIndex(new[] { 1, 1 }));
		Assert.Equal(7, cache.GetElementIndex(new[] { 9, 9 }));
		// Four samples along the diagonal from (0, 0) to (1, 1) hit 0, 1, 6 and 7, ending on that
		// same last cell.
		Assert.Equal(new[] { 0, 1, 6, 7 }, cache.GetElementIndexMapLineSegment(new[] { 0f, 0f }, new[] { 1f, 1f }, 4));

		// Shrinking dimension 0 to 2 refills with x at 0 and 0.5, counted as the second fill.
		cache.SetDimensionSize(0, 2);
		Assert.Equal(new[] { 0, 0.5f, 5, 5.5f }, cache.CachedData);
		Assert.Equal(2, filled);
	}
}
