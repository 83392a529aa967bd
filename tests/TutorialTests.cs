/*
 * Drives the tutorial's popup chain, continuous mode's waves, the in-game menu, and the
 * Translator's text loading. Many scripts insert "button Ok" because play waits until each
 * tutorial popup is dismissed. Screens splits the output on "screen:", so index 1 is the first
 * printed screen and index 0 is everything before it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// The tutorial level, continuous mode's waves, the in-game menu and the Translator's text.
public class TutorialTests
{
	const string ToTutorial = "frames 3;click TutorialButton;frames 60;";
	/// <summary>
	/// Builds a Gatling turret at 0.5, 0, 0.5 and presses Go. The tutorial tests replace its
	/// "frames 5;" to dismiss the popup that the build raises.
	/// </summary>
	const string BuildAndGo = "button GatlingTurretIcon;point 0.5 0 0.5;frames 5;button GoIcon;";

	static string Screens(string output, int i) { return output.Split("screen:")[i]; }

	[Fact]
	public void TutorialShowsTranslatedPopupsInTurnAndHighlightsUnusedTools()
	{
		string output = Host.Run(ToTutorial + "screen;button Ok;frames 3;screen;button GatlingTurretIcon;point 0.5 0 0.5;frames 5;screen;quit");
		Assert.Contains("label: Build Your First Turret\n", Screens(output, 1));
		Assert.Contains("label: Creeps are coming for the city.", Screens(output, 1));
		// While the popup is open nothing can be built.
		Assert.DoesNotContain("GatlingTurretIcon", Screens(output, 1));
		Assert.DoesNotContain("Build Your First Turret", Screens(output, 2));
		// Once the first popup is dismissed, the tool not yet used is highlighted.
		Assert.Contains("highlight: GatlingTurretIcon\n", Screens(output, 2));
		Assert.Contains("label: Turret Built\n", Screens(output, 3));
	}

	[Fact]
	public void AlphasEnergySpecialWaitsForTheWaveTheTutorialGivesIt()
	{
		string output = Host.Run(ToTutorial + "button Ok;" + BuildAndGo.Replace("frames 5;", "frames 5;button Ok;")
			+ "button TimeFastest;frames 400;button TimeNormal;frames 30;rightclick CommanderPanelAnchor1/CommanderPanel(Clone);frames 3;screen;quit");
		// At wave 2 Alpha holds the energy the special costs, which comes at wave 3: the right click on its panel does nothing.
		Assert.Contains("text WaveTextDisplay: 2 of 3\n", Screens(output, 1));
		// Alpha's energy bar is at least half full, yet no boost is applied.
		Assert.Matches(@"bar CommanderPanelAnchor1/CommanderPanel\(Clone\)/EnergyStatusBar: 0\.[5-9]", Screens(output, 1));
		Assert.DoesNotContain("Applying boost", output);
	}

	[Fact]
	public void TutorialWaitsForOkBetweenPopupsAndGoesContinuousAtItsWave()
	{
		// The 760 frames carry the tutorial to wave 2, where its popups wait.
		string output = Host.Run(ToTutorial + "button Ok;" + BuildAndGo.Replace("frames 5;", "frames 5;button Ok;") + "frames 760;screen;button Ok;frames 2;screen;quit");
		string first = Screens(output, 1), second = Screens(output, 2);
		Assert.Contains("text WaveTextDisplay: 2 of 3\n", first);
		// Three popups are due at wave 2; one shows at a time.
		Assert.Contains("label: Structures Available\n", first);
		Assert.DoesNotContain("Personal Turret Ready", first);
		Assert.Contains("label: Personal Turret Ready\n", second);
		// From wave 2 the waves run on their own: no Go button.
		Assert.DoesNotContain("GoIcon", first + second);
	}

	[Fact]
	public void AMicroStructureBuiltAtWave3ShowsItsPopup()
	{
		// Past wave 2's three popups to wave 3, past its two, then a meteor mine from the micro-structure radial menu.
		string output = Host.Run(ToTutorial + "button Ok;" + BuildAndGo.Replace("frames 5;", "frames 5;button Ok;") + "frames 760;button Ok;frames 2;button Ok;frames 2;"
			+ "button Ok;frames 452;button Ok;frames 2;button Ok;frames 2;screen;point 2.5 0 2.5;frames 30;click RadialMenuBlade(Clone);frames 30;screen;quit");
		Assert.Contains("text WaveTextDisplay: 3 of 3\n", Screens(output, 1));
		Assert.DoesNotContain("Micro Structure Built", Screens(output, 1));
		Assert.Contains("label: Micro Structure Built\n", Screens(output, 2));
	}

	[Fact]
	public void InContinuousModeTheNextWaveFollowsWithAnAmmoReport()
	{
		string output = Host.Run("frames 3;click ContinuousButton;frames 60;button GatlingTurretIcon;point 0.5 0 0.5;frames 450;screen;quit");
		string screen = Host.LastScreen(output);
		Assert.Contains("text WaveTextDisplay: 2 of 3\n", screen);
		Assert.Contains("Commander Ammo Received", screen);
		Assert.DoesNotContain("GoIcon", output);
	}

	[Fact]
	public void MenuPausesTimeWhileOpenAndStoresItsVolumes()
	{
		string prefs = System.IO.Path.GetTempFileName();
		string output = Host.Run("frames 3;click BuildPhaseButton;frames 60;" + BuildAndGo + "frames 60;button MENU;frames 2;where Crawler;frames 30;where Crawler;" +
			"slider 0 0.25;slider 1 0.5;button Ok;frames 30;where Crawler;quit", prefs);
		// Keeps the text after each "where Crawler" up to the next prompt. Two reads while the
		// menu is open must match because time is paused. The read after Ok must differ.
		string[] where = output.Split("> where Crawler").Skip(1).Select(w => w.Substring(0, w.IndexOf("\n>"))).ToArray();
		Assert.Contains(" at (", where[0]);
		Assert.Equal(where[0], where[1]);
		Assert.NotEqual(where[1], where[2]);
		string stored = File.ReadAllText(prefs);
		// The menu writes its sliders under the same prefs keys the options panel uses.
		Assert.Contains("OptionsMasterVolume\t0.25", stored);
		Assert.Contains("OptionsMusicVolume\t0.5", stored);
	}

	[Theory]
	[InlineData("Restart", "Level1")]
	[InlineData("Exit to Level Select", "UISentinelsLevelSelect")]
	public void MenuButtonsLoadTheirLevel(string button, string level)
	{
		string output = Host.Run("frames 3;click BuildPhaseButton;frames 60;button MENU;button " + button + ";frames 5;quit");
		// The search starts after the button press, so the earlier transition to Level1 from the
		// main menu cannot match.
		Assert.Contains("Transitioning to " + level, output.Substring(output.IndexOf("> button " + button)));
	}

	[Fact]
	public void EscapeInALevelQuitsTheProgram()
	{
		// Escape in a level ends the program just as the Quit button does.
		string output = Host.Run("frames 3;click BuildPhaseButton;frames 60;key Escape;frames 3;screen");
		Assert.DoesNotContain("screen:", output);
		Assert.EndsWith("quit\n", output);
	}

	[Fact]
	public void AKeyTheTranslatorDoesNotHoldShowsTheKeyItself()
	{
		string screen = Host.LastScreen(Host.Run("frames 3;click BuildPhaseButton;frames 60;button MENU;frames 2;screen;quit"));
		// The Translator holds no text for this key, so the label shows the key itself.
		Assert.Contains("label: Menu\n", screen);
	}

	[Fact]
	public void TextFileSkipsCommentsAndJoinsBracedLines()
	{
		// Lines starting with "//" are skipped, and "no key here" has no '=' and is dropped.
		// Body's braced value joins its inner lines with \r\n and keeps "Sum=2+2" whole, so three
		// values remain: Title, Body and After.
		Text.KeyedTextFromTXTFile file = new Text.KeyedTextFromTXTFile
		{
			TextFile = new TextAsset("// Note=not a value\r\n// A value opened with { spans lines\r\nTitle=Hold the Line\r\nno key here\r\nBody={\r\nFirst line\r\nSum=2+2\r\n}\r\nAfter=done\r\n")
		};
		file.AssureUpdated();
		Assert.Null(file.Find("// Note"));
		Assert.Equal("Hold the Line", file.Find("Title").Text);
		Assert.Equal("First line\r\nSum=2+2", file.Find("Body").Text);
		Assert.Equal("done", file.Find("After").Text);
		Assert.Equal(3, file.Values.Length);
	}

	[Fact]
	public void TextSetDirectlyIsKeptWhenAPostProcessIsSet()
	{
		Translator.Translation translation = new Translator.Translation("Title");
		translation.Text = "Hold the Line";
		// The set text has no spaces at either end, so Trim cannot change it. The test checks that
		// the text is still returned after the delegate is assigned.
		translation.DelegatePostProcessText = (ref string text) => text = text.Trim();
		Assert.Equal("Hold the Line", translation.Text);
	}
}
