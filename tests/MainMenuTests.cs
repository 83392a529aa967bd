/*
 * Covers the main menu: its five buttons, the options sliders stored in a prefs file and shown
 * again in the next run, a press that starts away from a button not counting as a click, level
 * buttons loading through a captured-screen transition, and Quit ending the program.
 */
using System.IO;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void MainMenuShowsItsFiveButtons()
	{
		string screen = Host.LastScreen(Host.Run("frames 3;screen;quit"));
		foreach (string caption in new[] { "Build Phase", "Continuous", "Tutorial", "Options", "Quit" })
			Assert.Contains(": " + caption + "\n", screen);
	}

	[Fact]
	public void OptionsSlidersAreStoredAndShownAfterARestart()
	{
		string prefs = System.IO.Path.GetTempFileName();
		string first = Host.Run("frames 3;click OptionsButton;frames 2;slider 0 0.25;slider 1 0.75;button Ok;frames 2;screen;quit", prefs);
		// Ok closes the options panel, so no slider is left on the last screen.
		Assert.DoesNotContain("slider", Host.LastScreen(first));
		string again = Host.LastScreen(Host.Run("frames 3;click OptionsButton;frames 2;screen;quit", prefs));
		Assert.Contains("label: Master Volume", again);
		// The trailing space stops 0.25 from matching a longer value such as 0.255.
		Assert.Contains("slider 0: 0.25 ", again);
		Assert.Contains("slider 1: 0.75 ", again);
	}

	[Fact]
	public void AButtonPressedThenLeftIsNotClickedByALaterPressThatEndsOverIt()
	{
		// Mouse0 is pressed over Options and released away at 5,5. A new press starts away from
		// it, and the later click ends over it. Neither press may open the panel.
		string output = Host.Run("frames 3;rightclick OptionsButton;hold Mouse0;frames 1;mouse 5 5;release Mouse0;frames 1;hold Mouse0;frames 1;click OptionsButton;frames 2;screen;quit");
		Assert.DoesNotContain("slider", Host.LastScreen(output));
	}

	[Theory]
	[InlineData("TutorialButton", "TutorialLevel")]
	[InlineData("BuildPhaseButton", "Level1")]
	public void LevelButtonsLoadTheirLevelThroughTheTransition(string button, string level)
	{
		string output = Host.Run("frames 3;click " + button + ";frames 5;quit");
		Assert.Contains("ScreenCapturedForTransition", output);
		Assert.Contains("Transitioning to " + level, output);
	}

	[Fact]
	public void QuitButtonEndsTheProgram()
	{
		string output = Host.Run("frames 3;click QuitButton;frames 3;screen");
		// No "screen:" is printed, so the program stopped before the screen command ran, and the
		// output ends with the quit line.
		Assert.DoesNotContain("screen:", output);
		Assert.EndsWith("quit\n", output);
	}
}
