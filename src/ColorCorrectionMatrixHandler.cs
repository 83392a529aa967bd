/*
 * Builds a colour matrix from tint, overall colour, saturation, multiply, contrast and add or
 * subtract settings, and writes it to the renderer's materials under "_ColorCorrectionMatrix" plus
 * a suffix. Setters mark the matrix dirty only on a real change, and the Matrix getter rebuilds it
 * lazily. After an initial frame delay, Update pushes the matrix whenever it is dirty, in edit
 * mode, or with ConstantUpdate set. A handler marked ManagedByOther skips its own writes so a
 * manager can write instead.
 */
using UnityEngine;
using System.IO.Compression;


using LandaVel;

[ExecuteInEditMode]
[AddComponentMenu ("Custom Scripts/Color Correction Matrix Handler")]
public class ColorCorrectionMatrixHandler : AdvancedMonoBehavior
    {
    public string _ComponentName;
    public string ShaderNameAppend;

    int UpdateFrames;
    /// <summary>
    /// Update returns early until it has run more than this many times: 2 skips the first two
    /// frames.
    /// </summary>
    public int UpdateDelayForUnityBugFix;
    public bool ConstantUpdate;
    public bool ManagedByOther;

    public bool ResetCorrectionSettings;

    public override string ComponentName
        {
        get
            {
            return _ComponentName;
            }
        }

    /// <summary>
    /// These defaults give the identity: each tint has full alpha on its own channel, the overall,
    /// add and subtract colours have alpha 0, and saturation and multiply are 1.
    /// </summary>
    public Color _TintRed = new Color (1, 0, 0, 1);
    public Color _TintGreen = new Color (0, 1, 0, 1);
    public Color _TintBlue = new Color (0, 0, 1, 1);
    public Color _OverallColor = new Color (1, 1, 1, 0);
    public float _Saturation = 1;
    public float _Multiply = 1;
    public Color _AddColor = new Color (1, 1, 1, 0);
    public Color _SubtractColor = new Color (1, 1, 1, 0);
    public float _AddSubtractColorMultiplier = 1;
    public float _ContrastShift = 0;

    internal Color TintRed
        {
        get
            {
            return _TintRed;
            }

        set
            {
            // Each setter returns early on an equal value, so assigning the same setting does not
            // force a rebuild and a material write.
            if (_TintRed == value)
                return;
            _TintRed = value;
            MatrixChanged();
            }
        }

    internal Color TintGreen
        {
        get
            {
            return _TintGreen;
            }

        set
            {
            if (_TintGreen == value)
                return;
            _TintGreen = value;
            MatrixChanged();
            }
        }

    internal Color TintBlue
        {
        get
            {
            return _TintBlue;
            }

        set
            {
            if (_TintBlue == value)
                return;
            _TintBlue = value;
            MatrixChanged();
            }
        }

    internal Color OverallColor
        {
        get
            {
            return _OverallColor;
            }

        set
            {
            if (_OverallColor == value)
                return;
            _OverallColor = value;
            MatrixChanged();
            }
        }

    internal float Saturation
        {
        get
            {
            return _Saturation;
            }

        set
            {
            if (_Saturation == value)
                return;
            _Saturation = value;
            MatrixChanged();
            }
        }

    internal float Multiply
        {
        get
            {
            return _Multiply;
            }

        set
            {
            if (_Multiply == value)
                return;
            _Multiply = value;
            MatrixChanged();
            }
        }

    internal Color AddColor
        {
        get
            {
            return _AddColor;
            }

        set
            {
            if (_AddColor == value)
                return;
            _AddColor = value;
            MatrixChanged();
            }
        }

    internal Color SubtractColor
        {
        get
            {
            return _SubtractColor;
            }

        set
            {
            if (_SubtractColor == value)
                return;
            _SubtractColor = value;
            MatrixChanged();
            }
        }

    internal float AddSubtractColorMultiplier
        {
        get
            {
            return _AddSubtractColorMultiplier;
            }

        set
            {
            if (_AddSubtractColorMultiplier == value)
                return;
            _AddSubtractColorMultiplier = value;
            MatrixChanged();
            }
        }

    internal float ContrastShift
        {
        get
            {
            return _ContrastShift;
            }

        set
            {
            if (_ContrastShift == value)
                return;
            _ContrastShift = value;
            MatrixChanged();
            }
        }


    /// <summary>
    /// Starts true so that the first read of Matrix builds it.
    /// </summary>
    bool MatrixHasChanged = true;

    protected void MatrixChanged()
        {
        MatrixHasChanged = true;
        }

    Matrix4x4 _Matrix;
    internal Matrix4x4 Matrix
        {
        get
            {
            if (MatrixHasChanged)
                {
                // The flag is cleared here, so reading Matrix is what consumes a change.
                MatrixHasChanged = false;
                Vector3 Red = new Vector3();
                Vector3 Green = new Vector3();
                Vector3 Blue = new Vector3();
                Vector3 Offset = new Vector3();

                // Tint alpha blends between the identity column and the tint colour: TintRed (0.5,
                // 0.2, 0, 0.5) gives Red = (0.25 + 0.5, 0.1, 0) = (0.75, 0.1, 0).
                Red.x = TintRed.r * TintRed.a + (1 - TintRed.a);
                Red.y = TintRed.g * TintRed.a;
                Red.z = TintRed.b * TintRed.a;

                Green.x = TintGreen.r * TintGreen.a;
                Green.y = TintGreen.g * TintGreen.a + (1 - TintGreen.a);
                Green.z = TintGreen.b * TintGreen.a;

                Blue.x = TintBlue.r * TintBlue.a;
                Blue.y = TintBlue.g * TintBlue.a;
                Blue.z = TintBlue.b * TintBlue.a + (1 - TintBlue.a);

                // OverallColor alpha blends every column toward the same colour: alpha 0.25 keeps
                // 75% of each column and adds 25% of the colour, and at alpha 1 each output is
                // that colour times r + g + b.
                Vector3 overAll = new Vector3 (OverallColor.r, OverallColor.g, OverallColor.b);
                overAll *= OverallColor.a;
                Red *= (1 - OverallColor.a);
                Green *= (1 - OverallColor.a);
                Blue *= (1 - OverallColor.a);
                Red += overAll;
                Green += overAll;
                Blue += overAll;

                // At saturation 0 each output channel becomes 0.35r + 0.5g + 0.15b; values above 1
                // subtract these weights and push channels apart.
                if (Saturation != 1)
                    {
                    float invSaturation = 1.0f - Saturation;
                    Red = Red * Saturation + new Vector3 (0.35f * invSaturation, 0.35f * invSaturation, 0.35f * invSaturation);
                    Green = Green * Saturation + new Vector3 (0.50f * invSaturation, 0.50f * invSaturation, 0.50f * invSaturation);
                    Blue = Blue * Saturation + new Vector3 (0.15f * invSaturation, 0.15f * invSaturation, 0.15f * invSaturation);
                    }

                float multiply = Multiply;
                float offsetMultiple = 0.0f;

                // With Multiply 1 and ContrastShift 0.4, the scale becomes 1.2 and the offset
                // -0.2, so an input of 1 stays 1 and 0.5 becomes 0.4.
                if (ContrastShift != 0)
                    {
                    offsetMultiple = -ContrastShift * 0.5f;
                    multiply += ContrastShift * 0.5f;
                    }

                // The scale is applied after tint, overall colour and saturation, and it does not
                // reach the add and subtract offsets below.
                Red *= multiply;
                Green *= multiply;
                Blue *= multiply;

                Offset.x += offsetMultiple;
                Offset.y += offsetMultiple;
                Offset.z += offsetMultiple;

                // Add and subtract colours enter only through the offset, weighted by their alpha
                // and the shared multiplier; the default alpha of 0 adds nothing.
                Offset.x += AddColor.a * AddColor.r * AddSubtractColorMultiplier;
                Offset.y += AddColor.a * AddColor.g * AddSubtractColorMultiplier;
                Offset.z += AddColor.a * AddColor.b * AddSubtractColorMultiplier;

                Offset.x -= SubtractColor.a * SubtractColor.r * AddSubtractColorMultiplier;
                Offset.y -= SubtractColor.a * SubtractColor.g * AddSubtractColorMultiplier;
                Offset.z -= SubtractColor.a * SubtractColor.b * AddSubtractColorMultiplier;

                // Columns 0 to 2 map input red, green and blue, and column 3 holds the offset;
                // each Vector3 column gets w = 0.
                _Matrix.SetColumn (0, Red);
                _Matrix.SetColumn (1, Green);
                _Matrix.SetColumn (2, Blue);
                _Matrix.SetColumn (3, Offset);
                }
            return _Matrix;
            }
        }

    internal void SetMatrix (Material mat)
        {
        // Appending ShaderNameAppend lets handlers target differently named matrices on one
        // material.
        mat.SetMatrix ("_ColorCorrectionMatrix" + ShaderNameAppend, Matrix);
        }

    protected virtual void UpdateMaterials()
        {
        if (renderer)
            {
            UpdateMaterials (renderer);
            }
        }

    protected void UpdateMaterials (Renderer renderer)
        {
        // In edit mode it writes to sharedMaterials; in play mode renderer.materials gives
        // per-renderer copies, so other objects sharing the material are unaffected.
        if (Application.isEditor && !Application.isPlaying)
            {
            foreach (Material mat in renderer.sharedMaterials)
                {
                SetMatrix (mat);
                }
            }
        else
            {
            foreach (Material mat in renderer.materials)
                {
                SetMatrix (mat);
                }
            }

        }

    protected void Update()
        {
        UpdateFrames++;

        if (UpdateFrames <= UpdateDelayForUnityBugFix)
            return;

        // Outside play mode the matrix is rebuilt and written every frame, so inspector edits to
        // the public fields, which bypass the setters, show at once.
        if (Application.isEditor && !Application.isPlaying)
            {
            MatrixHasChanged = true;
            }

        // Forces the same per-frame rewrite in play mode, for code that writes the public fields
        // directly.
        if (ConstantUpdate)
            {
            MatrixHasChanged = true;
            }

        // A managed handler leaves the flag set and writes nothing; its manager writes its own
        // matrix to this renderer.
        if (MatrixHasChanged && !ManagedByOther)
            {
            UpdateMaterials();
            }
        // The reset goes through the setters so a real change marks the matrix dirty; the write
        // has already happened this frame, so the new matrix lands on the next Update.
        if (ResetCorrectionSettings)
            {
            ResetCorrectionSettings = false;
            TintRed =
                new Color (1, 0, 0, 1);
            TintGreen =
                new Color (0, 1, 0, 1);
            TintBlue =
                new Color (0, 0, 1, 1);
            OverallColor =
                new Color (1, 1, 1, 0);
            Saturation = 1;
            Multiply = 1;
            AddColor =
                new Color (1, 1, 1, 0);
            SubtractColor =
                new Color (1, 1, 1, 0);
            AddSubtractColorMultiplier = 1;
            ContrastShift =
                0;
            }
        }
    }
