/*
 * Color source stored as an asset: by default it yields one base color everywhere, and subclasses
 * override `GetColor` to sample coordinates. It renders into the textures in `MapToTextures`: a 2D
 * texture is filled row by row from a cached grid of colors, and a cubemap is sampled directly per
 * face. `Changed` is the central invalidation path. It flags every texture for update, raises
 * `PropertyChanged`, drops the color cache, and queues a self-removing update delegate that
 * redraws flagged textures. In the editor it also binds dependencies and records undo. Enabled
 * specialty color functions post-process each freshly filled cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using LandaVel;
using Object = UnityEngine.Object;
using System.ComponentModel;

public class Value : ScriptableObject, INotifyPropertyChanged
{

    public event PropertyChangedEventHandler PropertyChanged;

    [SerializeField] private Color _BaseColor = Color.white;


    /// <summary>
    /// Assigning a different color runs the full `Changed` path; assigning the same color does
    /// nothing.
    /// </summary>
    public Color BaseColor
    {
        get { return _BaseColor; }
        set
        {
            if (_BaseColor != value)
            {
                _BaseColor = value;
                Changed();
            }
        }
    }

    public override string ToString()
    {
        return name + " <" + GetType().Name + ">";
    }

    Global.DelegateUpdateStatic _UpdateDelegate = null;
    /// <summary>
    /// Created once and cached, so the same instance is found by Contains, added and later removed.
    /// When it runs, it redraws flagged textures and then takes itself off the static update list,
    /// so it fires once per queueing.
    /// </summary>
    Global.DelegateUpdateStatic UpdateDelegate
    {
        get
        {
            if (_UpdateDelegate == null)
                _UpdateDelegate = delegate
                                    {
                                        AssureUpdatedMapToTextures();
                                        Global.DelegatesUpdateStatic.Remove(UpdateDelegate);
                                    };
            return _UpdateDelegate;
        }
    }

    [SerializeField]
    protected int _NumDimensions = 0;
    public int NumDimensions
    {
        get
        {
            return _NumDimensions;
        }
    }

    [Serializable]
    public class MapToTexture
    {
        /// <summary>
        /// Chooses how cubemap directions become `GetColor` coordinates: raw 3D direction or two
        /// wrapped angles.
        /// </summary>
        public ECubeMappingType CubeMappingType;

        [SerializeField]
        private Texture _TargetTexture;
        /// <summary> When set to true, triggers an update of the target Texture
        /// when the next call to AssureUpdatedMapToTextures() is performed. </summary>
        internal bool UpdateNeeded = false;

        [SerializeField]
        private int _Width = 32;
        [SerializeField]
        private int _Height = 2;

        #region properties
        public Texture TargetTexture
        {
            get { return _TargetTexture; }
            // A newly assigned texture can only grow the stored width and height to its own size,
            // never shrink them; assigning null leaves them unchanged.
            set
            {
                if (value != _TargetTexture)
                {
                    _TargetTexture = value;
                    if (_TargetTexture)
                    {
                        Width = Mathf.Max(Width, _TargetTexture.width);
                        Height = Mathf.Max(Height, _TargetTexture.height);
                    }
                }
            }
        }

        public int Width
        {
            get { return _Width; }
            set
            {
                if (_Width != value)
                {
                    _Width = value;
                    UpdateNeeded = true;
                }
            }
        }

        public int Height
        {
            get { return _Height; }
            set
            {
                if (_Height != value)
                {
                    // Heights below 2 are raised to 2, so setting 1 stores 2.
                    _Height = Math.Max(value, 2);
                    UpdateNeeded = true;
                }
            }
        }

        #endregion

        #region constructor

        public MapToTexture()
        {
        }
        #endregion

        /// <summary>
        /// Returns the flag and clears it in one step, so a pending update is reported only once.
        /// </summary>
        internal bool PopUpdateNeeded()
        {
            if (UpdateNeeded)
            {
                UpdateNeeded = false;
                return true;
            }
            else
                return false;
        }

        public void CreateTexture2D()
        {
            // Creates an RGB texture without mipmaps at the current size; the `TargetTexture`
            // setter then keeps Width and Height at least that size.
            TargetTexture = new Texture2D(Width, Height, TextureFormat.RGB24, false);
            TargetTexture.filterMode = FilterMode.Bilinear;
            TargetTexture.wrapMode = TextureWrapMode.Clamp;
        }

        public void CreateTextureCube()
        {
            // A cubemap has a single edge length, so only Width is used.
            TargetTexture = new Cubemap(Width, TextureFormat.RGB24, false);
            TargetTexture.filterMode = FilterMode.Bilinear;
            TargetTexture.wrapMode = TextureWrapMode.Clamp;
        }

        public enum ECubeMappingType
        {
            Default,
            Wrap
        }
    }

    [SerializeField]
    public List<MapToTexture> MapToTextures = new List<MapToTexture>();

    private MultiDimensionalValueCache<Color> _ColorCache = null;
    /// <summary>
    /// Built lazily and wired to this object. Cells are sampled through `GetColor` via
    /// `FillLineSegmentWithoutPostProcess`, and once the whole grid is filled the enabled specialty
    /// functions process the cached array.
    /// </summary>
    public MultiDimensionalValueCache<Color> ColorCache
    {
        get
        {
            if(_ColorCache == null)
            {
                _ColorCache = new MultiDimensionalValueCache<Color>();
                _ColorCache.GetValueDelegate = (float[] coordinates) => GetColor(coordinates);
                _ColorCache.GetValueLineSegmentNoPostProcessDelegate = delegate(Color[] values, int startIndex, int numValues, float[] startCoordiante, float[] endCoordiante)
                {
                    FillLineSegmentWithoutPostProcess<Color>(values, startIndex, numValues, startCoordiante, endCoordiante);
                };
                _ColorCache.CacheFilledDelegate = () =>
                {

                    // At this point the backing array is already allocated, so reading
                    // `CachedData` returns it without starting another refill.
                    PostProcessColor(_ColorCache.CachedData);
                };
            }
            return _ColorCache;
        }
    }

    private void ClearCache()
    {
        // Dropping the whole cache also discards its dimension sizes; the next access creates a
        // fresh cache that must be sized again by `PrepareCache`.
        _ColorCache = null;
    }

    protected virtual bool IsGenerator
    {
        get
        {
            return false;
        }
    }

    protected virtual bool IsFilter
    {
        get
        {
            return false;
        }
    }

    public virtual bool IsErrorDetected { get { return false; } }

    public void Changed()
    {

        // Editor-only steps: making sure dependency bindings exist, recording undo, and
        // registering a handler that redraws textures when the editor reports "BeginIdle".
        if (Application.isEditor)
        {

            AssureBindDependancies();

            // undo
            LandaVel.Edit.ChangedAutoUndo(this);

            // flag the Images to be updated
            // The Images are updated when the editor begins idling.

            Edit.EventDelegate InnerEventDelegate = delegate(string eventName, object target)
            {
                if (Global.IsEqual(eventName, "BeginIdle"))
                {
                    AssureUpdatedMapToTextures();
                }
            };
            if (!Edit.EditorEventDelegates.Contains(InnerEventDelegate))
                Edit.EditorEventDelegates.Add(InnerEventDelegate);

        }
        // Every target is marked, so the next `AssureUpdatedMapToTextures` redraws all of them.
        foreach (var mt in MapToTextures)
            mt.UpdateNeeded = true;

        // INotifyPropertyChanged
        if (PropertyChanged != null)
            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Generic"));

        // Queues the one-shot update delegate only if it is not already pending, so repeated
        // changes before the next update cause one redraw.
        if (!Global.DelegatesUpdateStatic.Contains(UpdateDelegate))
            Global.DelegatesUpdateStatic.Add(UpdateDelegate);

        ClearCache();

        bool isAlphaCurrentlyAltered = false;
        foreach (var scf in this.SpecialtyColorFunctions)
        {
            if (scf.IsAlphaDirectlyAltered)
                isAlphaCurrentlyAltered = true;
        }

    }

    [SerializeField]
    private int _ChangeCount;
    [System.NonSerialized]
    public bool AlphaUsedInSpecialtyColorFunction = false;
    public virtual int ChangeCount { get { return _ChangeCount; } }







    // ***** SpecialtyColorFunction support 

    [SerializeField]
    public List<SpecialtyColorFunction> SpecialtyColorFunctions = new List<SpecialtyColorFunction>();

    /// <summary>
    /// Builds a new list on each access, holding only the functions whose Enabled flag is set, in
    /// their stored order.
    /// </summary>
    public List<SpecialtyColorFunction> EnabledSpecialtyColorFunctions
    {
        get
        {
            List<SpecialtyColorFunction> enabledColorFuncs = new List<SpecialtyColorFunction>();
            foreach (SpecialtyColorFunction scf in SpecialtyColorFunctions)
                if (scf.Enabled)
                    enabledColorFuncs.Add(scf);
            return enabledColorFuncs;
        }
    }


    /// <summary>
    /// Base behaviour ignores the coordinates and returns `BaseColor`.
    /// </summary>
    public virtual Color GetColor(params float[] coordinate) { return BaseColor; }

    /// <summary>
    /// Same sampling as the cache's default filler, lerp factors 0, 1/n, …, (n-1)/n, but through
    /// `Get&lt;T&gt;` so subclasses can override how a whole segment is produced.
    /// </summary>
    public virtual void FillLineSegmentWithoutPostProcess<T>(T[] values, int startIndex, int numValues, float[] startCoordiante, float[] endCoordiante)
    {

        float[] interpolatedCoordinates = new float[startCoordiante.Length];
        float lerpStepSize = 1f / numValues;
        int index = startIndex;
        for (int step = 0; step < numValues; step++)
        {
            float lerp = step * lerpStepSize;
            for (int d = 0; d < interpolatedCoordinates.Length; d++)
            {
                interpolatedCoordinates[d] = Mathf.Lerp(startCoordiante[d], endCoordiante[d], lerp);
            }
            values[index] = Get<T>(interpolatedCoordinates);
            ++index;
        }
    }

    /// <summary>
    /// Single-color form: wraps the color in a one-element array, runs the array version, and
    /// copies the result back.
    /// </summary>
    protected void PostProcessColor(ref Color c)
    {
        Color[] passInColors = new Color[] { c };
        PostProcessColor(passInColors);
        c = passInColors[0];
    }

    static bool GlobalAssureDependenciesDone = false;

    protected void PostProcessColor(Color[] colors)
    {
        // Two independent copies plus the original array are handed to each function. The first
        // and last enabled functions are flagged so a chain can set up and finish; with one
        // enabled function it is both first and last.
        Color[] oldColors = (Color[])colors.Clone();
        Color[] newColors = (Color[])colors.Clone();

        // run all the ColorFuncs that are enabled successively
        for (int i = 0; i < EnabledSpecialtyColorFunctions.Count; i++)
        {
            SpecialtyColorFunction scf = EnabledSpecialtyColorFunctions[i];
            scf.IsFirst = (i == 0);
            scf.IsLast = (i == EnabledSpecialtyColorFunctions.Count - 1);
            scf.Process(oldColors, ref newColors, colors);
        }

    }

    public T Get<T>(params float[] coordinates)
    {
        // Only Color is supported; any other T logs an error and returns default(T).
        if (typeof(T) == typeof(Color))
        {
            return (T)(object)GetColor(coordinates);
        }
        Debug.LogError("Unhandled cache type");
        return default(T);
    }


    void OnInspectorGUI()
    {
        AssureBindDependancies();
    }

    internal void AssureBindDependancies()
    {
        // A static flag makes the first call in the process walk every `Value`, including assets,
        // and bind each one; later calls bind only this object.
        if (!GlobalAssureDependenciesDone)
        {
            Debug.Log("AssureBindDependancies() for all");
            GlobalAssureDependenciesDone = true;
            foreach (Value v in Value.FindObjectsOfTypeIncludingAssets(typeof(Value)))
            {
                Debug.Log("Initial AssureBindDependancies() called for " + v);
                v.AssureBindDependancies();
            }
        }

        // A missing monitor is the sign that this object has not been bound yet.
        if (PropertyMonitor == null)
        {
            BindDependancies();
        }
    }

    protected PropertyChangedMonitor PropertyMonitor;

    /// <summary>
    /// The monitor forwards any change it hears to `Changed`; a change flagged as major is also
    /// logged first.
    /// </summary>
    internal virtual void BindDependancies()
    {
        if (PropertyMonitor == null)
        {
            PropertyMonitor = new PropertyChangedMonitor();
            PropertyMonitor.ChangeDelegates.Add((object arg) =>
            {
                if (ChangeNotifier.IsArgumentContainsProperty(arg, ChangeNotifier.PropertyMajorChange))
                {
                    Debug.Log("Major change detected in " + this);
                }
                Changed();
            });
        }
    }
    #region Color blending functions

    /// <summary>
    /// Starting color for a blend chain: Add and Subtract start from clear, ClampLower, Max and
    /// None from black, and every other mode from white.
    /// </summary>
    public static Color DefaultStartingColor(EValueBlendMath mode)
    {
        Color previousColor = Color.white;
        switch (mode)
        {
            case EValueBlendMath.Subtract:
            case EValueBlendMath.Add:
                previousColor = Color.clear;
                break;
            case EValueBlendMath.ClampLower:
                previousColor = Color.black;
                break;
            case EValueBlendMath.Max:
            case EValueBlendMath.None:
                previousColor = Color.black;
                break;
        }

        return previousColor;
    }

    /// <summary>
    /// Blends b, scaled by lerp, into a according to mode; a mode without a case returns a
    /// unchanged.
    /// </summary>
    public static Color InterpolateForColor(Color a, Color b, float lerp, EValueBlendMath mode)
    {
        Color result = a;
        switch (mode)
        {
            case EValueBlendMath.None:
                // Ignores a: with lerp 0.5 and b white the result is half-intensity white, alpha
                // included.
                result = (b * lerp);
                break;
            case EValueBlendMath.Mix:
                // Lerp is clamped to [0,1]. Example: a (1,0,0,1), b (0,0,1,1), lerp 0.25 gives
                // (0.75,0,0.25,1).
                float clampedLerp = Mathf.Clamp01(lerp);
                result = result * (1f - clampedLerp) + b * clampedLerp;
                break;
            case EValueBlendMath.Add:
                result += b * lerp;
                break;
        
            case EValueBlendMath.Modulate:
                result *= b * lerp;
                break;

            case EValueBlendMath.Intensity:
                // Divides a by its grayscale to normalize its brightness, with 0.001 as the floor
                // against division by zero, then multiplies by b*lerp.
                float intensityDenominator = Mathf.Max(0.001f, result.grayscale);
                result /= intensityDenominator;
                result *= b * lerp;
                break;

            case EValueBlendMath.Saturation:
                float grayScaleResult = result.grayscale;
                // b is not used here. Lerp 0 gives a fully gray version of a, and lerp 1 returns a
                // unchanged.
                result = Color.white * grayScaleResult * (1 - lerp) + result * lerp;
                break;
            case EValueBlendMath.Max:
                // Max and Min compare brightness by grayscale only and replace the whole color,
                // not each channel.
                if (b.grayscale * lerp > result.grayscale)
                {
                    result = b * lerp;
                }
                break;
            case EValueBlendMath.Colorize:
                {
                    // Fades a out by lerp and adds b's hue, normalized by b's grayscale, scaled to
                    // a's original brightness.
                    float gray = result.grayscale;
                    result = result * (1f - lerp);
                    result += (b / b.grayscale) * lerp * gray;
                }
                break;
            case EValueBlendMath.Subtract:
                result = result - (b * lerp);
                break;

            case EValueBlendMath.ClampLower:
                // Per-channel floor: each channel becomes at least b's channel times lerp.
                result.r = Mathf.Max(a.r, b.r * lerp);
                result.g = Mathf.Max(a.g, b.g * lerp);
                result.b = Mathf.Max(a.b, b.b * lerp);
                result.a = Mathf.Max(a.a, b.a * lerp);
                break;

            case EValueBlendMath.ClampUpper:
                // Per-channel ceiling: each channel becomes at most b's channel times lerp.
                result.r = Mathf.Min(a.r, b.r * lerp);
                result.g = Mathf.Min(a.g, b.g * lerp);
                result.b = Mathf.Min(a.b, b.b * lerp);
                result.a = Mathf.Min(a.a, b.a * lerp);
                break;

            case EValueBlendMath.Min:
                if (b.grayscale * lerp < result.grayscale)
                {
                    result = b * lerp;
                }
                break;
        }
        return result;
    }

    #endregion

    public void AssureUpdatedMapToTextures()
    {
        foreach (MapToTexture map in MapToTextures)
        {
            // `PopUpdateNeeded` is evaluated last, so the flag is consumed only for maps that have
            // a target texture; maps without one keep it pending.
            if (map != null && map.TargetTexture && map.PopUpdateNeeded())
            {
                UpdateTargetImage(map);
                LandaVel.Edit.Changed(map.TargetTexture, false);
            }
        }
    }

    /// <summary>
    /// Only Color caches are sized. Each entry of dimensionSizes becomes that dimension's size, and
    /// the cache is invalidated only when a size actually changes.
    /// </summary>
    protected virtual void PrepareCache(System.Type cacheType, int[] dimensionSizes)
    {
        if (cacheType == typeof(Color))
        {
            for (int i = 0; i < dimensionSizes.Length; i++)
                ColorCache.SetDimensionSize(i, dimensionSizes[i]);
        }
    }

    void UpdateTargetImage2D(Texture2D TargetImage)
    {
        float xNormalizer = TargetImage.width;
        float yNormalizer = TargetImage.height;
        Color[] colors = new Color[TargetImage.height * TargetImage.width];

        // Dimension 0 is the x axis and dimension 1 the y axis. That matches both the cache layout
        // and the width-fastest, row-by-row order `SetPixels` expects.
        int[] rangeMap = new int[2] { TargetImage.width, TargetImage.height };
        var elementIndexRangeStart = new int[2];
        PrepareCache(typeof(Color), rangeMap);

        Vector2 texturePosition = new Vector2();
        int index = 0;
        for (int y = 0; y < TargetImage.height; y++)
        {
            if (ColorCache != null)
            {
                // Coordinate 0 stays 0, so each copy starts at element y*width and covers one full
                // row.
                elementIndexRangeStart[1] = y;
                ColorCache.FillSpanFromDimension0(ref colors, index, elementIndexRangeStart);
                index += TargetImage.width;
            }
            else
            {
                for (int x = 0; x < TargetImage.width; x++)
                {

                    // This per-pixel path samples at x/width and y/height and forces alpha to 1;
                    // the cached path copies colors as produced, including post-processing.
                    texturePosition.x = x / xNormalizer;
                    texturePosition.y = y / yNormalizer;
                    Color generatedColor = GetColor(new float[] { texturePosition.x, texturePosition.y });
                    generatedColor.a = 1;
                    colors[index] = generatedColor;
                    ++index;
                }
            }
        }
        TargetImage.SetPixels(colors);

        TargetImage.Apply();
        LandaVel.Edit.Changed(TargetImage, false);
    }

    void UpdateTargetImageCube(Cubemap targetImage, MapToTexture.ECubeMappingType mapping)
    {
        // Dividing by size-1 maps the pixel range onto [-1,1] inclusive: for width 5, x = 0, 2 and
        // 4 give -1, 0 and 1.
        float normalizerX = targetImage.width - 1;
        float normalizerY = targetImage.height - 1;
        // One buffer holds a single face and is reused for all six; index restarts at 0 per face.
        Color[] colors = new Color[targetImage.height * targetImage.width];

        Vector3 cubeSpacePosition = new Vector3();
        Vector3 unwrappedCubeFacePosition = new Vector3();
        float[] parameters = null;


        var tileableCubemap = true;

        for (int face = 0; face < 6; face++)
        {
            Vector3 origin = new Vector3();
            Vector3 upVector = Vector3.up;

            switch ((CubemapFace)face)
            {
                case CubemapFace.PositiveX:
                    origin.x = 1f;
                    break;
                case CubemapFace.NegativeX:
                    origin.x = -1f;
                    break;
                case CubemapFace.PositiveY:
                    origin.y = 1f;
                    upVector = Vector3.back;
                    break;
                case CubemapFace.NegativeY:
                    origin.y = -1f;
                    upVector = Vector3.forward;
                    break;
                case CubemapFace.NegativeZ:
                    origin.z = -1f;
                    break;
                case CubemapFace.PositiveZ:
                    origin.z = 1f;
                    break;
            }

            // Builds a rotation that turns the face's local forward (0,0,1) toward that face's
            // axis. The up vector keeps each face's orientation consistent, with special cases for
            // the top and bottom faces.
            var inverse = Quaternion.LookRotation(origin, upVector);
            var trs = Matrix4x4.TRS(Vector3.zero, inverse, Vector3.one);

            int index = 0;
            unwrappedCubeFacePosition.z = 1f;

            Vector3 spericalCoord = new Vector3();
            var tileOffset = 1.0f / normalizerX;

            // This flag is set to true above, so the offset is 0 and edge pixels sit exactly at
            // ±1.
            if (tileableCubemap)
                tileOffset = 0.0f;

            for (int y = 0; y < targetImage.height; y++)
            {
                // The sign flip puts the first row at +1, so the top of the face image is at the
                // top of the face.
                unwrappedCubeFacePosition.y = ((y / normalizerY) * 2 - 1) * -1
                    + tileOffset;
                for (int x = 0; x < targetImage.width; x++)
                {
                    unwrappedCubeFacePosition.x = x / normalizerX * 2 - 1
                        + tileOffset;

                    // use position on cube face plus position of cube face to acquire
                    // the position relative to the source cube
                    cubeSpacePosition = trs.MultiplyVector(unwrappedCubeFacePosition).normalized;

                    Color generatedColor = Color.black;
                    // now use position on source cube to relate to source color
                    switch (mapping)
                    {
                        case MapToTexture.ECubeMappingType.Default:
                            parameters = new[] { cubeSpacePosition.x, cubeSpacePosition.y, cubeSpacePosition.z };
                            generatedColor = GetColor(parameters);
                            break;

                        case MapToTexture.ECubeMappingType.Wrap:
                            // Longitude from atan2 is mapped into [0,1], and latitude-like atan(y)
                            // for y in [-1,1] is also mapped into [0,1]. The forward direction
                            // (0,0,1) gives (0.5, 0.5).
                            spericalCoord.x = Mathf.Atan2(cubeSpacePosition.x, cubeSpacePosition.z) / Mathf.PI * 0.5f + 0.5f;
                            spericalCoord.y = Mathf.Atan(cubeSpacePosition.y) / Mathf.PI * 2f + 0.5f;
                            parameters = new[] { spericalCoord.x, spericalCoord.y };
                            generatedColor = GetColor(parameters);
                            break;
                    }
                    generatedColor.a = 1;
                    colors[index] = generatedColor;
                    ++index;
                }
            }
            targetImage.SetPixels(colors, (CubemapFace)face);
        }
        targetImage.Apply();
    }



    public void UpdateTargetImage(Texture map)
    {
        // A temporary wrapper lets a bare texture be rendered with the default mapping type.
        var mapToTexture = new MapToTexture();
        mapToTexture.TargetTexture = map;
        UpdateTargetImage(mapToTexture);
    }
    public void UpdateTargetImage(MapToTexture map)
    {
        try
        {
            // The two checks are independent; a texture matching neither type is left untouched.
            if (map.TargetTexture as Texture2D)
            {
                UpdateTargetImage2D((Texture2D)map.TargetTexture);
            }

            if (map.TargetTexture as Cubemap)
            {
                UpdateTargetImageCube((Cubemap)map.TargetTexture, map.CubeMappingType);
            }
        }
        catch (Exception e)
        {
            // The exception is logged as a warning and then thrown again to the caller.
            Debug.LogWarning("Exception caught " + e);
            throw e;
        }
    }
}
