/*
 * Holds a serializable scalar that is either a constant Multiplier or a curve sampled at the first
 * mapped coordinate and scaled by Multiplier. Evaluate copies the coordinates, runs them through
 * CoordinateMapper when UseMapping is on, then samples. Each setter that alters the result calls
 * InternalChanged, which invalidates the lazily built value cache and passes a property tag to the
 * Changed delegate. Structural edits send the major-change tag, while Multiplier and Curve edits
 * send PropertyValueChange. CacheDimensionSizes must be assigned before Cache is read, because the
 * Cache getter loops over that array.
 */
using System;
using System.Linq;
using UnityEngine;

using UnityEngine.Serialization;


namespace LandaVel
{
	[Serializable]
	public class UltraFloat
	{
		[SerializeField]
		bool _UseCurve;

		[SerializeField]
		AnimationCurve _Curve;

		/// <summary>
		/// Serialized form of the last assigned curve. The Curve setter compares against it to tell
		/// a genuinely different curve from an equal one assigned again.
		/// </summary>
		string LastSerializedCurve;

		
		public bool NormalizeCurveBounds = true;
		
		[SerializeField]
		bool _UseMapping = true;
		public bool UseMapping { 
			get {
				return _UseMapping;
			} set {
				if (_UseMapping != value) {
					_UseMapping = value;
					InternalChanged (ChangeNotifier.PropertyMajorChange);
				}
			}
		}
		
		
		[SerializeField]
		CoordinateMapper _InternalCoordinateMapper;
		internal CoordinateMapper OwnerCoordinateMapper;
		/// <summary>
		/// With InheritMapping on, this returns the owner's mapper as it stands, which is null
		/// until an owner assigns it. Otherwise a private mapper is made on first use and watched,
		/// so edits to it surface as a major change of this float.
		/// </summary>
		public CoordinateMapper CoordinateMapper {
			get {
				if (InheritMapping)
					return OwnerCoordinateMapper;
				if (_InternalCoordinateMapper == null) {
					_InternalCoordinateMapper = new CoordinateMapper ();
					DependantMonitor.Watch (_InternalCoordinateMapper);
				}
				return _InternalCoordinateMapper;
			}
		}

		
		
		
		
		[SerializeField]
		bool _InheritMapping = true;
		public bool InheritMapping {
			get {
				return _InheritMapping;
			}
			set {
				if (_InheritMapping != value) {
					_InheritMapping = value;
					InternalChanged (ChangeNotifier.PropertyMajorChange);
				}
			}
		}

		PropertyChangedMonitor _DependantMonitor;
		/// <summary>
		/// Built on first use with one delegate that turns any watched change into a major change
		/// of this float.
		/// </summary>
		protected PropertyChangedMonitor DependantMonitor {
			get {
				if (_DependantMonitor == null) {
					_DependantMonitor = new PropertyChangedMonitor ();
					DependantMonitor.ChangeDelegates.Add (delegate(object o) {
						InternalChanged (ChangeNotifier.PropertyMajorChange);
					});
				}
				return _DependantMonitor;
			}
		}
		

		
		
		public static string PropertyValueChange = "_FloatValue_";
		
		
		[SerializeField]
		float _Multiplier = 1;
		public float Multiplier { 
			get {
				return _Multiplier;
			}
			set {
				if (_Multiplier != value) {
					_Multiplier = value;
					InternalChanged (PropertyValueChange);
				}
			}
		}
		
		public bool UseCurve {
			get {
				return _UseCurve;
			}
			set {
				if (_UseCurve != value) {
					_UseCurve = value;
					if (_UseCurve) {
						Debug.Log ("Assuring Curve");
						AssureCurve ();
					}
					InternalChanged (ChangeNotifier.PropertyMajorChange);
				}
			}
		}

		public int NumEffectiveDimensions {
			get {
				int nDims = 0;
				
				if (UseCurve)
					nDims = Math.Max (nDims, 1);
				
				
				return nDims;
			}
		}
		

		/// <summary>
		/// Makes sure a curve exists with at least two keys, defaulting to (0,0) and (1,1). With
		/// NormalizeCurveBounds on, the first key is moved to time 0 and the last to time 1. For
		/// example, keys at 0.2 and 0.8 become 0 and 1, and a lone key ends up at time 1.
		/// </summary>
		void AssureCurve ()
		{
			if (_Curve == null) {
				_Curve = new AnimationCurve ();
				Debug.Log ("Creating curve");
			}

			if (_Curve.keys.Length == 0) {
				_Curve.AddKey (0, 0);
				_Curve.AddKey (1, 1);
			}

			if (NormalizeCurveBounds) {
				Keyframe[] keys = _Curve.keys;
				keys [0].time = 0;
				keys [keys.Length - 1].time = 1;
				_Curve.keys = keys;
			}

		}
		
		public AnimationCurve Curve {
			get {
				AssureCurve ();
				return _Curve;
			}
			set {

				string srldCrv;
				if (value == null) 
					srldCrv = null;
				else
					srldCrv = Global.SerializeToString (value);

				if (_Curve != null && value != null && !Global.IsEqual (srldCrv, LastSerializedCurve))
					_Curve = null; //Kind of a hack, but I'm doing it because if a serialized curve is completely different, it probably should just be set, rather than tweaking the old curve to not be recognized recognized as the same.
				LastSerializedCurve = srldCrv;

				// When _Curve was dropped above, any non-null value counts as new and is stored
				// and announced. Passing the very instance already held changes nothing.
				if (_Curve != value) {

					_Curve = value;
					if (UseCurve)
						AssureCurve ();
					InternalChanged (PropertyValueChange);

				}
			}
		}



		public delegate void DChangedDelegate (string properties);

		public DChangedDelegate Changed;




		int[] _CacheDimensionSizes;
		
		internal int[] CacheDimensionSizes {
			get {
				return _CacheDimensionSizes;
			}
			set {
				_CacheDimensionSizes = value;
				_Cache = null;
			}
		}
		
		void InternalChanged (string properties)
		{
			if (_Cache != null)
				_Cache.InvalidateCachedData ();

			if (Changed != null)
				Changed (properties);
		}
		
		public bool IsUniformValue {
			get {
				if (UseCurve)
					return false;
				return true;
			}
		}
		
		
		MultiDimensionalValueCache<float> _Cache;
		
		/// <summary>
		/// Created on demand with its per-point delegate calling Evaluate. Dimension sizes are
		/// reapplied on every read.
		/// </summary>
		public MultiDimensionalValueCache<float> Cache {
			get {
				if (_Cache == null) {
					_Cache = new MultiDimensionalValueCache<float> ();

					_Cache.GetValueDelegate = delegate(float[] coordinates) {
					return Evaluate(coordinates);
					};
					

				}

				for (int i = 0; i < _CacheDimensionSizes.Length; i++)
					_Cache.SetDimensionSize (i, _CacheDimensionSizes [i]);


				return _Cache;
			}
			set {
				if (value == null)
					_Cache = null;
				else
					Debug.LogError ("The cache is created manually upon request, you can/should not create it manually.  Setting cache should only be done to clear it.");
			}
		}
		
		/// <summary>
		/// Null when no curve is used, because the value is then the same everywhere;
		/// UpdateTargetImage reads Multiplier in that case.
		/// </summary>
		public float[] UsefulCachedData {
			get {
				if (IsUniformValue) {
					return null;

				}
				
				return Cache.CachedData;
			}
		}

		private float EvaluateFloatMappedCoordinates (params float[] dimensions)
		{
			if (UseCurve && dimensions.Length > 0)
				return Curve.Evaluate (dimensions [0]) * Multiplier;

			return Multiplier;
		}
		
		/// <summary>
		/// Samples the curve at the first mapped coordinate only. For example, a curve value of 0.5
		/// with Multiplier 2 gives 1. Without a curve, or with no coordinates, Multiplier alone is
		/// returned.
		/// </summary>
		private float EvaluateMappedCoordinates (params float[] dimensions)
		{
				if (UseCurve && dimensions.Length > 0)
					return Curve.Evaluate (dimensions [0]) * Multiplier;
				
				return Multiplier;
		}
		



		// coordinates[0] = x
		// coordinates[1] = y
		// world coordinates...
		// coordinates[2] = z... 
		// coordinates[x] in general, is a dimension the value is expected to have...
		public float Evaluate (params float[] coordinates)
		{
			return EvaluateMappedCoordinates (GetMappped(coordinates));
		}
		

		private void ApplyMapping (float[] coordinates)
		{
			if (UseMapping)
				CoordinateMapper.ApplyMapping (coordinates);
		}
		/// <summary>
		/// Works on a copy because the mapper is handed the array to change, which leaves the
		/// caller's coordinates intact.
		/// </summary>
		internal float[] GetMappped (float[] coordinates)
		{
			float[] mapped = (float[])coordinates.Clone ();
		
			ApplyMapping (mapped);
		
			return mapped;
		}
	}
}
