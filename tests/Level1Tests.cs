/*
 * Drives the game through Host.Run command scripts and checks the printed screens and output of
 * Level1 in build phase mode and in continuous mode. Every script starts at the main menu, so
 * ToLevel1, or the continuous button click, must come before any level command.
 */
using Xunit;

public class Level1Tests
{
	/// <summary>
	/// Three frames let the main menu appear before the click, and sixty more let Level1 load
	/// before anything is asked of it.
	/// </summary>
	const string ToLevel1 = "frames 3;click BuildPhaseButton;frames 60;";

	[Fact]
	public void HudShowsMoneyShieldScoreAndWave()
	{
		string screen = Host.LastScreen(Host.Run(ToLevel1 + "screen;quit"));
		Assert.Contains("text MoneyTextDisplay: 250\n", screen);
		Assert.Contains("text CityHealthDisplay: 100%\n", screen);
		Assert.Contains("text ScoreTextDisplay: 0\n", screen);
		Assert.Contains("text WaveTextDisplay: 1 of 3\n", screen);
	}

	[Fact]
	public void GoStartsTheActionPhase()
	{
		string screen = Host.LastScreen(Host.Run(ToLevel1 + "button GoIcon;frames 3;screen;quit"));
		Assert.DoesNotContain("button: GoIcon", screen);
		Assert.DoesNotContain("Bounty Awarded", screen);
	}

	[Fact]
	public void ContinuousButtonLoadsLevel1InContinuousMode()
	{
		string screen = Host.LastScreen(Host.Run("frames 3;click ContinuousButton;frames 60;screen;quit"));
		Assert.Contains("text WaveTextDisplay: 1 of 3\n", screen);
		Assert.Contains("button: TimeNormal", screen);
		Assert.DoesNotContain("button: GoIcon", screen);
	}

	[Fact]
	public void InContinuousModeTheFirstStructureBuiltStartsTheAction()
	{
		string output = Host.Run("frames 3;click ContinuousButton;frames 60;screen;where Crawler;button GatlingTurretIcon;point 0.5 0 0.5;frames 70;where Crawler;quit");
		Assert.Contains("BUILD STRUCTURE TO BEGIN", output);
		// Before the build, "where Crawler" reports no position, so no creep is on its path yet.
		// After the turret and 70 frames, one is on GroundPath.
		Assert.DoesNotContain(" at (", output.Substring(0, output.IndexOf("> button")));
		Assert.Contains("CrawlerSmall on FN Node1 path GroundPath at (", output.Substring(output.IndexOf("> button")));
	}
}
