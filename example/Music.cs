// The host's part: the music a scene holds, a top-level MusicManager playing the song's looping clip with a child
// manager for each of its energy variants. The clips are blank placeholders with a length, made once and shared by
// the scenes as the engine's assets are, so a scene's song that is already playing is not started again.
using UnityEngine;

static partial class Scenes
{
	static AudioClip[] SongClips;

	static MusicManager MusicVariant(string name, Transform parent, AudioClip clip)
	{
		MusicManager m = Make(name, parent, typeof(AudioSource), typeof(MusicManager)).GetComponent<MusicManager>();
		m.PrimarySegment.PrimaryClip = clip;
		return m;
	}

	/// The song: 32 s clips at 120 BPM, so 16 bars of 2 s; the tense variant is entered above energy 0.25 and left below
	/// 0.15, the critical one entered above 0.6 and left below 0.5.
	static void Music()
	{
		if (SongClips == null)
			SongClips = new[] { new AudioClip { name = "Theme", length = 32 }, new AudioClip { name = "ThemeTense", length = 32 }, new AudioClip { name = "ThemeCritical", length = 32 } };
		MusicManager song = MusicVariant("Music", null, SongClips[0]);
		song.PrimarySegment.BeatsPerMinute = 120;
		song.BaseVolume = 0.8f;
		MusicManager tense = MusicVariant("MusicTense", song.transform, SongClips[1]);
		MusicManager critical = MusicVariant("MusicCritical", song.transform, SongClips[2]);
		song.EnergyThresholdToSwitchUp = 0.25f;
		song.ManagerEnergyUp = tense;
		tense.EnergyThresholdToSwitchDown = 0.15f;
		tense.ManagerEnergyDown = song;
		tense.EnergyThresholdToSwitchUp = 0.6f;
		tense.ManagerEnergyUp = critical;
		critical.EnergyThresholdToSwitchDown = 0.5f;
		critical.ManagerEnergyDown = tense;
	}
}
