using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// Level1's combat: turrets built beside the ground path shoot the first wave's creeps, kill them for score and bounty,
/// and show their weapons in their tooltips.
public class Level1CombatTests
{
	const string Start = "frames 3;click BuildPhaseButton;frames 60;";

	[Fact]
	public void GatlingBulletsKillCreepsForScoreAndTheBountyIsPaidAfterTheWave()
	{
		string output = Host.Run(Start + "button GatlingTurretIcon;point 0.5 0 -3.5;frames 2;rightclick;button GoIcon;frames 500;screen;quit");
		string screen = Host.Screens(output)[0];
		// Each bullet does 2 to 4 piercing damage.
		Assert.NotEmpty(Host.Popups(screen));
		Assert.All(Host.Popups(screen), d => Assert.InRange(d, 2, 4));
		Assert.DoesNotContain("text ScoreTextDisplay: 0\n", screen);
		int bounty = int.Parse(Regex.Match(screen, @"text PopupText_Bounty Awarded (\d+)").Groups[1].Value);
		Assert.True(bounty > 0);
		Assert.Contains("text MoneyTextDisplay: " + (150 + bounty) + "\n", screen);
		Assert.DoesNotContain("exception", output);
	}

	[Fact]
	public void CannonShellFliesToItsTargetAndItsBlastHurtsTheCreepsAround()
	{
		string output = Host.Run(Start + "button CannonTurretIcon;point 0.5 0 -3.5;frames 2;rightclick;button GoIcon;"
			+ string.Concat(Enumerable.Repeat("frames 2;where CannonShell;", 40)) + "frames 120;screen;quit");
		// The first shell is seen within two frames of its launch from the muzzle, 0.2 above the gun on the turret at
		// 0.5 0 -3.5.
		float[] first = Regex.Match(output, @"CannonShell\(Clone\) at \((.*?), (.*?), (.*?)\)").Groups.Values.Skip(1)
			.Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
		Assert.InRange(first[0], -1f, 2f);
		Assert.InRange(first[1], 1.1f, 1.3f);
		Assert.InRange(first[2], -5f, -2f);
		int[] damage = Host.Popups(Host.Screens(output)[0], "ImpactDamageText");
		// A direct hit does 20 to 30 impact damage; the blast does less the farther a creep is from it.
		Assert.Contains(damage, d => d >= 20);
		Assert.Contains(damage, d => d < 20);
		Assert.DoesNotContain("text ScoreTextDisplay: 0\n", Host.Screens(output)[0]);
		Assert.DoesNotContain("exception", output);
	}

	[Fact]
	public void HoveringABuiltTurretWithTheUpgradeToolShowsItsMarkDamageAndUpgradeCost()
	{
		// Screen point 524 401 is the turret on the cell at 0.5 0 0.5; a click on it with the upgrade tool upgrades it.
		string output = Host.Run(Start + "button GatlingTurretIcon;point 0.5 0 0.5;frames 2;button ToolUpgradeIcon;mouse 524 401;frames 20;screen;"
			+ "point 0.5 0 0.5;frames 2;mouse 0 0;frames 2;mouse 524 401;frames 20;screen;quit");
		string[] screens = Host.Screens(output);
		// The current damage (2 to 4), then the next level's (2.4 to 4.8).
		Assert.Contains("label: Gatling Turret\n  label: Targets Air and Ground units\n  label: Bullets Per Magazine:\n  label:  10\n"
			+ "  label: Piercing Damage:\n  label:  2 - 4\n  label: , Next Level:\n  label:  2 - 4\n  label: Upgrade cost:\n  label:  $100\n", screens[0]);
		Assert.Contains("label: Gatling Turret MK 2\n", screens[1]);
		Assert.DoesNotContain("exception", output);
	}
}
