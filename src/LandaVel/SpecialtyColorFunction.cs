/*
 * Applies one color operation to a pass over three parallel color arrays: the original colors, the
 * running stack colors and the final colors. Process picks the input and output arrays from the
 * stream settings and the function's position in the chain. It can compute an extended intensity
 * color from a chosen source, then blends that color or ColorParameter onto the input with the
 * inherited blend function. After that it applies midrange normalization, and last it restores
 * filtered channels from a snapshot of the output. Auto streams depend on IsFirst and IsLast,
 * which are read here but never set.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LandaVel {
[System.Serializable]
public class SpecialtyColorFunction : SpecialtyFunction
{
	public bool IsAlphaDirectlyAltered {get{return false;}}	//Not actually implmenented

	public EColorChannelOutputMethods OutputMethod;
	internal bool IsFirst;		//Set by the parent during processing
	internal bool IsLast;		//Set by the parent during processing
	public ColorFilter OutputFilter = new ColorFilter();
	public Color ColorParameter = Color.white;

	private void GetWorkingStreams(out Color[] outputStream, out Color[] inputStream, Color[] originalColors, Color[] stackColors, Color[] finalColor)
	{	outputStream = stackColors;
		inputStream = stackColors;
		switch (StreamIn)
		{	case EStreamToModify.Auto:
				if (IsFirst)
					inputStream = originalColors;
				break;
			case EStreamToModify.Original:
				inputStream = originalColors;
				break;
			case EStreamToModify.Final:
				inputStream = finalColor;
				break;
		}
		switch (StreamOut)
		{	case EStreamToModify.Auto:
				if (IsLast)
					outputStream = finalColor;
				break;
			case EStreamToModify.Original:
				outputStream = originalColors;
				break;
			case EStreamToModify.Final:
				outputStream = finalColor;
				break;
		}
	}

	/// <summary>
	/// Allows you to manipulate the colors in default ways, for examaple, luminosity, greyscale, etc
	/// </summary>
	[System.Serializable]
	public enum EExtendedColorFunctions
	{	None,
		IntensityAsMaxNearGreyscale,
		IntensityAsMaxNearColor
	}
	public EStreamToModify ExtendedColorFunctionInputStream;
	public EExtendedColorFunctions ExtendedColorFunction;
	/// <summary>
	/// One reference color for the extended functions; colorGrey and normalizedColorParam are only
	/// filled by Prepare, so it must run before the parameter is used.
	/// </summary>
	[System.Serializable]
	public class Parameter
	{	public bool Enabled = true;
		public Color Color = Color.white;
		public float Multiplier = 1.0f;
		public float Contrast = 1.0f;
		
		internal float colorGrey;
		internal Color normalizedColorParam;
		/// <summary>
		/// Divides the color by its own greyscale so only the channel ratios remain, then resets
		/// alpha to 1; for example, any grey such as (0.5, 0.5, 0.5) becomes (1, 1, 1).
		/// </summary>
		internal void Prepare()
		{	colorGrey = Color.grayscale;
			normalizedColorParam = Color;
			normalizedColorParam /= colorGrey;
			normalizedColorParam.a = 1.0f;
		}
	}
	[SerializeField]
	List<Parameter> _ExtendedFunctionParameters = null;
	GUIInlineListSelectionHandler<Parameter> _ExtendedColorParameterSelector = null;
	/// <summary>
	/// Returns null when no extended function is chosen; otherwise it creates the list on demand
	/// and adds a parameter if the list is empty, so the list it returns is never empty.
	/// </summary>
	public List<Parameter> ExtendedFunctionParameters
	{	get
		{	if (ExtendedColorFunction == SpecialtyColorFunction.EExtendedColorFunctions.None)
				return null;
			if (_ExtendedFunctionParameters == null)
				_ExtendedFunctionParameters = new List<Parameter>();
			if (_ExtendedFunctionParameters.Count == 0)
				_ExtendedFunctionParameters.Add(new Parameter());
			return _ExtendedFunctionParameters;
		}
	}
	private List<Parameter> ActiveExtendedFunctionParameters
	{	get
		{	List<Parameter> returnParameters = new List<Parameter>();
			foreach (var v in this.ExtendedFunctionParameters)
			{	if (v.Enabled)
					returnParameters.Add(v);
			}
			return returnParameters;
		}
	}
	/// <summary>
	/// Follows the parameter list: it is null when no extended function is chosen, otherwise a
	/// one-per-line selector over that same list with this function added to its
	/// AutoChangeOnManagementObjects.
	/// </summary>
	public GUIInlineListSelectionHandler<Parameter> ExtendedColorParameterSelector
	{	get
		{	if (ExtendedFunctionParameters == null)
				return null;
			if (_ExtendedColorParameterSelector == null)
			{	_ExtendedColorParameterSelector = new GUIInlineListSelectionHandler<Parameter>();
		    _ExtendedColorParameterSelector.ObjectList = ExtendedFunctionParameters;
		    _ExtendedColorParameterSelector.AutoChangeOnManagementObjects.Add(this);
		    _ExtendedColorParameterSelector.ElementsPerLine = 1;
			}
			return _ExtendedColorParameterSelector;
		}
	}
	
	private Color ProcessExtended (Color colorToProcess, float intensity, EExtendedColorFunctions function, List<Parameter> parameters)
	{	switch (function)
		{	case SpecialtyColorFunction.EExtendedColorFunctions.IntensityAsMaxNearGreyscale:
				float intensityVal = 0.0f;
				foreach (var color in parameters)
					intensityVal = Mathf.Max(((1-Mathf.Abs((color.Color.grayscale - colorToProcess.grayscale) * color.Contrast))) * color.Multiplier, intensityVal);
				intensityVal = Mathf.Clamp01(intensityVal);
				// The score is written out as a uniform grey, with alpha set to the same value.
				colorToProcess.r = intensityVal;
				colorToProcess.g = intensityVal;
				colorToProcess.b = intensityVal;
				colorToProcess.a = intensityVal;
				break;
			case SpecialtyColorFunction.EExtendedColorFunctions.IntensityAsMaxNearColor:
				float intensityValColor = 0.0f;
				var originalNormalizerdClor = colorToProcess;	//Normalize the color to a gray
				// The pixel is normalized the same way Prepare normalizes each parameter, so the
				// comparison below measures channel ratios rather than brightness.
				originalNormalizerdClor /= originalNormalizerdClor.grayscale;
				originalNormalizerdClor.a = 1.0f;
				foreach (var color in parameters)
				{	var normalizedColorParam = color.normalizedColorParam;	//Should normalize to a gray color at this point
					normalizedColorParam -= originalNormalizerdClor;
					// This is the sum of absolute channel differences between the normalized
					// colors; matching ratios give 0, so the score equals Multiplier before
					// clamping.
					float colorDifferenceFromReferencebuiltToGreyScale = (Mathf.Abs(normalizedColorParam.r)+Mathf.Abs(normalizedColorParam.g)+Mathf.Abs(normalizedColorParam.b));
					
					intensityValColor = Mathf.Max(((1-Mathf.Abs(colorDifferenceFromReferencebuiltToGreyScale * color.Contrast))) * color.Multiplier, intensityValColor);
				}
				intensityValColor = Mathf.Clamp01(intensityValColor);
				colorToProcess.r = intensityValColor;
				colorToProcess.g = intensityValColor;
				colorToProcess.b = intensityValColor;
				colorToProcess.a = intensityValColor;
				break;
		}
		return colorToProcess;
	}
	private void ProcessExtended (Color[] destinationColorsToProcess, Color[] sourceColorsToProcess, float intensity, EExtendedColorFunctions function)
	{	var validParameters = ActiveExtendedFunctionParameters;
		// Parameters are prepared once per call, before the per-pixel loop, because
		// IntensityAsMaxNearColor reads their normalized colors.
		foreach (var c in validParameters)
			c.Prepare();
		// The loop length comes from the destination, so the source must be at least as long.
		for (int i = 0; i < destinationColorsToProcess.Length; i++)
			destinationColorsToProcess[i] = ProcessExtended(sourceColorsToProcess[i], this.FunctionIntensity, function, validParameters);
	}

	/// <summary>
	/// Process the specified original colors according to settings
	/// </summary>
	/// <param name="originalColors">Original colors - this should always remain what these colors were prefiltering within the pass. </param>
	/// <param name="stackColors">Stack colors, this is the active set of colors that represent the state of the affected stack</param>
	/// <param name="finalColors">Final colors, these colors represent the final values of the pass.  For example, inversion is allways done on the finalcolors since subsequent changes will affect
	/// these final colors</param>
	public void Process(Color[] originalColors, ref Color[] stackColors, Color[] finalColors)
	{	if (!Enabled)
			return;
		Color[] outputStream, inputStream;
		Color[] initialColors = null;
		GetWorkingStreams(out outputStream, out inputStream, originalColors, stackColors, finalColors);
		
		/*Pre-Normalize Steps*/
		Color[] processNormalzeTarget = outputStream;
		// The snapshot is taken before any writes, and the final filter uses it to restore
		// discarded channels.
		if (OutputFilter.IsActive)
			initialColors = (Color[])outputStream.Clone();
		// When a blend function is set, the extended result goes to a scratch copy so it can be
		// blended in as the second color; otherwise it is written straight into the output stream.
		bool processNormalizeCompleted = Function != EValueBlendMath.None;
		if (processNormalizeCompleted)
			processNormalzeTarget = (Color[])outputStream.Clone();
		
		if (ExtendedColorFunction != EExtendedColorFunctions.None)
		{	Color[] sourceColorStream = inputStream;
			// The extended function can read a different stream from the main input; Auto keeps
			// the input chosen above.
			switch(ExtendedColorFunctionInputStream)
			{	case EStreamToModify.Final:
					sourceColorStream = finalColors;
					break;
				case EStreamToModify.Original:
					sourceColorStream = originalColors;
					break;
				case EStreamToModify.Stack:
					sourceColorStream = stackColors;
					break;
			}
			this.ProcessExtended(processNormalzeTarget, sourceColorStream, FunctionIntensity, ExtendedColorFunction);
		}
			
		// Without an extended function the input is blended toward ColorParameter; with one, it is
		// blended toward the per-pixel extended result.
		if (processNormalizeCompleted)	//Combine the initial stream with the two color streams
		{	if (ExtendedColorFunction == EExtendedColorFunctions.None)
			{	for (int i = 0; i < outputStream.Length; i++)
					outputStream[i] = Value.InterpolateForColor(inputStream[i], ColorParameter, FunctionIntensity, Function);
			}
			else
			{	for (int i = 0; i < outputStream.Length; i++)
					outputStream[i] = Value.InterpolateForColor(inputStream[i], processNormalzeTarget[i], FunctionIntensity, Function);
			}
		}
		// Midrange normalization recomputes every output from the input and replaces whatever was
		// written above with input * NormalizeMultiplier + midrange. With the defaults 0.5 and
		// 0.5, an RGB channel of -1 maps to 0 and 1 maps to 1.
		switch (NormalizationMethod)
		{	case ENormalization.MidrangeAndMultiplier:
				var ColorNormalizeMidrange = new Color(NormalizeMidrange, NormalizeMidrange, NormalizeMidrange);
				for (int i = 0; i < outputStream.Length; i++)
					outputStream[i] = ((inputStream[i] * NormalizeMultiplier) + ColorNormalizeMidrange);
				break;
		}
		// This runs last, so discarded channels go back to the output as it was before the pass,
		// undoing blending and normalization on them.
		if (OutputFilter.IsActive)
		{	for (int i = 0; i < outputStream.Length; i++)
				OutputFilter.Filter(ref outputStream[i], initialColors[i]);
		}
	}
}
}
