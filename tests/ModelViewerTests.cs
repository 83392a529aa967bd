using Xunit;

public class ModelViewerTests
{
	static string Run(string commands) { return Host.Run("frames 2;" + commands + ";quit", null, "ModelViewer"); }

	[Fact]
	public void ViewerSlidersSetSpinSpeedsFovBloomLightsAndShaderProperties()
	{
		string output = Run("slider 0 1;slider 1 0.4;slider 2 30;slider 3 0.9;slider 4 2;slider 5 0;slider 8 2;slider 9 3;frames 1;"
			+ "object Sentry _Shininess _RimColor;object SpinningLight;object _Static_Fill;object Main Camera;screen");
		Assert.Contains("object Sentry: active\n  animation ModelAnimation speed 0.125\n", output);
		// Shininess 10 * 2 + Lerp(0, 2, 2 / 2.9); the colour has no curve term: (0.2, 0.1, 0, 1) * 3.
		Assert.Contains("material SentryHull (Instance): shader LandaVel/Single Pass, _Shininess 21.379, _RimColor 0.6 0.3 0 3\n", output);
		// The dynamic light spins at the light spin speed: its clip plays.
		Assert.Contains("  light intensity 1.6\n  animation ModelAnimation speed 0.05\n    playing at ", output);
		Assert.Contains("object _Static_Fill: active\n  light intensity 0\n", output);
		Assert.Contains("camera fov 30\n", output);
		Assert.Contains("slider 3: 0.9 (0..1)", Host.LastScreen(output));
	}

	[Fact]
	public void ViewerButtonsToggleTheUiSwapMaterialsToggleEffectsAndReset()
	{
		string output = Run("slider 8 2;button Toggle UI;screen;button Toggle UI;button Reset;button Convert to Built-in;"
			+ "button Disable Post Processor;button Disable Toon Edges;frames 1;object Sentry _Shininess _SpecColor;screen");
		string hidden = output.Substring(output.IndexOf("screen:"), output.LastIndexOf("screen:") - output.IndexOf("screen:"));
		Assert.Contains("button: Toggle UI", hidden);
		Assert.DoesNotContain("slider", hidden);
		// Reset puts the multiplier back to 1 (10 * 1 + Lerp(0, 2, 1 / 2.9)); the swap scales the spec colour by _SpecularMultiplier.
		Assert.Contains("material SentryHull (Instance): shader Bumped Specular, _Shininess 10.69, _SpecColor 0.5 0.5 0.5 2\n", output);
		string screen = Host.LastScreen(output);
		foreach (string caption in new[] { "Convert to LandaVel Single Pass", "Enable Post Processor", "Enable Toon Edges" })
			Assert.Contains("button: " + caption + "\n", screen);
		Assert.DoesNotContain("label: Glow", screen);
		Assert.Contains("label: Shinyness", screen);
		Assert.DoesNotContain("label: Rim Colour", screen);
	}

	[Fact]
	public void InfoTooltipCountsTheShownModelAndTheArrowShowsTheNext()
	{
		string output = Run("mouse 10 758;frames 8;screen;button LeftArrowButton;frames 8;object Sentry;object Banner;screen");
		string first = output.Substring(output.IndexOf("screen:"), output.LastIndexOf("screen:") - output.IndexOf("screen:"));
		Assert.Contains("label: Faces: 12\n  label: Vertices: 8\n", first);
		Assert.Contains("object Sentry: inactive", output);
		Assert.Contains("object Banner: active", output);
		Assert.Contains("label: Faces: 2\n  label: Vertices: 4\n", Host.LastScreen(output));
	}

	[Fact]
	public void MixerSliderRegeneratesTheMixersTexturesAtTheNextFrame()
	{
		string output = Run("pixel SurfaceRamp 0 0;pixel SurfaceRamp 4 4;pixel SurfaceCube 1 1 PositiveX;slider 6 1;pixel SurfaceRamp 0 0;frames 1;"
			+ "pixel SurfaceRamp 0 0;pixel SurfaceRamp 4 4;pixel SurfaceCube 1 1 PositiveX");
		// Corner: grey 0.5 plus the ramp's white at half intensity, times orange blended in at 0.5; the centre reads the
		// ramp's black and is raised to the final function's grey.
		string before = output.Substring(0, output.IndexOf("> slider 6 1")), after = output.Substring(output.IndexOf("> frames 1"));
		Assert.Contains("pixel SurfaceRamp 0 0: 1 0.75 0.5 1\n", before);
		Assert.Contains("pixel SurfaceRamp 4 4: 0.5 0.5 0.5 1\n", before);
		Assert.Contains("pixel SurfaceCube 1 1 PositiveX: 0.608 0.456 0.304 1\n", before);
		// The slider's frame only flags the textures; the next frame writes them, with orange fully blended in.
		Assert.Contains("> slider 6 1\n> pixel SurfaceRamp 0 0\npixel SurfaceRamp 0 0: 1 0.75 0.5 1\n", output);
		Assert.Contains("pixel SurfaceRamp 0 0: 1 0.5 0 1\n", after);
		Assert.Contains("pixel SurfaceCube 1 1 PositiveX: 0.608 0.304 0 1\n", after);
	}
}
