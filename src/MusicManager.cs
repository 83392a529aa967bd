/*
 * Runs background music as a set of MusicManager components that share static lists and are driven
 * once per frame by UpdateStatic, registered with BaseGameManager. Top-level managers queue
 * themselves at Start, and UpdateStatic moves them into Managers, where index 0 is the next to
 * play, then calls InternalUpdate on each. A manager under a MusicManager parent belongs to the
 * same song. An Energy switch to such a manager arms a crossfade at the next bar boundary, while a
 * switch to another song fades the current one out and destroys it. Volume slides toward
 * BaseVolume or 0 and is scaled by the user options.
 */
using LandaVel;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[AddComponentMenu("Studio Scripts/MusicManager")]
public class MusicManager : AdvancedMonoBehavior
{
	/// <summary>
	/// The manager that counts as playing; energy switches and new transitions start from it.
	/// </summary>
	static MusicManager ManagerBeingPlayed;

	/// <summary>
	/// Managers holds live managers with the next to play at index 0. NewManagers holds top-level
	/// managers queued by Start until UpdateStatic adopts them. DyingManagers holds managers fading
	/// out, whose top parent is destroyed once silent.
	/// </summary>
	static  System.Collections.Generic.List<MusicManager> Managers = new System.Collections.Generic.List<MusicManager>();
	static  System.Collections.Generic.List<MusicManager> NewManagers = new System.Collections.Generic.List<MusicManager>();
	static  System.Collections.Generic.List<MusicManager> DyingManagers = new System.Collections.Generic.List<MusicManager>();

	[System.Serializable]
	public class Segment
	{
		public AudioClip PrimaryClip;
		[SerializeField]
		private int _BeatsPerMinute;

		public int BeatsPerMinute
		{
			// A segment without its own positive BPM takes its parent manager's primary segment
			// BPM, so child segments of one song share one tempo.
			get
			{
				if (_BeatsPerMinute > 0) { return _BeatsPerMinute; }
				if (Owner && Owner.ParentManager) { return Owner.ParentManager.PrimarySegment.BeatsPerMinute; }
				return _BeatsPerMinute;
			}
			set
			{
				_BeatsPerMinute = value;
			}
		}
		[SerializeField]
		int _NumberOfBars = 12;
		public int NumberOfBars
		{
			get
			{
				// With a tempo and a clip, the bar count is derived at four beats per bar: a
				// 96-second clip at 120 BPM gives 96/60*120/4 = 48 bars; otherwise the serialized
				// value is used.
				int bpm = BeatsPerMinute;
				if (bpm > 0 && PrimaryClip)
				{
					return (int)((PrimaryClip.length / 60) * bpm / 4f);
				}

				return _NumberOfBars;
			}
			set
			{
				_NumberOfBars = value;
			}
		}
		internal MusicManager Owner;
		internal float BarLength
		{
			get
			{
				// Without a clip a bar counts as one second.
				if (!PrimaryClip) { return 1; }
				return PrimaryClip.length / NumberOfBars;
			}
		}
		public float ProportionOfBarForCrossFade = 0.25f;
		internal float TransitionToLength { get { return BarLength * ProportionOfBarForCrossFade; } }

		public override string ToString()
		{
			string str = string.Empty;
			if (PrimaryClip)
			{
				str += PrimaryClip.name;
				str += ", NumBars=" + NumberOfBars;
				str += ", BPM=" + BeatsPerMinute;
			}
			else
			{
				str += "No Clip";
			}
			return str;
		}
	}
	public Segment PrimarySegment = new Segment();

	enum EState
	{
		None, TransitionIn, Playing, TransitionOut
	}
	EState State = EState.None;

	public float EnergyThresholdToSwitchUp;
	public MusicManager ManagerEnergyUp;
	public float EnergyThresholdToSwitchDown;
	public MusicManager ManagerEnergyDown;

	// 0 volume = muted, 1f = max volume
	public float BaseVolume = 1f;

	MusicManager[] _Managers;
	internal static float Energy;
	float _Energy;
	MusicManager _ManagerBeingPlayed;

	float CrossFadeTime = -1;

	AutoSlideAndDecayFloat Volume = new AutoSlideAndDecayFloat(1f, 0f, 0f);

	void Start()
	{
		PrimarySegment.Owner = this;
		// Playing a music scene straight from the editor with no GameManager creates one, with an
		// AudioListener, on a new GameObject.
		if (Application.isEditor && !GameManager.Singleton && Application.isPlaying)
		{
			GameObject obj = new GameObject();
			obj.AddComponent<AudioListener>();
			obj.AddComponent<GameManager>();
		}
		Volume = new AutoSlideAndDecayFloat(BaseVolume, 0.2f, 0.2f);
		// Only a manager with no MusicManager parent queues itself for playback here.
		if (ShouldAutoplay)
		{
			NewManagers.Add(this);
		}
		// UpdateStatic is static, so this check keeps a single registration however many managers
		// start.
		if (!BaseGameManager.DelegatesUpdateStatic.Contains(UpdateStatic))
		{
			Debug.Log("Adding " + name);
			BaseGameManager.DelegatesUpdateStatic.Add(UpdateStatic);
		}

		DontDestroyOnLoad(this);
	}

	public override string ToString()
	{
		string str = base.ToString();
		str += "<Primary Segment=" + PrimarySegment + ">";
		return str;
	}

	internal MusicManager ParentManager
	{
		get
		{
			if (transform.parent)
			{
				return transform.parent.GetComponent<MusicManager>();
			}
			return null;
		}
	}
	bool ShouldAutoplay
	{
		get
		{

			if (!transform.parent || !transform.parent.GetComponent<MusicManager>())
			{
				return true;
			}
			return false;
		}
	}
	void Play()
	{
		if (Global.IsServer) { return; }
		State = EState.Playing;
		ManagerBeingPlayed = this;

		Debug.Log("Playing " + this);
		audio.loop = true;
		Volume.SlideToDefaultRate = BaseVolume / 4f;
		Debug.Log("Volume.SlideToDefaultRate=" + Volume.SlideToDefaultRate);
		if (PrimarySegment.PrimaryClip)
		{
			audio.clip = PrimarySegment.PrimaryClip;
			audio.Play();
		}
	}

	float NextTransitionStartTime
	{
		get
		{
			float time = audio.time;
			Debug.Log("audio.time=" + audio.time + ", Clip.Length=" + PrimarySegment.PrimaryClip.length);
			// Rounds up to the start of the next bar and wraps to 0 when that lands in the last
			// half bar; e.g. with 12 bars of 4 s in a 48 s clip, time 9.5 gives 12 and time 42.5
			// gives 44. Time 44.1 gives 48, which is within 2 s of the end, so the result is 0.
			time = (time + PrimarySegment.BarLength) / PrimarySegment.BarLength;
			time = (int)time;
			time *= PrimarySegment.BarLength;
			if (time >= PrimarySegment.PrimaryClip.length - (PrimarySegment.BarLength * 0.5f)) { time = 0; }
			return time;
		}
	}

	void TransitionOutAndDie()
	{
		State = EState.TransitionOut;
		DyingManagers.Add(this);
		Managers.Remove(this);
	}
	void SetupForCrossFade()
	{
		// Keeps the first boundary chosen, so later transition requests before the crossfade
		// starts only change which manager follows.
		if (CrossFadeTime < 0)
		{
			CrossFadeTime = NextTransitionStartTime;
			Debug.Log("Setting CrossFadeTime to " + CrossFadeTime);
		}
	}
	void StartCrossFade()
	{
		Debug.Log("Starting cross fade");
		State = EState.TransitionOut;
		Volume.DefaultValue = 0;
		// The outgoing volume slides to 0 at a rate set by the incoming segment's
		// TransitionToLength, a quarter bar by default.
		Volume.SlideToDefaultRate = BaseVolume / NextManagerToPlay.PrimarySegment.TransitionToLength;

		NextManagerToPlay.Play();
		// Starts the next clip as far in as playback has passed the boundary, keeping both
		// bar-aligned; e.g. boundary 12 s and now 12.1 s start the next clip at 0.1 s.
		NextManagerToPlay.audio.time = audio.time - CrossFadeTime;

		// Resetting to -1 lets SetupForCrossFade arm a new boundary later.
		CrossFadeTime = -1;
	}
	void TransitionTo(MusicManager m)
	{
		m.TransitionToThis();
	}
	void InternalUpdate()
	{
		_Energy = Energy;
		_Managers = Managers.ToArray();
		_ManagerBeingPlayed = ManagerBeingPlayed;
		switch (State)
		{
			case EState.Playing:
				Volume.DefaultValue = BaseVolume;
				// The crossfade starts once playback passes the bar boundary chosen in
				// SetupForCrossFade, within a bar of it, so a boundary of 0 waits for the loop to
				// restart.
				if (CrossFadeTime >= 0 && audio.time >= CrossFadeTime && audio.time < CrossFadeTime + PrimarySegment.BarLength)
				{
					StartCrossFade();
				}
				// Only the manager being played reacts to Energy, and not while a crossfade is
				// armed; if both thresholds are crossed, the down switch runs last and ends up at
				// the front of Managers.
				if (ManagerBeingPlayed == this && CrossFadeTime < 0)
				{
					if (Energy > EnergyThresholdToSwitchUp && ManagerEnergyUp)
					{
						TransitionTo(ManagerEnergyUp);
					}
					if (Energy < EnergyThresholdToSwitchDown && ManagerEnergyDown)
					{
						TransitionTo(ManagerEnergyDown);
					}
				}
				break;
			case EState.TransitionIn:
				Volume.DefaultValue = BaseVolume;
				break;
			case EState.TransitionOut:
				Volume.DefaultValue = 0;
				// Volume is read as its current float value; once silent the clip stops, and a
				// manager marked as dying destroys its whole top-level object.
				if (Volume <= 0)
				{
					State = EState.None;

					audio.Stop();
					if (DyingManagers.Contains(this))
					{
						DyingManagers.Remove(this);
						Destroy(TopParent());
						Debug.LogWarning("Transitioning out and killing " + name);
					}
				}
				break;
		}
		float vol = Volume;
		// The user's music and master volume settings scale the volume, which already fades to
		// BaseVolume, on every update.
		float mult = BaseGameManager.OptionsMusicVolume * BaseGameManager.OptionsMasterVolume;
		// E.g. a Volume of 0.8 with music 0.5 and master 1 gives 0.4.
		vol *= mult;
		audio.volume = vol;
	}

	bool InSameSong(MusicManager m)
	{
		return TopParent() == m.TopParent();
	}

	MusicManager NextManagerToPlay
	{
		get
		{
			if (Managers.Count == 0)
			{
				return null;
			}
			return Managers[0];
		}
		set
		{
			// Moves the manager to the front, removing any earlier entry so it is listed once.
			Managers.Remove(value);
			Managers.Insert(0, value);
		}
	}
	//Managers is arranged currently playing, plus all the transitions in front.  Should only be playing one or zero at a time, but could be more
	//Managers should be arranged by energy level
	//Die when the song is over, unless it is the top level one
	void TransitionToThis()
	{
		if (ManagerBeingPlayed)
		{
			// Within one song the current manager plays on until its next bar boundary; a manager
			// of another song fades out and is destroyed.
			if (InSameSong(ManagerBeingPlayed))
			{
				Debug.Log("Transitioning from " + ManagerBeingPlayed + " to " + this);
				ManagerBeingPlayed.SetupForCrossFade();
			}
			else
			{
				ManagerBeingPlayed.TransitionOutAndDie();
			}
		}

		NextManagerToPlay = this;
	}

	public static void Stop()
	{
		// Fades the current manager out and marks it for destruction; nothing new is queued.
		if (ManagerBeingPlayed)
		{
			ManagerBeingPlayed.TransitionOutAndDie();
		}
	}

	static void GameStateChanged()
	{
	}

	static void UpdateStatic()
	{
		if (GameManager.Singleton)
		{
			if (!GameManager.Singleton.DelegatesGameStateChanged.Contains(GameStateChanged))
			{
				GameManager.Singleton.DelegatesGameStateChanged.Add(GameStateChanged);
			}
		}
		// A new manager whose clip is already held by a listed manager is destroyed instead of
		// added.
		foreach (MusicManager m in NewManagers)
		{
			bool shouldAdd = true;
			foreach (MusicManager m2 in Managers)
			{
				if (m.PrimarySegment.PrimaryClip == m2.PrimarySegment.PrimaryClip)
				{
					shouldAdd = false;
				}
			}
			if (shouldAdd)
			{
				m.TransitionToThis();
			}
			else
			{
				Destroy(m.gameObject);
			}
		}
		NewManagers.Clear();

		MusicManager managerLastFrame = ManagerBeingPlayed;
		// A manager that finished fading out, with State None, stops counting as the one being
		// played, so the loop below can start the next.
		if (ManagerBeingPlayed && ManagerBeingPlayed.State == EState.None)
		{
			ManagerBeingPlayed = null;
		}
		// Destroyed managers compare equal to null through Unity's object equality and are dropped
		// here.
		Managers.RemoveAll(t => t == null);
		DyingManagers.RemoveAll(t => t == null);

		// Iterates copies because InternalUpdate can move a manager from Managers to
		// DyingManagers.
		foreach (MusicManager m in Managers.ToArray())
		{
			m.InternalUpdate();
		}

		foreach (MusicManager m in DyingManagers.ToArray())
		{
			m.InternalUpdate();
		}

		foreach (MusicManager m in Managers)
		{
			// The first Play sets ManagerBeingPlayed, so only Managers[0], the next to play,
			// starts; on a server Play returns early and none start.
			if (!ManagerBeingPlayed)
			{
				m.Play();
			}
		}
		// When playback moved to a different song during this update, the previous song's manager
		// object is destroyed.
		if (ManagerBeingPlayed && managerLastFrame && !managerLastFrame.InSameSong(ManagerBeingPlayed))
		{
			Debug.Log("Destroying completed music player=" + managerLastFrame.ToString());
			Destroy(managerLastFrame.gameObject);
		}
	}
}
