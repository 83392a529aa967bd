using Xunit;

public class Level1Tests
{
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
		Assert.Contains("Bounty Awarded 0", screen);
	}
}
