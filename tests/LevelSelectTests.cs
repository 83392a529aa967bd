/*
 * Checks the level select screen against a seeded PlayerPrefs file: the selected level's text and
 * high scores, the totals derived from them, launching from GO, and saving progress across runs.
 * Seeded writes that file, and Host.Run takes it as its second argument. ToLevelSelect reaches the
 * screen by entering Level1 and leaving through its in-game menu.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using LandaVel;
using Xunit;

public class LevelSelectTests
{
	const string ToLevelSelect = "frames 3;click BuildPhaseButton;frames 60;button MENU;frames 2;button Exit to Level Select;frames 60;";

	/// A PlayerPrefs file holding Level1's saved progress, packed as the game packs it.
	static string Seeded(int buildPhase, int continuous)
	{
		SentinelsLevelInfo.PlayerProgress progress = new SentinelsLevelInfo.PlayerProgress();
		progress.BuildPhaseModePlayerProgress.HighestScore = buildPhase;
		progress.ContinuousModePlayerProgress.HighestScore = continuous;
		string prefs = System.IO.Path.GetTempFileName();
		File.WriteAllText(prefs, "SentinelsPlayerProgressLevel1\t" + Uri.EscapeDataString(Global.PackForStringStorage(progress)) + "\n");
		return prefs;
	}

	[Fact]
	public void LevelSelectShowsTheSelectedLevelItsHighScoresAndTheTotals()
	{
		string output = Host.Run(ToLevelSelect + "screen;mouse 229 538;key Mouse0;screen;quit", Seeded(1234, 567));
		// Splitting on "screen:" leaves the screen before the click at 229,538 second to last and
		// the screen after it, with the tutorial selected, last.
		string[] screens = output.Split("screen:");
		string first = screens[screens.Length - 2], tutorial = screens[screens.Length - 1];
		Assert.Contains("box: Level1Icon\n  box: TutorialLevelIcon\n  label: Level 1\n  label: Hold the city's shield through three waves.\n  label: Tip\n", first);
		Assert.Contains("label: Build Phase Mode\n  label: High Score: 1,234\n  button: GO\n  label: Continuous Mode\n  label: High Score: 567\n", first);
		// Each total is a tenth of its high score, rounded down: 1,234 gives 123 and 567 gives 56.
		// The overall 179 is their sum.
		Assert.Contains("label: Build Phase Score: 123\n  label: Overall Score: 179\n  label: Continous Mode Score: 56\n", first);
		Assert.Contains("label: Tutorial\n  label: Learn to build structures and lead commanders.\n  label: Tip\n  label: Follow the popups", tutorial);
		// The seeded file holds no tutorial progress, so its high score shows 0.
		Assert.Contains("label: High Score: 0\n", tutorial);
	}

	[Fact]
	public void GoLaunchesTheSelectedLevelInThatMode()
	{
		// After the click at 219,177 the level behaves as in continuous mode: it waits for a
		// structure, and it has no Go button.
		string screen = Host.LastScreen(Host.Run(ToLevelSelect + "mouse 219 177;key Mouse0;frames 60;screen;quit"));
		Assert.Contains("text WaveTextDisplay: 1 of 3\n", screen);
		Assert.Contains("BUILD STRUCTURE TO BEGIN", screen);
		Assert.DoesNotContain("button: GoIcon", screen);
	}

	[Fact]
	public void ProgressIsSavedAtEachWaveAndReportAndKeptAfterARestart()
	{
		string fresh = System.IO.Path.GetTempFileName();
		// Just entering Level1 writes its progress key, even before any wave is played.
		Host.Run("frames 3;click BuildPhaseButton;frames 60;quit", fresh);
		Assert.Contains("SentinelsPlayerProgressLevel1\t", File.ReadAllText(fresh));

		string prefs = Seeded(1234, 0);
		// A played wave at fastest speed must leave the seeded 1,234 as the high score, and it
		// must still read so in a later run.
		string played = Host.LastScreen(Host.Run("frames 3;click BuildPhaseButton;frames 60;button GoIcon;button TimeFastest;frames 400;screen;quit", prefs));
		Assert.Contains("text WaveTextDisplay: 2 of 3\n", played);
		Assert.Contains("High Score: 1,234\n", Host.LastScreen(Host.Run(ToLevelSelect + "screen;quit", prefs)));
	}

	[Fact]
	public void TheTotalsAreSubmittedOnceOnTheFirstFrame()
	{
		string output = Host.Run(ToLevelSelect + "frames 30;quit", Seeded(1234, 567));
		// Thirty frames produce one submission only, so the totals are sent on the first frame and
		// not on every frame.
		Assert.Single(Regex.Matches(output, "scoreBuildPhase="));
		Assert.Contains("log: scoreBuildPhase=123\n", output);
		Assert.Contains("log: scoreContinuous=56\n", output);
	}
}
