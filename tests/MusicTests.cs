/*
 * Checks the music system through the "audio" command, which lists each AudioSource with clip,
 * state, loop time and volume, and through log lines. It covers menu music surviving a scene load,
 * volume following the sliders, cross-fading to the tense variant on a bar boundary as energy
 * rises, and the fade-out and removal on stop. Source finds the latest listing line for one
 * source, and Wave plays a whole wave at fastest speed.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class MusicTests
{
	const string ToLevel1 = "frames 3;click BuildPhaseButton;frames 60;";
	const string Wave = "button GoIcon;button TimeFastest;frames 400;";

	/// The line `audio` printed for the named AudioSource, last time it was typed.
	static string Source(string output, string name) { return Regex.Matches(output, "\n  " + name + ": .*")[^1].Value.Trim(); }

	[Fact]
	public void MenuMusicPlaysAndKeepsPlayingAcrossASceneLoad()
	{
		string output = Host.Run("frames 3;audio;click BuildPhaseButton;frames 60;audio;quit");
		// Only one "Playing" log appears, so the scene load did not restart the music.
		Assert.Single(Regex.Matches(output, "log: Playing <MusicManager named Music><Primary Segment=Theme, NumBars=16, BPM=120>"));
		Assert.StartsWith("Music: Theme playing loop time 0.133 ", Source(output.Substring(0, output.IndexOf("> click")), "Music"));
		// The loop time grows from 0.133 before the click to 2.2 afterwards, and the last listing
		// holds a single Music source, so the same source kept playing without a duplicate.
		Assert.StartsWith("Music: Theme playing loop time 2.2 ", Source(output, "Music"));
		Assert.Single(Regex.Matches(output.Substring(output.LastIndexOf("audio:")), "  Music: "));
	}

	[Fact]
	public void VolumeIsTheFadeToBaseVolumeTimesMusicTimesMasterAndFollowsTheSliders()
	{
		string output = Host.Run("frames 3;audio;click OptionsButton;frames 2;slider 0 0.5;slider 1 0.25;frames 1;audio;quit");
		// The source reads 0.4 before the sliders move. After master 0.5 and music 0.25 it reads
		// 0.1, while the listener takes the master value of 0.5.
		Assert.EndsWith("volume 0.4", Source(output.Substring(0, output.IndexOf("> click")), "Music"));
		Assert.Contains("audio: listener volume 0.5\n", output);
		Assert.EndsWith("volume 0.1", Source(output, "Music"));
	}

	[Fact]
	public void EnergyAboveAVariantsThresholdCrossFadesToItAtTheNextBar()
	{
		string output = Host.Run(ToLevel1 + Wave + "button GoIcon;button TimeFastest;frames 200;audio;quit");
		// No transition happens during the first wave. The rise in energy during the second wave
		// triggers it.
		Assert.DoesNotContain("Transitioning from", output.Substring(0, output.LastIndexOf("> button GoIcon")));
		Match from = Regex.Match(output, "log: Transitioning from <MusicManager named Music>.* to <MusicManager named MusicTense>.*\nlog: audio.time=([\\d.]+), .*\nlog: Setting CrossFadeTime to ([\\d.]+)\n");
		Assert.True(from.Success);
		float time = float.Parse(from.Groups[1].Value, CultureInfo.InvariantCulture), bar = float.Parse(from.Groups[2].Value, CultureInfo.InvariantCulture);
		// A bar counts as 2 s here, so the cross fade must be set to the next even second after
		// the logged audio time. For example, a time of 5.3 must give 6.
		Assert.True(bar % 2 == 0 && bar > time && bar <= time + 2, "the next bar of 2 s after " + time + ", not " + bar);
		Assert.Contains("log: Starting cross fade\nlog: Playing <MusicManager named MusicTense>", output.Substring(from.Index));
		Assert.StartsWith("Music: Theme stopped", Source(output, "Music"));
		Assert.StartsWith("MusicTense: ThemeTense playing loop", Source(output, "MusicTense"));
	}

	[Fact]
	public void EnergyRisingInTheClipsLastBarCrossFadesWhenTheLoopRestarts()
	{
		// 375 more frames before the waves put the switch at 30.6 s of the 32 s clip.
		string output = Host.Run("frames 3;click BuildPhaseButton;frames 435;" + Wave + "button GoIcon;button TimeFastest;" + string.Concat(Enumerable.Repeat("frames 10;audio;", 12)) + "quit");
		// A CrossFadeTime of 0 marks a switch that falls in the clip's last bar. Until the cross
		// fade starts, MusicTense has no clip and is stopped. It then plays from the loop's start,
		// at 0.167.
		string waiting = output.Substring(output.IndexOf("log: Setting CrossFadeTime to 0\n"));
		Assert.Contains("\n  MusicTense: no clip stopped", waiting.Substring(0, waiting.IndexOf("log: Starting cross fade")));
		Assert.StartsWith("MusicTense: ThemeTense playing loop time 0.167 ", Regex.Match(waiting, "MusicTense: ThemeTense .*").Value);
	}

	[Fact]
	public void StopFadesTheMusicOutAndRemovesIt()
	{
		// Three waves are played, then twenty listings are taken 30 frames apart, so the stop and
		// its fade fall between listings.
		string output = Host.Run(ToLevel1 + Wave + Wave + "button GoIcon;button TimeFastest;" + string.Concat(Enumerable.Repeat("frames 30;audio;", 20)) + "quit");
		Match kill = Regex.Match(output, "warning: Transitioning out and killing (Music\\w*)");
		Assert.True(kill.Success);
		// These are the volumes of the killed source in every listing before the kill warning. The
		// last must be above zero and below the one before it, so the sound faded and was not cut
		// off.
		float[] volumes = Regex.Matches(output.Substring(0, kill.Index), "\n  " + kill.Groups[1].Value + ": \\w+ playing loop time [\\d.]+ volume ([\\d.]+)")
			.Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
		Assert.True(0 < volumes[^1] && volumes[^1] < volumes[^2], "fading: " + string.Join(", ", volumes));
		// After the kill no Music source of any variant is listed.
		Assert.DoesNotContain("  Music", output.Substring(output.LastIndexOf("audio:")));
	}
}
