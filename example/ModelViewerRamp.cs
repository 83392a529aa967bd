// The host's part: what the ModelViewer scene holds beside the viewer: the lighting ramp that a texture processor makes
// from its colour curves, and the banner's cloth playing its movie, drawn one queue after the other models.
using UnityEngine;

static partial class Scenes
{
	static Texture2DProcessorRampFromAnimationClip.Ramp.ColorCurve Curve(Color color, params Keyframe[] keys)
	{
		return new Texture2DProcessorRampFromAnimationClip.Ramp.ColorCurve { Color = color, Curve = new AnimationCurve(keys) };
	}

	static void ModelViewerExtras(GameObject banner)
	{
		// Across: orange rising to full; down: full brightness falling to half.
		Texture2DProcessorRampFromAnimationClip ramp = Make("LightRampProcessor", null, typeof(Texture2DProcessorRampFromAnimationClip)).GetComponent<Texture2DProcessorRampFromAnimationClip>();
		ramp.TargetImage = new Texture2D(2, 2) { name = "LightRamp" };
		ramp.ColorRamp.ColorCurves.Add(Curve(new Color(1, 0.5f, 0, 1), new Keyframe(0, 0), new Keyframe(1, 1)));
		ramp.OffsetRamp.ColorCurves.Add(Curve(Color.white, new Keyframe(0, 1), new Keyframe(1, 0.5f)));

		OptionsUnityShouldExposeButDoesNot options = banner.AddComponent<OptionsUnityShouldExposeButDoesNot>();
		options.RenderQueueOffset = 1;
		options.LoopMovies = true;
		banner.renderer.sharedMaterial.mainTexture = new MovieTexture { name = "BannerMovie" };
	}
}
