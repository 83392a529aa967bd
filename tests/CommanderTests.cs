using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// Level1's commanders: their panels, energy specials and personal turret with its aiming aids; the mortar's manually
/// activated weapon, the repeater's particle gun, the harvester's pulses, priority targets and the morale boost.
public class CommanderTests
{
	const string Start = "frames 3;click BuildPhaseButton;frames 60;";
	const string Gatling = "button GatlingTurretIcon;point 0.5 0 -3.5;frames 3;";
	/// The first wave at the fastest speed, then the second started at normal speed.
	const string ToWave2 = "button GoIcon;button TimeFastest;frames 400;button GoIcon;button TimeNormal;frames 60;";
	const string Alpha = "CommanderPanelAnchor1/CommanderPanel(Clone)/";
	const string Beta = "CommanderPanelAnchor2/CommanderPanel(Clone)/";

	/// The value of the HUD bar at the path given, in the screen printed.
	static float Bar(string screen, string path)
	{
		return float.Parse(Regex.Match(screen, "bar " + Regex.Escape(path) + @": ([\d.]+)\n").Groups[1].Value, CultureInfo.InvariantCulture);
	}

	[Fact]
	public void PanelsShowAmmoEnergyAndPictureKillsAddEnergyAndTheReportAddsAmmo()
	{
		string[] screens = Host.Screens(Host.Run(Start + Gatling + "screen;button GoIcon;button TimeFastest;frames 400;screen;quit"));
		Assert.Equal(0.5f, Bar(screens[0], Alpha + "AmmoStatusBar"));
		Assert.Equal(0.25f, Bar(screens[0], Alpha + "EnergyStatusBar"));
		Assert.Contains("picture " + Alpha + "CommanderPic: CommanderAlphaPhotoSmall\n", screens[0]);
		Assert.Contains("picture " + Beta + "CommanderPic: CommanderBetaPhotoSmall\n", screens[0]);
		// Alpha's gatling killed creeps; Beta has no structure. The report brings each a tenth of a full load of ammo.
		Assert.True(Bar(screens[1], Alpha + "EnergyStatusBar") > 0.25f);
		Assert.Equal(0.25f, Bar(screens[1], Beta + "EnergyStatusBar"));
		Assert.Equal(0.6f, Bar(screens[1], Alpha + "AmmoStatusBar"));
		Assert.Equal(0.6f, Bar(screens[1], Beta + "AmmoStatusBar"));
	}

	[Fact]
	public void RightClickOnAlphasPanelSpendsItsEnergyOnAMoraleBoostThatDoublesDamageUntilItEnds()
	{
		string output = Host.Run(Start + Gatling + ToWave2 + "frames 90;rightclick " + Alpha.TrimEnd('/') + ";frames 3;where MoraleBoost;screen;frames 100;screen;frames 300;where MoraleBoost;quit");
		string[] screens = Host.Screens(output);
		// A fifth of a second for each point of energy held; the cost of 50 is taken from it.
		float energy = float.Parse(Regex.Match(output, @"Applying boost for ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture) / 0.2f;
		Assert.InRange(energy, 50, 100);
		Assert.Equal((energy - 50) / 100, Bar(screens[0], Alpha + "EnergyStatusBar"), 3);
		Assert.Contains("MoraleBoostEffect(Clone) at (0.5, 0.0, -3.5)", output.Substring(0, output.IndexOf("screen:")));
		// The gatling's 2 to 4 piercing damage doubled; the effect is gone once the boost ends.
		Assert.All(Host.Popups(screens[1]), d => Assert.InRange(d, 2, 8));
		Assert.Contains(Host.Popups(screens[1]), d => d > 4);
		Assert.DoesNotContain("MoraleBoostEffect", output.Substring(output.LastIndexOf("> where")));
	}

	[Fact]
	public void BetasSpecialDropsAStrikeOnItsCannonsTarget()
	{
		string output = Host.Run(Start + "button CannonTurretIcon;point 0.5 0 -3.5;frames 3;" + ToWave2 + "frames 15;screen;rightclick " + Beta.TrimEnd('/')
			+ ";where Crawler;where EnergyStrike;frames 2;where EnergyStrike;screen;quit");
		string after = output.Substring(output.IndexOf("> rightclick"));
		Match strike = Regex.Match(after, @"EnergyStrike\(Clone\) at \((-?[\d.]+), ");
		float x = float.Parse(strike.Groups[1].Value, CultureInfo.InvariantCulture);
		// Launched onto a ground creep of the wave, it blasts there.
		Assert.Matches(@"Crawler\w+ on FN Node\d path GroundPath at \(" + Regex.Escape(x.ToString("0.0", CultureInfo.InvariantCulture)), after);
		Assert.Contains("EnergyStrikeBlast(Clone)", after);
		// It costs Beta 25 energy.
		Assert.InRange(Bar(Host.Screens(output)[0], Beta + "EnergyStatusBar") - Bar(Host.Screens(output)[1], Beta + "EnergyStatusBar"), 0.24f, 0.26f);
	}

	[Fact]
	public void RightClickOnAnOwnedTurretMountsTheCommanderTurretAimedByTheMouseFiringOnTheCommandersAmmo()
	{
		string output = Host.Run(Start + Gatling + ToWave2 + "rightclick;frames 10;camera TurretCamera;where TurretGunNode;axis Mouse X 10;frames 1;axis Mouse X 0;where TurretGunNode;"
			+ "hold Mouse0;frames 40;release Mouse0;frames 1;screen;mouse 100 100;rightclick;camera Main Camera;where CommanderTurret;quit");
		Assert.Contains("RClicked on <Structure named GatlingTurret(Clone)>", output);
		Assert.Contains("camera TurretCamera: enabled True", output);
		// "Mouse X" turns the platform: the gun beside the camera swings to the right.
		Assert.Contains("TurretGunNode at (0.5, 2.2, -3.0)\n", output);
		Assert.Contains("TurretGunNode at (0.8, 2.2, -3.1)\n", output);
		// Twenty rounds a magazine, one ammo each, from Alpha's 600.
		Assert.Equal(0.58f, Bar(Host.Screens(output)[0], Alpha + "AmmoStatusBar"));
		Assert.Contains("camera Main Camera: enabled True", output);
		Assert.DoesNotContain("CommanderTurret(Clone) at", output);
	}

	[Fact]
	public void TheLaserSightLocksOntoTheCreepInTheViewsCentreItsLockQualityRising()
	{
		string output = Host.Run(Start + Gatling + ToWave2.Replace("frames 60;", "frames 5;") + "rightclick;where LaserSight;axis Mouse Y 0.9;frames 1;axis Mouse Y 0;frames 154;where LaserSight;"
			+ "object TargetLockQualityMeter(Clone);frames 3;object TargetLockQualityMeter(Clone);quit");
		// Aimed a little up, the view's centre meets the flyers; the sight reaches them instead of its full range of 20.
		Assert.Contains("LaserSight(Clone) at (0.5, 2.5, -3.5) scale (1.0, 1.0, 20.0)", output);
		Assert.Matches(@"LaserSight\(Clone\) at \(0.5, 2.5, -3.5\) scale \(1.0, 1.0, (9|10)\.\d\)", output);
		float[] lockQuality = Regex.Matches(output, @"animation TargetLockQualityAnimation speed [\d.]+\n    stopped at ([\d.]+) of")
			.Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
		Assert.Equal(2, lockQuality.Length);
		Assert.True(lockQuality[1] > lockQuality[0]);
	}

	[Fact]
	public void TheMortarFiresWhereTheLeftButtonIsDraggedThenChargesAgain()
	{
		string output = Host.Run(Start + "button MortarIcon;point 0.5 0 -3.5;frames 3;button GoIcon;frames 150;where MortarCharg;"
			+ "drag 0.5 0.5 -3.5 -3.8 0 -6;frames 20;where MortarShell;screen;frames 30;where MortarCharg;frames 60;where MortarCharg;quit");
		string[] where = output.Split("> where").Skip(1).ToArray();
		Assert.Contains("MortarCharged(Clone) at (0.5, 0.0, -3.5)", where[0]);
		// The shell flies from the gun off the foundation to the ground under the point dragged to on the road, and blasts the
		// creeps walking there.
		Assert.Matches(@"MortarShellBlast\(Clone\) at \(-4\.\d, -1\.\d, -5\.\d\)", where[1]);
		Assert.NotEmpty(Host.Popups(Host.Screens(output)[0], "ImpactDamageText"));
		// Then it charges for three seconds before it may fire again.
		Assert.Contains("MortarCharging(Clone) at (0.5, 0.0, -3.5)", where[2]);
		Assert.DoesNotContain("MortarCharged(Clone) at (0.5", where[2]);
		Assert.Contains("MortarCharged(Clone) at (0.5, 0.0, -3.5)", where[3]);
	}

	[Fact]
	public void TheBombardFiresOnARightClickOverIt()
	{
		string output = Host.Run(Start + "button BombardIcon;point 0.5 0 -3.5;frames 3;button GoIcon;frames 100;rightclick;where BombardShell;frames 10;where BombardShell;quit");
		string[] where = output.Split("> where").Skip(1).ToArray();
		Assert.Contains("BombardShell(Clone) at (0.5, 1.0, -3.5)", where[0]);
		Assert.Contains("BombardShell(Clone) at (0.5, 1.0, 1.", where[1]);
	}

	[Fact]
	public void TheRepeatersBulletParticlesHitCreepsAndItsMagazineRefillsEachCycle()
	{
		string output = Host.Run(Start + "button RepeaterIcon;point 0.5 0 -3.5;frames 3;button GoIcon;frames 300;screen;quit");
		Assert.True(Regex.Matches(output, "log: Firing .* bullets at one per 0.1 seconds").Count >= 3);
		Assert.NotEmpty(Host.Popups(Host.Screens(output)[0]));
		Assert.All(Host.Popups(Host.Screens(output)[0]), d => Assert.InRange(d, 3, 5));
		Assert.DoesNotContain("text ScoreTextDisplay: 0\n", Host.Screens(output)[0]);
	}

	[Fact]
	public void TheHarvestersPulsesFireItsReactionGunGatherMoneyAndShield()
	{
		string output = Host.Run(Start + "button HarvesterIcon;point 0.5 0 -3.5;frames 3;screen;button GoIcon;frames 300;screen;quit");
		string screen = Host.Screens(output)[1];
		Assert.Contains("log: Firing LandaVel.AdvancedInt bullets at one per 0.2 seconds", output);
		int gathered = Regex.Matches(screen, @"text PopupText_\$3: \$3\n").Count;
		Assert.True(gathered > 0);
		Assert.Contains("text MoneyTextDisplay: 140\n", Host.Screens(output)[0]);
		Assert.Contains("text MoneyTextDisplay: " + (140 + 3 * gathered) + "\n", screen);
		Assert.Contains("text PopupText_: \n", screen);
	}

	[Fact]
	public void ALeftClickOnACreepTogglesItsPriorityTarget()
	{
		string output = Host.Run(Start + "button GoIcon;frames 90;point -12.3 0.3 -5.1;where PriorityTarget;frames 30;point -10.3 0.3 -5.1;frames 40;where PriorityTarget;quit");
		Assert.Contains("log: Priority target durration=30", output);
		Assert.Contains("PriorityTargetEffect(Clone) at (-12.", output);
		Assert.Contains("log: Priority target durration=0", output);
		Assert.EndsWith("> where PriorityTarget\n> quit\nquit\n", output);
	}
}
