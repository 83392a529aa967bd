/*
 * Plays a sound in up to three stages (begin, primary, end) through AudioSources that are added to
 * the owner's GameObject when Owner is set. The Playing setter drives playback. Switching it on
 * starts the begin clip, which launches the primary partway through, or starts the primary
 * directly. Switching it off fades the primary out and starts the end clip. Owner must be assigned
 * before Playing, because the coroutines use the sources it creates and need a MonoBehaviour to
 * run on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class InternalAudioEmitter
{
	[SerializeField]
	public List<AudioClip> PrimaryClips = new List<AudioClip>();
	public AudioClip BeginClip;
	public AudioClip EndClip;
	public float Volume = 1;
	public float VolumeRampTime = 0.5f;
	public float NormalizedCrossFadeTime = 0.5f;
	bool _Playing = false;
	
	public float Frequency = 1;
	public EPlayMode PlayMode;
	public enum EPlayMode
	{
		RandomOneShot,
		BeginLoopEnd,
	}
	
	internal AudioSource BeginSource;
	internal AudioSource Source;
	internal AudioSource EndSource;
	
	Component _Owner;
	
	/// <summary>
	/// Only the first entry is ever played. An empty list gives null, which makes
	/// PlayPrimaryCoroutine do nothing.
	/// </summary>
	AudioClip PrimaryClip
	{
		get
		{
			if(PrimaryClips.Count > 0)
			{
				return PrimaryClips[0];
			}
			
			return null;
		}
	}
	
	/// <summary>
	/// Returns a copy of PrimaryClips plus BeginClip, with null entries removed. EndClip is not
	/// included.
	/// </summary>
	public List<AudioClip> AllClips
	{
		get
		{
			List<AudioClip> ret = new List<AudioClip>(PrimaryClips);
			ret.Add(BeginClip);
			LandaVel.Global.RemoveNull<AudioClip>(ret);
			return ret;
		}
	}
	
	/// <summary>
	/// Picks a coroutine host in this order: the Owner itself if it is a MonoBehaviour, then the
	/// first MonoBehaviour on the owner's object, then GameManager.Singleton.
	/// </summary>
	void StartCoroutine(IEnumerator coroutine)
	{
		if((Owner as MonoBehaviour))
		{
			(Owner as MonoBehaviour).StartCoroutine(coroutine);
		}
		else
		if(Owner.gameObject.GetComponent<MonoBehaviour>())
		{
			Owner.gameObject.GetComponent<MonoBehaviour>().StartCoroutine(coroutine);
		}
		else
		if(GameManager.Singleton)
		{
			GameManager.Singleton.StartCoroutine(coroutine);
		}
		else
		{
			Debug.LogError("Could not automatically run coroutine, you need to set Owner for audio emitter, or have a GameManager running.");
		}
	}
	
	IEnumerator PlayPrimaryCoroutine()
	{
		if(PrimaryClip)
		{
			bool loop = false;
			if(PlayMode == EPlayMode.BeginLoopEnd)
			{
				loop = true;
			}
			
			float playTime = 0;
			
			while(Playing)
			{
				// The source is restarted whenever it stops, so a non-looping clip repeats for as
				// long as Playing stays true.
				if(!Source.isPlaying)
				{
					Source.clip = PrimaryClip;
					Play(Source);
					Source.loop = loop;
				}
			
				// Volume ramps up linearly. With VolumeRampTime 0.5, playTime reaches 1 (full
				// Volume) after about 0.51 s. The added 0.01 keeps a zero ramp time from dividing
				// by zero.
				playTime += Time.deltaTime / (VolumeRampTime + 0.01f);
				Source.volume = Mathf.Lerp(0, Volume, playTime);
				yield return 1;
			}
			
			if(EndSource)
			{
				StartCoroutine(PlayEndCoroutine());
			}
			// Fades out at the same rate as the ramp-up, with v running from 1 down to 0.
			float v = 1;
			while(v > 0)
			{
				v -= Time.deltaTime / (VolumeRampTime + 0.01f);
				Source.volume = Mathf.Lerp(0, Volume, v);
				yield return 1;
			}
			
			Source.Stop();
		}
	}
	
	void Play(AudioSource source)
	{
		source.volume = Volume;
		source.pitch = Frequency;
		source.Play();
	}
	
	IEnumerator PlayBeginCoroutine()
	{
		float playTime = 0;
		BeginSource.clip = BeginClip;
		Play(BeginSource);
		
		bool playedPrimary = false;
		while(BeginSource.isPlaying)
		{
			playTime += Time.deltaTime / (VolumeRampTime + 0.01f);
			
			// playTime is in ramp units, not seconds. Example: ramp 0.5, crossfade 0.5 and a 2 s
			// begin clip give a threshold of 1, which is reached about 0.51 s in. playedPrimary
			// makes sure the primary starts only once.
			if(playTime > NormalizedCrossFadeTime * BeginClip.length && !playedPrimary)
			{
				playedPrimary = true;
				StartCoroutine(PlayPrimaryCoroutine());
			}
			yield return 1;
		}
		
		BeginSource.Stop();
	}

	IEnumerator PlayEndCoroutine()
	{
		EndSource.clip = EndClip;
		Play(EndSource);
		
		while(EndSource.isPlaying)
		{
			yield return 1;
		}
		
		EndSource.Stop();
	}
	
	internal bool Playing
	{
		set
		{
			// Only actual changes act, so assigning the same value again never starts a second
			// coroutine.
			if(_Playing != value)
			{
				_Playing = value;
				
				if(_Playing)
				{
					if(BeginClip)
					{
						StartCoroutine(PlayBeginCoroutine());
					}
					else
					if(PrimaryClip)
					{
						StartCoroutine(PlayPrimaryCoroutine());
					}
				}
				else
				{
					if(EndSource && !EndSource.isPlaying)
					{
						StartCoroutine(PlayEndCoroutine());
					}
				}
			}
		}
		get
		{
			return _Playing;
		}
	}

	public Component Owner
	{
		set
		{
			// Changing the owner destroys the previously added sources. New ones are created only
			// for the clips that are set, and a null owner leaves none.
			if(value != _Owner)
			{
				if(Source)
				{
					GameObject.Destroy(Source);
					Source = null;
				}
				
				if(BeginSource)
				{
					GameObject.Destroy(BeginSource);
					BeginSource = null;
				}
				
				if(EndSource)
				{
					GameObject.Destroy(EndSource);
					EndSource = null;
				}
				
				_Owner = value;
				
				if(_Owner)
				{
					if(PrimaryClips.Count > 0)
					{
						Source = _Owner.gameObject.AddComponent<AudioSource>();
					}
					
					if(BeginClip)
					{
						BeginSource = _Owner.gameObject.AddComponent<AudioSource>();
					}
					
					if(EndClip)
					{
						EndSource = _Owner.gameObject.AddComponent<AudioSource>();
					}
				}
			}
		}
		
		get
		{
			return _Owner;
		}
	}
}
