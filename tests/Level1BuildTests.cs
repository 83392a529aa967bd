using System.Linq;
using Xunit;

/// The build phase of Level1: the build bar, building on a foundation cell, the micro-structure radial menu.
public class Level1BuildTests
{
	const string Start = "frames 3;click BuildPhaseButton;frames 60;";

	[Fact]
	public void BuildBarShowsEachStructureWithItsPriceAndGreysTheUnaffordable()
	{
		// The bar's buttons are 51 pixels wide from the left edge: Gatling Turret, Cannon Turret, then Bastion ($300).
		string output = Host.Run(Start + "mouse 25 743;frames 20;screen;mouse 127 743;frames 20;screen;button BastionIcon;quit");
		string[] screens = Host.Screens(output);
		Assert.Contains("button: GatlingTurretIcon\n", screens[0]);
		Assert.Contains("button: CannonTurretIcon\n", screens[0]);
		Assert.Contains("label: BastionIcon\n", screens[0]);
		Assert.DoesNotContain("button: BastionIcon", screens[0]);
		Assert.Contains("label: Gatling Turret\n  label: A gatling turret.\n", screens[0]);
		Assert.Contains("label: Price:\n  label:  $100\n", screens[0]);
		Assert.Contains("label: Bastion\n", screens[1]);
		Assert.Contains("label: Price:\n  label:  $300\n", screens[1]);
		Assert.Contains("no button BastionIcon", output);
	}

	[Fact]
	public void BuildingOnAFreeCellTakesThePriceAndTheCellThenRefusesASecond()
	{
		string output = Host.Run(Start + "button GatlingTurretIcon;point 0.5 0 0.5;frames 2;screen;"
			+ "button CannonTurretIcon;point 0.5 0 0.5;frames 2;screen;"
			+ "rightclick;point 1.5 0 0.5;frames 2;screen;"
			+ "button CannonTurretIcon;point 1.5 0 0.5;frames 2;screen;quit");
		string[] screens = Host.Screens(output);
		Assert.Contains("text MoneyTextDisplay: 150\n", screens[0]);
		// Building has the foundation rebuild its mesh, leaving out the blocks the structure masks.
		Assert.Contains("> point 0.5 0 0.5\nlog: Rebuild() called on non-dynamic Foundation", output);
		Assert.Contains("text MoneyTextDisplay: 150\n", screens[1]);
		Assert.Contains("text MoneyTextDisplay: 150\n", screens[2]);
		Assert.Contains("text MoneyTextDisplay: 0\n", screens[3]);
		// The building click also selects the structure, which only a structure in the built list can be.
		Assert.Contains("ObjectsUnderMouseOnPress added <Structure named GatlingTurret(Clone)>", output);
		Assert.DoesNotContain("not in the object list", output);
		Assert.DoesNotContain("exception", output);
	}

	[Fact]
	public void ReleaseOverABareCellOpensTheRadialMenuAndABladeBuildsThere()
	{
		string output = Host.Run(Start + "click RadialMenuBlade(Clone);point 2.5 0 2.5;click RadialMenuBlade(Clone);frames 2;screen;"
			+ "button GatlingTurretIcon;point 2.5 0 2.5;frames 2;screen;quit");
		string[] screens = Host.Screens(output);
		Assert.Single(output.Split("no element RadialMenuBlade(Clone)").Skip(1));
		Assert.Contains("text MoneyTextDisplay: 225\n", screens[0]);
		Assert.Contains("text MoneyTextDisplay: 225\n", screens[1]);
		Assert.DoesNotContain("exception", output);
	}
}
