using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

/// Upgrades in Level1: the Upgrade and Sell tools, the selection's radial menu, the adjustments, and UpgradeInfo's prices.
public class UpgradeTests
{
	const string Start = "frames 3;click BuildPhaseButton;frames 60;";
	// A gatling turret on the cell at 0.5 0.5 is bought ($100) and, by the building click, selected.
	const string Gatling = "button GatlingTurretIcon;point 0.5 0 0.5;frames 2;";
	// Right click over nothing clears the selection; then a micro mine ($25) is built at 2.5 2.5 from the radial menu.
	const string DeselectThenMine = "mouse 1000 700;rightclick;frames 30;point 2.5 0 2.5;frames 30;click RadialMenuBlade(Clone);frames 30;";
	const string Barrel = "color Foundation/GatlingTurret(Clone)/Gun;";

	/// A left press and release at a screen point (a blade of the radial menu: the menu's centre is the selected structure's
	/// screen point, Upgrade's blade below it and Sell's above).
	static string PressAt(int x, int y) { return "mouse " + x + " " + y + ";hold Mouse0;frames 1;release Mouse0;frames 10;"; }

	[Fact]
	public void UpgradeToolStopsAtTheTierCap()
	{
		string output = Host.Run(Start + Gatling + "button ToolUpgradeIcon;point 0.5 0.5 0.5;frames 2;screen;point 0.5 0.5 0.5;frames 2;screen;quit");
		string[] screens = Host.Screens(output);
		Assert.Contains("text MoneyTextDisplay: 50\n", screens[0]);
		// The gatling turret's cap is tier 1: a second click neither raises it nor takes money.
		Assert.Contains("label: Gatling Turret MK 2\n", screens[1]);
		Assert.Contains("label: No Upgrade Available\n", screens[1]);
		Assert.Contains("text MoneyTextDisplay: 50\n", screens[1]);
		Assert.DoesNotContain("exception", output);
	}

	[Fact]
	public void UpgradeToolColoursByWhatTheUpgradeCostsAndDoesNothingWhenMoneyIsShort()
	{
		string output = Host.Run(Start + Gatling + "button ToolUpgradeIcon;frames 2;" + Barrel
			+ "rightclick;button CannonTurretIcon;point 1.5 0 0.5;frames 2;button ToolUpgradeIcon;frames 2;" + Barrel
			+ "point 0.5 0.5 0.5;frames 10;screen;button ToolUpgradeIcon;frames 2;" + Barrel + "quit");
		string[] colors = Regex.Matches(output, @"color Foundation/GatlingTurret\(Clone\)/Gun: (.*)\n").Select(m => m.Groups[1].Value).ToArray();
		// Affordable ($100 of $150): green on the lowest tier, pulsing red and green together, no blue.
		float[] affordable = colors[0].Split(' ').Select(c => float.Parse(c, CultureInfo.InvariantCulture)).ToArray();
		Assert.InRange(affordable[1] - affordable[0], 0.98f, 1.02f);
		Assert.Equal(0, affordable[2]);
		// With the cannon bought no money is left: dimmed and greyed.
		Assert.Equal("0.25 0.5 0.25 0", colors[1]);
		string screen = Host.Screens(output)[0];
		Assert.Contains("label: Gatling Turret\n", screen);
		Assert.Contains("text MoneyTextDisplay: 0\n", screen);
		// The tool put away, the barrel gets its own colour back.
		Assert.Equal("1 1 1 1", colors[2]);
	}

	[Fact]
	public void SellingRefundsThePurchaseAndEveryTierAndFreesTheCell()
	{
		string output = Host.Run(Start + Gatling + "button ToolUpgradeIcon;point 0.5 0.5 0.5;frames 2;"
			+ "button ToolSellIcon;point 0.5 0.5 0.5;frames 2;screen;rightclick;button CannonTurretIcon;point 0.5 0 0.5;frames 2;screen;quit");
		string[] screens = Host.Screens(output);
		Assert.Contains("text MoneyTextDisplay: 250\n", screens[0]);
		Assert.Contains("text MoneyTextDisplay: 100\n", screens[1]);
	}

	[Fact]
	public void CtrlClickAddsToTheSelectionAndItsBladesUpgradeThenSellEveryStructure()
	{
		string output = Host.Run(Start + Gatling + DeselectThenMine + "point 0.5 0.5 0.5;hold LeftControl;point 2.5 0.5 2.5;release LeftControl;"
			+ "mouse 524 450;frames 10;screen;" + PressAt(524, 334) + "screen;"
			// The upgrade closed the menu; it opens again at the last selected structure, the mine.
			+ "mouse 567 478;frames 10;screen;" + PressAt(567, 478) + "screen;quit");
		string[] screens = Host.Screens(output);
		Assert.Contains("label: Sell\n  label: 2 Structures\n  label:  $125\n", screens[0]);
		Assert.Contains("text MoneyTextDisplay: 0\n", screens[1]);
		Assert.Contains("label: Sell\n  label: 2 Structures\n  label:  $250\n", screens[2]);
		Assert.Contains("text MoneyTextDisplay: 250\n", screens[3]);
	}

	[Fact]
	public void ShiftClickSelectsTheRangeAndClearingTheSelectionClosesTheMenu()
	{
		string output = Host.Run(Start + Gatling + DeselectThenMine + "point 0.5 0.5 0.5;hold LeftShift;point 2.5 0.5 2.5;release LeftShift;"
			+ "mouse 567 478;frames 10;screen;mouse 1000 700;rightclick;frames 30;color RadialMenu/RadialMenuBlade(Clone);quit");
		// A click without Ctrl clears the selection, closing the menu at the gatling; it opens at the mine, the range's end.
		Assert.Contains("label: Sell\n  label: 2 Structures\n  label:  $125\n", Host.Screens(output)[0]);
		Assert.Contains("no element RadialMenu/RadialMenuBlade(Clone)", output);
	}

	[Fact]
	public void AdjustmentsTakeTheirPriceOnceApplyAndKeepTheirLimitPerWave()
	{
		string output = Host.Run(Start + "mouse 443 743;frames 15;screen;button AmmoResupplyIcon;frames 2;screen;button AmmoResupplyIcon;"
			+ "button ShieldRechargeIcon;button CreepBaitIcon;frames 2;screen;button ShieldRechargeIcon;"
			+ "button GoIcon;button TimeFastest;frames 400;button AmmoResupplyIcon;frames 2;screen;quit");
		string[] screens = Host.Screens(output);
		Assert.Contains("label: Price:\n  label:  $50\n  label: Limit 1 per Wave\n", screens[0]);
		// Bought once this wave, the resupply is held back though the money would do.
		Assert.Contains("label: AmmoResupplyIcon\n", screens[1]);
		Assert.Contains("text MoneyTextDisplay: 200\n", screens[1]);
		Assert.Contains("no button AmmoResupplyIcon", output);
		// Shield recharge ($100) and creep bait ($50): the bait doubles the score multiplier and raises creep power by half.
		Assert.Contains("log: Modified ScoreMultiplier to 2, power multiplier=1.5, current tier 1\n", output);
		Assert.Contains("text CreepPowerTextDisplay: 150%\n", screens[2]);
		Assert.Contains("text CityHealthDisplay: 100%\n", screens[2]);
		Assert.Contains("text MoneyTextDisplay: 50\n", screens[2]);
		// The shield again ($100 of $50) is out of reach.
		Assert.Contains("no button ShieldRechargeIcon", output);
		// The next wave the resupply is offered again.
		Assert.Contains("text WaveTextDisplay: 2 of 3\n", screens[3]);
		// The wave's bounty came in, raised a tenth by the bait (29 for 27); the resupply took its $50 again.
		Assert.Contains("Bounty Awarded 29", screens[3]);
		Assert.Contains("text MoneyTextDisplay: 29\n", screens[3]);
		Assert.Equal(2, Regex.Matches(output, "AmmoResupply\\(Clone\\)> purchased").Count);
	}

	static UpgradeInfo Info(int price, int tier, int maximumTier, bool scaleInitialPrice)
	{
		var info = new UpgradeInfo
		{
			CostScalerType = UpgradeInfo.EScaler.Custom, CustomScaler = new TierScaler { TierMultiplier = 0.1f },
			BaseUpgradeCost = 100, MaximumUpgradeTier = maximumTier, ScaleInitialPrice = scaleInitialPrice
		};
		// Set as the scene data would: the tier's setter stamps the running level's wave.
		typeof(UpgradeInfo).GetField("_InitialPurchasePrice", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(info, price);
		typeof(UpgradeInfo).GetField("_CurrentUpgradeTier", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(info, tier);
		return info;
	}

	// Upgrade prices (TierMultiplier 0.1, base 100): tier 0 $100, tier 1 $125 (130 rounded down), tier 2 $150. The sale
	// price is the purchase and every tier paid; a scaled purchase price at tier 2 is 50 + 10 + 22.
	[Theory]
	[InlineData(0, -1, false, 50, 100, true, 50)]
	[InlineData(2, -1, false, 50, 150, true, 275)]
	[InlineData(2, 2, false, 50, 0, false, 275)]
	[InlineData(2, 3, true, 82, 150, true, 307)]
	public void PricesFollowTheTierAndTheCap(int tier, int maximumTier, bool scaleInitialPrice, int purchase, int nextUpgrade, bool available, int sale)
	{
		UpgradeInfo info = Info(50, tier, maximumTier, scaleInitialPrice);

		Assert.Equal(purchase, info.InitialPurchasePrice);
		Assert.Equal(nextUpgrade, info.CurrentUpgradeCost);
		Assert.Equal(available, info.IsUpgradeAvailable);
		Assert.Equal(sale, info.SalePrice(true));
		Assert.Equal(sale, info.SalePrice(false));
	}
}
