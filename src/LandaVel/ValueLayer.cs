/*
 * Describes one layer of a stacked color computation. Its source color comes from a Value, where a
 * referenced Value wins over the internal one, or else from BaseColor. That color is combined into
 * an incoming color by BlendMode, weighted by the Intensity UltraFloat. The layer owns a
 * CoordinateMapper that it lends to Intensity and Blend as their owner mapper. Property setters
 * funnel into the Changed override, which rebinds watches after major changes, drops all caches
 * and then notifies the base class. UpdateTargetImage renders the layer into a Texture2D, either
 * through the unblended color cache or pixel by pixel.
 */
using UnityEngine;
using System;




using System.Linq;

namespace LandaVel
{
	[Serializable]
	public class ValueLayer : ChangeNotifier
	{

		public static string PropertyChangeBlend = "_Blend_";

		/// <summary>
		/// Falls back from InternalName to the referenced Value's name plus " Ref", then to
		/// "Layer". An empty InternalName counts as unset.
		/// </summary>
		public string Name {
			get {
				if (InternalName != null && InternalName.Length > 0)
					return InternalName;
				if (ReferencedValue)
					return "" + ReferencedValue.name + " Ref";
				return "Layer";
			}
		}
		
		/// <summary>
		/// Takes the largest dimension count among the source Value, the mapper (only when it
		/// exists and mapping is on) and both UltraFloats. For example, a 2D Value, a 3D mapper and
		/// a curved Intensity give 3.
		/// </summary>
		public int NumEffectiveDimensions {
			get {
				int nDims = 0;
				
				if (Value)
					nDims = Mathf.Max (Value.NumDimensions, nDims);
				
				if (_CoordinateMapper != null && UseMapping)
					nDims = Mathf.Max (_CoordinateMapper.NumEffectiveDimensions, nDims);
				



				nDims = Mathf.Max (new int[]{ nDims, Intensity.NumEffectiveDimensions, Blend.NumEffectiveDimensions});
				
				return nDims;
			}
		}		




		
		public string InternalName;




		[SerializeField]
		public Value _InternalValue;
		
		[SerializeField]
		Value _ReferencedValue;
		public Value ReferencedValue {
			get {
				return _ReferencedValue;
			}

			// A new reference flags a rebind, which the next pass through the Changed override
			// carries out so the watch moves to the new Value.
			set {
				if (_ReferencedValue != value) {
					_ReferencedValue = value;
					_BindNeeded = true;
					Changed ();
				}
			}
		}




		[SerializeField]
		bool _UseMapping = true;

		public bool UseMapping {
			get {
				return _UseMapping;
			} set {
				if (_UseMapping != value) {
					_UseMapping = value;
					Changed ();
				}
			}
		}
		
		[SerializeField]
		CoordinateMapper _CoordinateMapper;


		
		public CoordinateMapper CoordinateMapper {
			get {
				if (_CoordinateMapper == null) {
					_CoordinateMapper = new CoordinateMapper ();
					
					
					SetupCoordinateMapper ();								
				}
				return _CoordinateMapper;
			}
		}
		
		
		/// <summary>
		/// Watches the mapper and hands it to Intensity and Blend. Bind calls this again after
		/// UnwatchAll, which would otherwise leave the mapper unwatched. Nothing happens before the
		/// mapper exists.
		/// </summary>
		void SetupCoordinateMapper ()
		{
			if (_CoordinateMapper != null) {
				
				DependantMonitor.Watch (_CoordinateMapper);
				Intensity.OwnerCoordinateMapper = _CoordinateMapper;
				Blend.OwnerCoordinateMapper = _CoordinateMapper;
				
			}
		}

		public Value Value {
			get {
				if (_ReferencedValue)
					return _ReferencedValue;
				return _InternalValue;
			}
		}
		
		int[] _CacheDimensionSizes;
		
		internal int[] CacheDimensionSizes {
			get {
				return _CacheDimensionSizes;
			}
			// Pushes the same sizes to Intensity and Blend so their caches share this layer's
			// element indexing, which UpdateTargetImage relies on, then drops every cache. This
			// must be set before UnblendedColorCache is first built.
			set {
				_CacheDimensionSizes = value;

				_Intensity.CacheDimensionSizes = _CacheDimensionSizes;
				_Blend.CacheDimensionSizes = _CacheDimensionSizes;
				ClearCache ();
			}
		}
		
		
		
		MultiDimensionalValueCache<Color> _UnblendedColorCache;
		
		//Cached colors prior to blending (and intensity)
		public MultiDimensionalValueCache<Color> UnblendedColorCache {
			get {
				if (_UnblendedColorCache == null) {
					_UnblendedColorCache = new MultiDimensionalValueCache<Color> ();
					// Per-point lookups map the coordinates through this layer before sampling.
					// Channel alteration is applied, but neither intensity nor blend.
					_UnblendedColorCache.GetValueDelegate = delegate(float[] coordinates) {								
					return GetUnblendedColorMappedCoordinates (GetMappped (coordinates));
					};


					//Get the old delegate so we can call it when needed.
					var old = _UnblendedColorCache.GetValueLineSegmentNoPostProcessDelegate;
					//Replace the delagate, with bits borrowed from elsewhere.

					_UnblendedColorCache.GetValueLineSegmentNoPostProcessDelegate = delegate(Color[] values, int startIndex,	int numValues, float[] startCoordiante, float[] endCoordiante) {

						// A linear mapping sends a straight segment to a straight segment, so only
						// the two endpoints need mapping and the span can be filled between them.
						// Otherwise the cache's own segment routine gets the unmapped endpoints.
						if (IsMappingLinear)
						{
							FillColorSpanDimension0UnblendedColor (values, startIndex,numValues, GetMappped (startCoordiante), GetMappped (endCoordiante));
						}else
						{
							old(values, startIndex, numValues,  startCoordiante, endCoordiante);
						}

					};
					
					for (int i = 0; i < CacheDimensionSizes.Length; i++)
						_UnblendedColorCache.SetDimensionSize (i, CacheDimensionSizes [i]);
				}

				return _UnblendedColorCache;
			}
		}
		
		/// <summary>
		/// Assigning null is the only accepted way to reset an UltraFloat cache. Each cache is
		/// rebuilt on its next access.
		/// </summary>
		internal void ClearCache ()
		{
			_UnblendedColorCache = null;
			_Intensity.Cache = null;
			_Blend.Cache = null;
		}
		
		
		
		[SerializeField]
		UltraFloat _Intensity = new UltraFloat ();
		
		public UltraFloat Intensity {
			get {
				return _Intensity;
			}
			set {
				if (_Intensity != value) {
					_Intensity = value;
					Changed ();
				}
			}
		}

		[SerializeField]
		Color _BaseColor = Color.white;

		public Color BaseColor {
			get {
				return _BaseColor;
			}
			set {
				if (_BaseColor != value) {
					_BaseColor = value;
					Changed ();
				}
			}
		}

		
		/// <summary>
		/// Uses the same rule as UltraFloat's evaluation, but on coordinates this layer has already
		/// mapped. That way Intensity's own mapper, by default this layer's mapper, is not applied
		/// a second time as Intensity.Evaluate would do.
		/// </summary>
		private float EvaluateIntensityMappedCoordinates (params float[] dimensions)
		{
			if (Intensity.UseCurve && dimensions.Length > 0)
				return Intensity.Curve.Evaluate (dimensions [0]) * Intensity.Multiplier;
			
			return Intensity.Multiplier;
		}

		private void ApplyMapping (float[] coordinates)
		{
			if (UseMapping)
				CoordinateMapper.ApplyMapping (coordinates);
		}
		
		internal float[] GetMappped (float[] coordinates)
		{
			float[] mapped = (float[])coordinates.Clone ();
			
			ApplyMapping (mapped);
			
			return mapped;
		}

		/// <summary>
		/// Reading CoordinateMapper here creates the mapper if it doesn't exist yet.
		/// </summary>
		public bool IsMappingLinear {
			get {
				if (!UseMapping)
					return true;
				
				return CoordinateMapper.IsMappingLinear;
			}
		}

		[SerializeField]
		EValueBlendMath _BlendMode;

		public EValueBlendMath BlendMode {
			get {
				return _BlendMode;
			}
			set {
				if (_BlendMode != value) {
					_BlendMode = value;
					Changed ();
				}
			}
		}

		/// <summary>
		/// Copies every channel except the target one back from colorToBlendWith, so a blend only
		/// alters the channel the greyscale was moved into. For example, MoveGreyscaleToRed
		/// restores g, b and a. None changes nothing.
		/// </summary>
		internal static void ApplyChannelAlterationPreBlend (ref Color color, 
		                                                     ref Color colorToBlendWith, 
		                                                     EColorChannelOutputMethods channelAlteration)
		{
			switch (channelAlteration) {
			case EColorChannelOutputMethods.MoveGreyscaleToAlpha:
				color.r = colorToBlendWith.r;
				color.g = colorToBlendWith.g;
				color.b = colorToBlendWith.b;
				break;
			case EColorChannelOutputMethods.MoveGreyscaleToRed:
				color.a = colorToBlendWith.a;
				color.g = colorToBlendWith.g;
				color.b = colorToBlendWith.b;
				break;
			case EColorChannelOutputMethods.MoveGreyscaleToGreen:
				color.r = colorToBlendWith.r;
				color.a = colorToBlendWith.a;
				color.b = colorToBlendWith.b;
				break;
			case EColorChannelOutputMethods.MoveGreyscaleToBlue:
				color.r = colorToBlendWith.r;
				color.g = colorToBlendWith.g;
				color.a = colorToBlendWith.a;
				break;
			}
		}

		/// <summary>
		/// Writes the color's greyscale into the target channel using Unity's luminance weights and
		/// leaves the other channels as they are. For example, MoveGreyscaleToAlpha turns (1,0,0,1)
		/// into (1,0,0,0.299).
		/// </summary>
		internal static void ApplyChannelAlterationToUnblended (ref Color color, EColorChannelOutputMethods channelAlteration)
		{
			bool GreyscaleOutput = false;
			
			switch (channelAlteration) {
			case EColorChannelOutputMethods.MoveGreyscaleToAlpha:
				color.a = color.grayscale;
				if (GreyscaleOutput) {
					color.r = color.a;
					color.g = color.a;
					color.b = color.a;
				}
				break;
			case EColorChannelOutputMethods.MoveGreyscaleToRed:
				color.r = color.grayscale;
				if (GreyscaleOutput) {
					color.a = color.r;
					color.g = color.r;
					color.b = color.r;
				}
				break;
			case EColorChannelOutputMethods.MoveGreyscaleToGreen:
				color.g = color.grayscale;
				if (GreyscaleOutput) {
					color.r = color.g;
					color.a = color.g;
					color.b = color.g;
				}
				break;
			case EColorChannelOutputMethods.MoveGreyscaleToBlue:
				color.b = color.grayscale;
				if (GreyscaleOutput) {
					color.r = color.b;
					color.g = color.b;
					color.a = color.b;
				}
				break;
			}
		}

		/// <summary>
		/// Fills a span between two already mapped endpoints. With no Value it uses BaseColor
		/// throughout; otherwise it runs the Value's own segment fill, then applies channel
		/// alteration to each element.
		/// </summary>
		private void FillColorSpanDimension0UnblendedColor (Color[] values, int startIndex, int numValues, float[] startCoordiante, float[] endCoordiante)

		{
			if (!Value) {
				for (int i = startIndex; i < startIndex + numValues; i++)
					values [i] = BaseColor;
				
				
				
			} else {
				
				Value.FillLineSegmentWithoutPostProcess<Color> (values, startIndex, numValues, startCoordiante, endCoordiante);

				
				if (ChannelAlteration != EColorChannelOutputMethods.None)
					for (int i = startIndex; i < startIndex + numValues; i++)
						ApplyChannelAlterationToUnblended (ref values [i], ChannelAlteration);
			}
		}

		private Color GetUnblendedColorMappedCoordinates (float[] coordinates)
		{
			Color color;

			if (!Value)
				color = BaseColor;
			else
				color = Value.GetColor (coordinates);


			ApplyChannelAlterationToUnblended (ref color, ChannelAlteration);
		
			return color;
		}

		/// <summary>
		/// Maps once and uses the same mapped coordinates for the source color and the intensity
		/// weight. Value.InterpolateForColor then combines them with inputColor under BlendMode.
		/// </summary>
		public Color EvaluateForColor (Color inputColor, params float[] coordinates)
		{
			float[] mapped = GetMappped (coordinates);
			return Value.InterpolateForColor (inputColor, 
			                                   GetUnblendedColorMappedCoordinates (mapped),
			                                   EvaluateIntensityMappedCoordinates (mapped) 
			                                   , BlendMode					
			                                   );
		}

		public float EvaluateIntensity (params float[] coordinates)
		{
			return EvaluateIntensityMappedCoordinates (GetMappped (coordinates));
		}

		/// <summary>
		/// Clears all watches and watches the current Value. It then widens the mapper to at least
		/// the Value's dimension count, so a 1D mapper with a 2D Value becomes 2D. Finally it
		/// restores the mapper watch and the owner links.
		/// </summary>
		internal void Bind ()
		{
			
			DependantMonitor.UnwatchAll ();

			
			if (Value) {
				DependantMonitor.Watch (Value);
				
				
				if (Value && _CoordinateMapper != null)
					_CoordinateMapper.NumDimensions = Math.Max (_CoordinateMapper.NumDimensions, Value.NumDimensions);
			}
			
			SetupCoordinateMapper ();
		}
		



		bool _BindNeeded = true;

		/// <summary>
		/// A major-change tag forces a rebind, and a bind left pending by a new reference also runs
		/// here. Caches are dropped on every call before listeners are notified, so later reads
		/// rebuild them.
		/// </summary>
		protected override void Changed (object argument)
		{
			if (ChangeNotifier.IsArgumentContainsProperty (argument, PropertyMajorChange)) {
				Debug.Log ("Major change detected in " + this);
				_BindNeeded = true;
			}
			
			if (_BindNeeded) {
				Bind ();
				_BindNeeded = false;
			}
			
			ClearCache ();
			
			base.Changed (argument);
		}



		[SerializeField]
		UltraFloat _Blend = new UltraFloat ();
		public UltraFloat Blend {
			get {
				return _Blend;
			}
		}
		
		public float BlendMultiplier {
			get {
				return _Blend.Multiplier;
			}
			set {
				Blend.Multiplier = value;
			}
		}



		[SerializeField]
		EColorChannelOutputMethods _ChannelMapping;

		public EColorChannelOutputMethods ChannelAlteration {
			get {
				return _ChannelMapping;
			}
			set {
				if (_ChannelMapping != value) {
					_ChannelMapping = value;
					Changed ();
				}
			}
		}


		[SerializeField]
		ColorFilter _ColorFilter;
		
		[SerializeField]
		bool _UsingColorFilter;

		public ColorFilter ColorFilter {
			get {
				if (!_UsingColorFilter)
					return null;
				return _ColorFilter;
			}
			// Assigning null only turns the filter off; the stored filter is kept and no change is
			// announced. A different non-null filter is stored, enabled and announced. When no
			// filter is stored, assigning null does nothing.
			set {

				if (_ColorFilter != value) {
					if (value == null)
						_UsingColorFilter = false;
					else {
						_ColorFilter = value;
						_UsingColorFilter = true;
						Changed ();
					}
					return;
				}


			}
		}


		[SerializeField]
		bool _Enabled = true;

		public bool Enabled {
			get {
				return _Enabled;
			}
			set {
				if (_Enabled != value) {
					_Enabled = value;
					Changed ();
				}
			}
		}

		/// <summary>
		/// Enabled and BlendMultiplier already hold these values, so their setters raise no change
		/// here. Intensity edits notify the base class with no tag, and Blend edits with the blend
		/// tag; both bypass this class's override. Major changes from either go through
		/// ForceMajorChange.
		/// </summary>
		public ValueLayer ()
		{
			Enabled = true;
			BlendMultiplier = 1;


			Intensity.Changed = delegate(string property) {
			if (property.Contains (ChangeNotifier.PropertyMajorChange)) {
				ForceMajorChange();
			} else {
			IntensityChanged();
			}
			};
			
			Blend.Changed = delegate(string property) {
			if (property.Contains (ChangeNotifier.PropertyMajorChange)) {
				ForceMajorChange();
			} else {
			base.Changed(PropertyChangeBlend);
			}
			};
		}

		private void IntensityChanged ()
		{
			base.Changed (null);
		}

		/// <summary>
		/// Writes the layer's output into TargetImage row by row, bottom row first as SetPixels
		/// expects. Each pixel starts from the blend mode's default color, and its alpha is forced
		/// to 1.
		/// </summary>
		public void UpdateTargetImage (Texture2D TargetImage)
		{
			if (!TargetImage) {
				Debug.LogWarning ("Dead Texture");
				return;
			}

		
			try {

		
				float w = TargetImage.width;
				float h = TargetImage.height;

				Color[] ColorArray = new Color[TargetImage.height * TargetImage.width];

				int[] imageDims = new int[2] { TargetImage.width, TargetImage.height };
				int[] coordTemp = new int[2];

				Color c = Value.DefaultStartingColor (BlendMode);
				Vector2 coordinates = new Vector2 ();
				int iCol = 0;
				
				int xDim = TargetImage.width;
				int[] xDimIndices = null;

				
				for (int y = 0; y < TargetImage.height; y++) {
					
					
					if (UnblendedColorCache != null) {
						
						coordTemp [1] = y;
						for (int x = 0; x < xDim; x++) {
							ColorArray [iCol + x] = c;
						}
						
						
						
						Color[] unblendedColors = UnblendedColorCache.CachedData;
						
						// Each pixel's cache element index is computed once per row. Because xDim
						// equals the image width, coordTemp[0] works out to x, up to float
						// rounding.
						xDimIndices = new int[xDim];
						for (int x = 0; x < xDim; x++) {
							coordTemp [0] = (int)((x / (float)xDim) * imageDims [0]);
							xDimIndices [x] = Mathf.Max (_CacheDimensionSizes.Length-1, UnblendedColorCache.GetElementIndex (coordTemp));
						}
					
						
						
						// Null when Intensity has no curve, in which case Multiplier is used for
						// every pixel. Otherwise the same element index fits, because Intensity's
						// cache was given this layer's dimension sizes.
						float[] IntensityData = Intensity.UsefulCachedData;
						
						float constIntensity = Intensity.Multiplier;
						
						for (int x = 0; x < xDim; x++) {
							if (IntensityData != null) {
								constIntensity = IntensityData [xDimIndices [x]];
							}							
							ColorArray [iCol] = Value.InterpolateForColor (ColorArray [iCol], unblendedColors [xDimIndices [x]], constIntensity, BlendMode);
							ColorArray [iCol].a = 1;				
							iCol++;
						}
						
					} else {
						for (int x = 0; x < TargetImage.width; x++) {							
							
							// Normalized coordinates run from 0 up to just under 1. For example, a
							// width of 4 gives 0, 0.25, 0.5 and 0.75.
							coordinates.x = x / w;
							coordinates.y = y / h;

							Color fromBase = (EvaluateForColor (c, new float[]{coordinates.x, coordinates.y}));
							fromBase.a = 1;
							ColorArray [iCol] = fromBase;
							iCol++; 
						}
					}
					
					
				}
				
		
				

				TargetImage.SetPixels (ColorArray);
				TargetImage.Apply ();
			} catch (Exception ex) {
				Debug.LogWarning ("Exception caught " + ex);
				throw (ex);
			}
		}		
	}



}
