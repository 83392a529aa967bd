/*
 * Fills a texture with the product of two colour ramps, ColorRamp along x and OffsetRamp along y.
 * Each Ramp builds a colour by blending its list of curves in order. Validate writes the 32 by 32
 * result into TargetImage whenever the base class asks for a refresh.
 */
using LandaVel;
using System;
using System.Collections.Generic;
using UnityEngine;
[ExecuteInEditMode]
[AddComponentMenu("LandaVel/Texture2DProcessor/RampFromAnimationClip")]
public class Texture2DProcessorRampFromAnimationClip : Texture2DProcessor
{
    [Serializable]
    public class Ramp
    {
        [Serializable]
        public class ColorCurve
        {
            public Color Color;
            public AnimationCurve Curve;
            public enum EBlendMode
            {
                Add,
                Modulate,
                Intensity,
                Saturation
            }
            public EBlendMode BlendMode;
            public bool Enabled = true;

            public float Intensity = 1f;
        }
        public List<ColorCurve> ColorCurves = new List<ColorCurve>();

        public Color GetColor(float rampPosition)
        {
            // The colour starts black with zero alpha, so any curve other than Add placed first
            // yields black.
            Color col = new Color();
            foreach(var cr in ColorCurves) {
            if (cr.Enabled) {
                    Color originalColor = col;

                    switch (cr.BlendMode)
                    {
                        case ColorCurve.EBlendMode.Add:
                            col += cr.Color * cr.Curve.Evaluate(rampPosition);
                            break;
                        case ColorCurve.EBlendMode.Modulate:
                            col *= cr.Color * cr.Curve.Evaluate(rampPosition);
                            break;
                        case ColorCurve.EBlendMode.Intensity:
                            {
                                // Dividing by grayscale scales the colour to a brightness of about
                                // 1 before tinting, e.g. (0.5,0.5,0.5) becomes (1,1,1); the 0.001
                                // floor stops division by zero on black.
                                float intensity = Mathf.Max(0.001f, col.grayscale);
                                col /= intensity;
                                col *= cr.Color * cr.Curve.Evaluate(rampPosition);
                                break;
                            }
                        case ColorCurve.EBlendMode.Saturation: 
                            {
                                float saturation = cr.Curve.Evaluate(rampPosition);
                                // A curve value of 0 gives the grey of the current brightness, 1
                                // leaves the colour unchanged, and values above 1 push it further
                                // from grey.
                                col = (Color.Lerp(Color.white * col.grayscale, col, saturation))*cr.Color;
                            } break;
                    }

                    // Intensity below 1 fades this curve's effect toward the colour before it; 1
                    // or more applies the effect fully.
                    if (cr.Intensity < 1.0f)
                    {
                        col = Color.Lerp(originalColor, col, cr.Intensity);
                    }
                }
            }
            col.a = 1f;
            return col;
        }
    }
    public Ramp ColorRamp = new Ramp();
    public Ramp OffsetRamp = new Ramp();
    protected override bool IsGenerator
    {
        get
        {
            return true;
        }
    }
    public override void Validate()
    {
        if (TargetImage)
        {
            UpdateTargetImage(TargetImage);
        }
    }
    public void UpdateTargetImage(Texture2D TargetImage)
    {
        try
        {
            // The resize to 32 by 32 happens on every refresh, and every pixel is then rewritten.
            TargetImage.Resize(32, 32);
            float iw = TargetImage.width;
            float ih = TargetImage.height;
            Color[] image = new Color[TargetImage.height * TargetImage.width];
            Vector2 v = new Vector2();
            int i = 0;
            // calculate the color at this point
            for (int y = 0; y < TargetImage.height; y++)
            {
                for (int x = 0; x < TargetImage.width; x++)
                {
                    // x/iw runs from 0 to 31/32, so ramp position 1 is never sampled.
                    v.x = x / iw;
                    v.y = y / ih;
                    Color col = ColorRamp.GetColor(v.x);
                    col *= OffsetRamp.GetColor(v.y);
                    // i advances with x innermost, matching the row-by-row layout SetPixels
                    // expects, starting at y 0.
                    image[i] = col;
                    i++;
                }
            }
            TargetImage.SetPixels(image);
            TargetImage.Apply();
        }
        catch (Exception e)
        {
            Debug.LogWarning("Exception caught " + e);
        }
    }

}
