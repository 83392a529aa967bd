using System.Text.RegularExpressions;
using Xunit;

public class MusicTests
{
	/// The line `audio` printed for the named AudioSource, last time it was typed.
	static string Source(string output, string name) { return Regex.Matches(output, "\n  " + name + ": .*")[^1].Value.Trim(); }

	[Fact]
	public void MenuMusicPlaysAndKeepsPlayingAcrossASceneLoad()
	{
		string output = Host.Run("frames 3;audio;click BuildPhaseButton;frames 60;audio;quit");
		Assert.Single(Regex.Matches(output, "log: Playing <MusicManager named Music><Primary Segment=Theme, NumBars=16, BPM=120>"));
		Assert.StartsWith("Music: Theme playing loop time 0.133 ", Source(output.Substring(0, output.IndexOf("> click")), "Music"));
		Assert.StartsWith("Music: Theme playing loop time 2.2 ", Source(output, "Music"));
		Assert.Single(Regex.Matches(output.Substring(output.LastIndexOf("audio:")), "  Music: "));
	}

	[Fact]
	public void VolumeIsFadeTimesMusicTimesMasterTimesBaseVolumeAndFollowsTheSliders()
	{
		string output = Host.Run("frames 3;audio;click OptionsButton;frames 2;slider 0 0.5;slider 1 0.25;frames 1;audio;quit");
		Assert.EndsWith("volume 0.32", Source(output.Substring(0, output.IndexOf("> click")), "Music"));
		Assert.Contains("audio: listener volume 0.5\n", output);
		Assert.EndsWith("volume 0.08", Source(output, "Music"));
	}

	[Fact]
	public void StopFadesTheMusicOutAndRemovesIt()
	{
		string output = Host.Run("frames 3;click BuildPhaseButton;frames 60;button GoIcon;frames 400;button GoIcon;frames 400;button GoIcon;frames 60;audio;frames 130;audio;quit");
		string fading = output.Substring(0, output.LastIndexOf("> frames 130"));
		Assert.Matches("volume 0\\.[01]", Source(fading, "Music"));
		Assert.DoesNotContain("Transitioning out and killing Music", fading);
		Assert.Contains("warning: Transitioning out and killing Music", output);
		Assert.DoesNotContain("  Music: ", output.Substring(output.LastIndexOf("audio:")));
	}
}
