/*
 * Each test drives the game with a semicolon-separated command script through Host.Run, then
 * checks the text log or the last screen dump. Start opens the build phase. Wave starts a wave at
 * the fastest time speed and runs 400 frames, which the report test shows is enough to reach the
 * next build phase. Xs turns the positions printed by `where` into numbers, so tests can compare
 * movement and speed.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// The waves of Level1: creeps walking the paths, escaping, the report, the end of the game, preview and time speed.
public class WavesTests
{
	const string Start = "frames 3;click BuildPhaseButton;frames 60;";
	const string Wave = "button GoIcon;button TimeFastest;frames 400;";

	/// The x coordinates printed by `where`, in order.
	static float[] Xs(string output)
	{
		// The regex captures the signed decimal between " at (" and the first comma. Parsing with
		// the invariant culture keeps the dot as the decimal separator on any machine, so " at
		// (-1.5," yields -1.5.
		return Regex.Matches(output, @" at \((-?[\d.]+),").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
	}

	[Fact]
	public void AtGoTheCreepsSpawnAndWalkTheirPathsAtTheirSpeedClass()
	{
		string output = Host.Run(Start + "where Crawler;button GoIcon;frames 90;where CrawlerSmall on FN Node1;where FlyerSmall on FN Node1;"
			+ "frames 30;where CrawlerSmall on FN Node1;where FlyerSmall on FN Node1;screen;quit");
		// Before GoIcon no creep exists, so `where Crawler` prints no position.
		Assert.DoesNotContain(" at (", output.Substring(0, output.IndexOf("> button GoIcon")));
		float[] x = Xs(output);
		// The four positions are ground then air at frame 90, and ground then air 30 frames later.
		Assert.Equal(4, x.Length);
		Assert.True(x[2] > x[0], "the ground creep walks on");
		// This compares the distances both creeps cover in the same 30 frames.
		Assert.True(x[3] - x[1] > x[2] - x[0], "the fast air creep outpaces the normal ground creep");
		Assert.Contains("text CreepPowerTextDisplay: 100%\n", Host.LastScreen(output));
	}

	[Fact]
	public void EscapedCreepsCutTheShieldAndTheReportLeadsToTheNextBuildPhase()
	{
		string screen = Host.LastScreen(Host.Run(Start + Wave + "screen;quit"));
		// Nine small creeps escape, 2 each off the shield, and pay 3 each.
		Assert.Contains("text CityHealthDisplay: 82%\n", screen);
		Assert.Contains("Bounty Awarded 27", screen);
		Assert.Contains("Damage to Shield 18", screen);
		Assert.Contains("text WaveTextDisplay: 2 of 3\n", screen);
		Assert.Contains("button: GoIcon", screen);
	}

	[Fact]
	public void AnUndefendedCityFallsAndReturnsToLevelSelect()
	{
		// Three waves with no towers bring the city down. The extra 200 frames let the end screen
		// appear before its return button is clicked.
		string output = Host.Run(Start + Wave + Wave + Wave + "frames 200;screen;button Return to Level Select;frames 30;quit");
		string screen = Host.LastScreen(output);
		Assert.Contains("The City Has Fallen", screen);
		Assert.Contains("text CityHealthDisplay: DESTROYED\n", screen);
		Assert.DoesNotContain("The City is Saved", output);
		Assert.Contains("Transitioning to UISentinelsLevelSelect", output);
	}

	[Fact]
	public void ADefendedCitySurvivesTheLastWaveAndIsSavedWithItsScoreBonus()
	{
		// Two gatlings by the ground path, a third by the air path from the first two waves' bounty.
		string output = Host.Run(Start + "button GatlingTurretIcon;point 0.5 0 -3.5;frames 2;button GatlingTurretIcon;point 2.5 0 -3.5;frames 2;"
			+ "mouse 0 0;rightclick;" + Wave + Wave + "button GatlingTurretIcon;point 0.5 0 3.5;frames 2;mouse 0 0;rightclick;" + Wave + "screen;quit");
		// The turrets are placed in the build phases before the first and third waves, and the
		// right-clicks end placement.
		string screen = Host.LastScreen(output);
		Assert.Contains("The City is Saved", screen);
		Assert.Contains("Score Bonus 3,000", screen);
		Assert.DoesNotContain("The City Has Fallen", output);
	}

	[Fact]
	public void PreviewShowsTheComingWaveAndHidesItAgain()
	{
		string output = Host.Run(Start + "button PreviewIcon;frames 90;where Crawler;button PreviewIcon;frames 3;where Crawler;screen;quit");
		int hide = output.LastIndexOf("> button PreviewIcon");
		Assert.Contains("CrawlerSmall on FN Node1 path GroundPath at (", output.Substring(0, hide));
		// After the second PreviewIcon press, `where` finds no creeps, so the preview was removed.
		Assert.DoesNotContain(" at (", output.Substring(hide));
		Assert.Contains("text CityHealthDisplay: 100%\n", Host.LastScreen(output));
	}

	[Fact]
	public void TimeButtonsSpeedTheGameUp()
	{
		// Each speed runs a fresh game and switches speed 75 frames into the wave. A faster speed
		// should leave the creep further along x after the same 20 frames.
		float[] x = new[] { "TimeNormal", "TimeFast", "TimeFastest" }
			.Select(b => Xs(Host.Run(Start + "button GoIcon;frames 75;button " + b + ";frames 20;where CrawlerSmall on FN Node1;quit")).First()).ToArray();
		Assert.True(x[0] < x[1] && x[1] < x[2], string.Join(" ", x));
	}
}
