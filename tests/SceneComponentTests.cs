using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// The scene components of Level1, the model viewer and the Vehicle scene: animation managers and per-frame modifiers,
/// path particles, item slots, material swaps, render queues and movies, weapon and projectile sounds, the ramp texture,
/// late instantiation and the vehicle.
[Collection("Frames in process")]
public class SceneComponentTests
{
	/// What the host printed for each command, in order, each starting with the command.
	static string[] Replies(string output) { return output.Split("\n> ").Skip(1).ToArray(); }

	static float[] Numbers(string text, string pattern)
	{
		return Regex.Match(text, pattern).Groups.Cast<Group>().Skip(1).Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
	}

	[Fact]
	public void BeaconPlaysItsClipsInSequenceThenIdlesAndTheFlashHoldsPlaysOnceAndGoes()
	{
		string[] r = Replies(Host.Run("frames 3;object Beacon;object LevelStartFlash;frames 28;object Beacon;object LevelStartFlash;"
			+ "frames 16;object Beacon;object LevelStartFlash;object BeaconMarker;quit", null, "Level1"));
		Assert.Contains("BeaconRise speed 1\n    playing", r[1]);
		Assert.DoesNotContain("BeaconFlash speed 1\n    playing", r[1]);
		// Paused: the flash stands still for its first second.
		Assert.Contains("Flash speed 0\n    playing at 0 of", r[2]);
		// The flash lasts twice its clip, the beacon's flash the next in sequence.
		Assert.Contains("BeaconFlash speed 0.5\n    playing", r[4]);
		Assert.DoesNotContain("BeaconRise speed 1\n    playing", r[4]);
		Assert.Contains("Flash speed 2\n    playing", r[5]);
		// After the sequence the default clip; the flash destroyed itself once done.
		Assert.Contains("BeaconIdle speed 1\n    playing", r[7]);
		Assert.Contains("no object LevelStartFlash", r[8]);
		// Twice its size, facing the main camera at (0, 20, -20); its marker moved out to the HUD camera's view.
		Assert.Contains("at (0.0, 4.0, 0.0), facing (0.0, 0.6, -0.8), scale (2.0, 2.0, 2.0)", r[7]);
		Assert.Contains("at (0.0, 2.8, 25.5)", r[9]);
	}

	[Fact]
	public void PathsStreamTheirColouredParticlesLateElementsComeAtTheirFrameAndGroundCreepsWearASkin()
	{
		string[] r = Replies(Host.Run("frames 3;where LevelBanner;frames 8;where LevelBanner;object UnitParticle _Color;frames 3;object UnitParticle;"
			+ "button GoIcon;frames 100;object CrawlerSmall on FN Node1 path GroundPath;object FlyerSmall on FN Node1 path AirPath;quit", null, "Level1"));
		Assert.DoesNotContain("LevelBanner at", r[1]);
		Assert.Contains("LevelBanner at (0.0, 6.0, 8.0)", r[3]);
		// The air path: one particle each 3 units of its 31, 3 above it, coloured by the wave manager, drawn a queue later.
		Assert.Contains("particles 11:", r[4]);
		Assert.All(Regex.Matches(r[4], @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\) size").Select(m => Numbers(m.Value, @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)")),
			p => { Assert.InRange(p[1], 2.9f, 3.1f); Assert.InRange(p[2], 6.9f, 7.1f); });
		Assert.Matches(@"_Color (?!0 0 0 0)[\d.]+ [\d.]+ [\d.]+ 1\n    render queue 2001", r[4]);
		float x0 = Numbers(r[4], @"particles 11: \((-?[\d.]+),")[0], x1 = Numbers(r[6], @"particles 11: \((-?[\d.]+),")[0];
		Assert.True(x1 > x0, "the particles flow along the path");
		Assert.Matches(@"material CrawlerSmall(Rust|Moss)\(Clone\)", r[9]);
		Assert.Contains("material FlyerSmall (Instance)", r[10]);
	}

	[Fact]
	public void CannonSlotsEmptyWhenItFiresAndRefillAsItReloadsWhileItsShellWhistles()
	{
		string[] r = Replies(Host.Run("frames 3;button CannonTurretIcon;point 0.5 0 -3.5;frames 2;rightclick;object AmmoSlotsFilled;object AmmoSlotsEmpty;"
			+ "button GoIcon;frames 85;object AmmoSlotsFilled;object AmmoSlotsEmpty;object CannonShell(Clone);frames 35;object AmmoSlotsFilled;object CannonShell(Clone);quit", null, "Level1"));
		Assert.Contains("particles 1: (0, 0, 0) size 2", r[5]);
		Assert.Contains("particles 0:", r[6]);
		Assert.Contains("particles 0:", r[9]);
		Assert.Contains("particles 1: (0, 0, 0) size 2", r[10]);
		Assert.Contains("audio ShellWhistle: playing, volume 1, looping", r[11]);
		Assert.Contains("particles 1:", r[13]);
		Assert.Contains("audio ShellWhistle: stopped, volume 0", r[14]);
	}

	[Fact]
	public void GatlingSpinsUpLoopsItsFireRisingAndFadesToItsSpinDown()
	{
		string[] r = Replies(Host.Run("frames 3;button GatlingTurretIcon;point 0.5 0 -3.5;frames 2;rightclick;button GoIcon;"
			+ "frames 73;object Gun;frames 18;object Gun;frames 13;object Gun;frames 21;object Gun;quit", null, "Level1"));
		Assert.Contains("audio GatlingSpinUp: playing", r[7]);
		Assert.True(Numbers(r[7], @"GatlingFire: playing, volume ([\d.]+), looping")[0] < 0.5f, "the loop ramps up under the spin-up");
		Assert.Contains("audio GatlingFire: playing, volume 1, looping\n  audio GatlingSpinUp: stopped", r[9]);
		Assert.Contains("audio GatlingSpinDown: playing", r[11]);
		Assert.True(Numbers(r[11], @"GatlingFire: playing, volume ([\d.]+), looping")[0] < 1, "the loop fades out");
		Assert.Contains("audio GatlingFire: stopped", r[13]);
	}

	[Fact]
	public void RampProcessorFillsItsTextureFromItsCurvesAndTheBannerPlaysItsMovieInItsOwnQueue()
	{
		string[] r = Replies(Host.Run("frames 2;pixel LightRamp 0 0;pixel LightRamp 16 0;pixel LightRamp 31 31;button LeftArrowButton;frames 8;object Banner;frames 4;object Banner;quit", null, "ModelViewer"));
		// Across: orange times the eased 0..1 curve; down: 1 falling to 0.5.
		Assert.Contains("pixel LightRamp 0 0: 0 0 0 1", r[1]);
		Assert.Contains("pixel LightRamp 16 0: 0.5 0.25 0 1", r[2]);
		Assert.Contains("pixel LightRamp 31 31: 0.5 0.25 0 1", r[3]);
		Assert.Contains("render queue 2001\n    movie BannerMovie stopped", r[6]);
		Assert.Contains("movie BannerMovie playing, looping", r[8]);
	}

	[Fact]
	public void VehicleDrivesLosesControlOnTheWallRegainsItAndItsCameraTrailsOnItsTether()
	{
		string output = Host.Run("frames 2;axis Vertical 1;frames 30;where Vehicle;frames 28;object Vehicle;object VehicleBody;frames 6;object VehicleBody;"
			+ "frames 20;object Vehicle;object VehicleBody;quit", null, "Vehicle");
		string[] r = Replies(output);
		// The arena with the wall is loaded into the scene on its first frame.
		Assert.Contains("log: Instantiated scene VehicleArena count=0", output);
		float body = Numbers(r[3], @"VehicleBody at \(0\.0, 0\.5, ([\d.]+)\)")[0], cam = Numbers(r[3], @"VehicleCamera at \(0\.0, [\d.]+, (-?[\d.]+)\)")[0];
		Assert.True(body > 5, "the vertical axis drives it forward");
		// The camera's mount is 6 behind the body; the camera trails it, at most its tether (2 at full speed) away.
		Assert.InRange(body - 6 - cam, 0.5f, 2.05f);
		// The wall at z 30: control lost with its clip and begin sound, the impact clip plays.
		Assert.Contains("ControlLost speed 1\n    playing", r[5]);
		Assert.Contains("ImpactScaleTimeByEnergy speed", r[5]);
		Assert.Contains("audio ControlLostBegin: playing", r[6]);
		Assert.Contains("audio ControlLostLoop: playing", r[8]);
		// About half a second later control is back: its clip, the end sound and the engine.
		Assert.Contains("ControlRegained speed 1\n    playing", r[10]);
		Assert.Contains("audio ControlLostEnd: playing", r[11]);
		Assert.Contains("audio EngineHum: playing", r[11]);
	}

	[Fact]
	public void MouseTurnsTheTurretAndTheDriveWithItAndTheHorizontalAxisSlidesSideways()
	{
		string[] r = Replies(Host.Run("frames 2;axis Mouse X 1;frames 10;axis Mouse X 0;axis Vertical 1;frames 20;where VehicleBody;"
			+ "axis Vertical 0;axis Horizontal -1;frames 20;where VehicleBody;object Vehicle;quit", null, "Vehicle"));
		float[] a = Numbers(r[6], @"VehicleBody at \((-?[\d.]+), 0\.5, (-?[\d.]+)\)"), b = Numbers(r[10], @"VehicleBody at \((-?[\d.]+), 0\.5, (-?[\d.]+)\)");
		// Ten frames of 4 degrees: it drives 40 degrees right of ahead.
		Assert.InRange(a[0] / a[1], 0.7f, 1);
		// Then left of the turret's view: back toward x 0 while still going on.
		Assert.True(b[0] < a[0] && b[1] > a[1]);
		// The horizontal clips follow the horizontal axis, the vertical ones the fading vertical axis.
		Assert.Contains("HorizontalAxisNeg speed 0\n    playing at 0.905", r[11]);
		Assert.Contains("VerticalAxisPos speed 0\n    playing at 0.086", r[11]);
	}

	[Fact]
	public void ALightHitWhileTheVehicleIsOutOfControlLeavesItOutOfControl()
	{
		Host.Load("Vehicle");
		Vehicle vehicle = (Vehicle)Object.FindObjectOfType(typeof(Vehicle));
		vehicle.ControlLossTime = 1;
		// A crate just ahead, met at 5 units a second: an impact too light to take control on its own.
		new GameObject("Crate", typeof(Collider)).transform.position = vehicle.PhysicsBody.transform.position + new Vector3(0, 0, 1.2f);
		vehicle.PhysicsBody.velocity = new Vector3(0, 0, 5);
		for (int i = 0; i < 6; i++) Player.Frame();
		Assert.False(vehicle.IsInControl);

		Host.Unload();
	}
}
