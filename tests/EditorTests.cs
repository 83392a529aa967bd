/*
 * Drives the game through Host.Run with a semicolon-separated script of commands (frames, clicks,
 * editors, buttons, screen dumps, creep positions, meshes, pixels, sliders, objects) and checks
 * the returned text transcript. Each command appears as "> command", which After uses to keep only
 * what follows it, and Host.LastScreen gives the last screen dump. Most scripts start the build
 * phase with Level1, edit, press GoIcon and wait before asking where creeps walk.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// The level-design editors that the host draws in the editor's place: the wave manager's, a path's, a layout
/// surface's, the game manager's inspector and the procedural colour inspectors.
public class EditorTests
{
	const string Level1 = "frames 3;click BuildPhaseButton;frames 60;";
	/// <summary>
	/// Adds a spawner in the Level editor and sets its path from None to AirPath.
	/// </summary>
	const string NewSpawner = "edit Level;button Add Spawner;button None (Path);button AirPath;";

	/// <summary>
	/// Cuts at the command's first echo; if it never ran, IndexOf gives -1 and Substring throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	static string After(string output, string command) { return output.Substring(output.IndexOf("> " + command)); }

	[Fact]
	public void ASpawnerAndAWaveAddedInTheWaveEditorSpawnTheirCreepsAtGo()
	{
		string output = Host.Run(Level1 + NewSpawner + "button Add Wave;button None (PathWave);button WedgeFormation Large Boss;frames 1;screen;"
			+ "button GoIcon;frames 150;where Crawler;quit");
		Assert.DoesNotContain("Changed delegate not available", After(output, "edit"));
		// Adding a wave must be recorded as an undoable change on Level.
		Assert.Contains("log: changed: Level (undo step)", After(output, "button Add Wave"));
		string screen = Host.LastScreen(output);
		Assert.Contains("button: AirPath (Path)", screen);
		Assert.Contains("label: Wave 4, Difficulty 0", screen);
		Assert.Contains("label: Wave Description\n  button: WedgeFormation Large Boss (PathWave)\n  label: Wave 2", screen);
		string where = After(output, "where");
		Assert.Contains("CrawlerSmall on FN Node1 path GroundPath", where);
		// Both spawners send creeps at Go: the small crawlers on GroundPath and the new large one
		// on AirPath.
		Assert.Contains("CrawlerLarge on FN Node1 path AirPath", where);
	}

	[Fact]
	public void ASpawnerAddedWithoutAWaveSpawnsNothingAndTheOthersWalkAtGo()
	{
		string output = Host.Run(Level1 + NewSpawner + "button GoIcon;frames 150;where Crawler;quit");
		Assert.DoesNotContain("exception", output);
		Assert.Contains("CrawlerSmall on FN Node1 path GroundPath", After(output, "where"));
	}

	[Fact]
	public void AnInternalWaveCreatedForASpawnerTakesTheFormationAdded()
	{
		string output = Host.Run(Level1 + NewSpawner + "button Wave 1, Difficulty 0;button Create Internal Wave;button Add Formation Block;button Add Formation;"
			+ "button WedgeIcon;button Boss;screen;button GoIcon;frames 150;where CrawlerBoss;quit");
		// The newline pins the end of the log line, so a longer name would not match.
		Assert.Contains("log: changed: Internal wave for AirPath\n", output);
		string screen = Host.LastScreen(output);
		Assert.Contains("label: Internal Formation Editor for AirPath", screen);
		// The selected wave's preview shows the internal wave's block with its delay buttons.
		Assert.Contains("button: Destroy Internal Wave", screen);
		Assert.Contains("button: <\n  button: >", screen);
		Assert.Contains("CrawlerBoss on FN Node1 path AirPath", After(output, "where"));
	}

	[Fact]
	public void AnInternalCopyLeavesTheSharedWaveAsItWasOnceDestroyed()
	{
		string output = Host.Run(Level1 + "edit Level;button Wave 1, Difficulty 0;button Copy for Internal Wave;button Boss;screen;button Destroy Internal Wave;"
			+ "button GoIcon;frames 150;where Crawler;quit");
		Assert.Contains("label: Internal Formation Editor for GroundPath", Host.LastScreen(output));
		string where = After(output, "where");
		Assert.Contains("CrawlerSmall on FN Node1 path GroundPath", where);
		// With the copy destroyed, Go spawns from the shared wave, so the Boss chosen in the copy
		// never reaches it.
		Assert.DoesNotContain("CrawlerBoss", where);
	}

	[Fact]
	public void ANodeAddedToThePathMovesTheCreepsRoute()
	{
		// GroundPathDetour's node is added to GroundPath, moved up one place, and the nodes
		// renamed in their new order.
		string output = Host.Run(Level1 + "edit GroundPath;edit GroundPathDetour;button Add Selected Path Node(s);button Name: GroundPathDetour;button Move Up;"
			+ "button Rename Node(s);screen;button GoIcon;frames 280;where CrawlerSmall on FN Node1;quit");
		Assert.Contains("label: Name: PathNode3\n  label: Name: PathNode4\n  label: Name: PathNode5\n", Host.LastScreen(output));
		Assert.Contains("PathPhysicalLength=35.1", output);
		// The detour at z -10 between the third and the last node draws the leading creep off the straight line at z -6.
		float[] z = Regex.Matches(After(output, "where"), @" at \(-?[\d.]+, -?[\d.]+, (-?[\d.]+)\)").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
		Assert.True(z.Min() < -9, "a creep walks the detour");
	}

	[Fact]
	public void ACellMarkedInTheLayoutEditorLosesItsTileOnRebuildAndTakesNoStructure()
	{
		// The first cell button is the corner cell 0 0, at -3.5 0 -3.5 on the foundation centred on the origin.
		string output = Host.Run(Level1 + "edit Foundation;button C;button Rebuild;mesh Foundation;mesh FoundationWalls;screen;"
			+ "button GatlingTurretIcon;point -3.5 0 -3.5;frames 2;screen;point -2.5 0 -3.5;frames 2;screen;quit");
		Assert.Contains("mesh Foundation: Consted on Foundation, 252 vertices, 126 triangles in 1 submeshes", output);
		Assert.Contains("mesh FoundationWalls: Consted on FoundationWalls, 88 vertices", output);
		string[] screens = output.Split("screen:");
		// Splitting on "screen:" puts the text before the first dump at index 0, so 1 to 3 are the
		// dumps in order; cells 1 apart from -3.5 make 8 by 8, and 63 still show C.
		Assert.Equal(63, Regex.Matches(screens[1], "button: C\n").Count);
		// The turret on the marked cell leaves the money at 250, while the neighbour at -2.5 costs
		// 100.
		Assert.Contains("text MoneyTextDisplay: 250\n", screens[2]);
		Assert.Contains("text MoneyTextDisplay: 150\n", screens[3]);
	}

	[Fact]
	public void TheGameManagersInspectorAddsTheDefaultColoursAndKeepsWhatIsSet()
	{
		string output = Host.Run("object GameManager;edit GameManager;object GameManager;quit");
		// Before the inspector opens, the dump has none of the default named colours.
		Assert.DoesNotContain("named colour Title", output.Substring(0, output.IndexOf("> edit")));
		string after = After(output, "edit");
		Assert.Contains("named colour Title 0 1 1 1\n", after);
		Assert.Contains("named colour UpgradeUnaffordable 1 0 0 1\n", after);
		Assert.Contains("named colour PreviewButtonActive 1 1 1 1\n", after);
		Assert.Contains("named float NormalizedFontSizeLarge 0.015\n", after);
	}

	[Fact]
	public void TheValueAndMixerInspectorsChangeSettingsAndTheTextureFollows()
	{
		// Sliders 0 to 9 are the viewer's; the inspector's follow: Orange's colour channels, then the mixer's layers.
		string output = Host.Run("pixel SurfaceRamp 0 0;edit Orange;slider 11 1;frames 1;pixel SurfaceRamp 0 0;edit SurfaceMixer;screen;slider 28 0;frames 1;"
			+ "pixel SurfaceRamp 0 0;quit", firstScene: "ModelViewer");
		Assert.Contains("label: _Glow_Tint\n  button: ReferencedValue: Orange (Value)", output);
		Assert.Contains("slider 28: 0.5 (0..1)", output);
		string[] pixels = Regex.Matches(output, "pixel SurfaceRamp 0 0: .*").Select(m => m.Value).ToArray();
		// Slider 11 raises green from 0.75 to 1 and slider 28 at 0 raises blue from 0.5 to 1, each
		// showing after one frame.
		Assert.Equal(new[] { "pixel SurfaceRamp 0 0: 1 0.75 0.5 1", "pixel SurfaceRamp 0 0: 1 1 0.5 1", "pixel SurfaceRamp 0 0: 1 1 1 1" }, pixels);
	}
}
