/*
 * Gives every gathered target its own timer and on-screen lock meter. After a random wait, each
 * meter climbs to full and falls back, and then its HUD is removed and a new wait begins.
 * GatherTargets keeps one TargetInfo per gathered target, drops infos for targets that left, and
 * scores each target by how close it sits to the screen center plus its meter level. It then sorts
 * the targets best first and advances every meter. GetLockQuality returns that score.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Sentry/Target Aquire Whack-a-mole")]
public class TargetAquireWhackAMoleStyle : TargetAquire
{
	public GameObject TargetQualityHUDPrefab;
	
	private Dictionary<Target, TargetInfo> TargetInfos = new Dictionary<Target, TargetInfo>();
	
	void Update ()
	{
		// Gathering every frame keeps the per-target meters and aim scores current; it updates each
		// target's meter once.
		GatherTargets();
	}
	
	void OnDisable ()
	{
		foreach (TargetInfo info in TargetInfos.Values)
		{
			info.Shutdown();
		}
		
		TargetInfos.Clear();
	}

	public override void GatherTargets ()
	{
		base.GatherTargets();
		
		// Rebuilt from the current gathered set, so known targets keep their timers and meters and
		// targets no longer gathered leave the map, their meters shut down.
		Dictionary<Target, TargetInfo> NewTargetInfos = new Dictionary<Target, TargetInfo>();
		
		foreach (Target target in GatheredTargets)
		{
			if (!TargetInfos.ContainsKey(target))
			{
				// New targets start with a fresh random wait and no meter.
				NewTargetInfos.Add(target, new TargetInfo(target, this));
			}
			else
			{
				NewTargetInfos.Add(target, TargetInfos[target]);
			}
		}
		
		foreach (KeyValuePair<Target, TargetInfo> pair in TargetInfos)
		{
			if (!NewTargetInfos.ContainsKey(pair.Key))
			{
				pair.Value.Shutdown();
			}
		}
		
		TargetInfos = NewTargetInfos;
		
		// Scores must be computed before the sort, which compares them.
		foreach (TargetInfo info in TargetInfos.Values)
		{
			info.UpdateAimQuality(this);
		}
		
		// Descending order, so the best-aimed target comes first.
		GatheredTargets.Sort(
			delegate (Target t1, Target t2)
			{
				if (TargetInfos[t1].UserAimQuality > TargetInfos[t2].UserAimQuality)
				{
					return -1;
				}
				if (TargetInfos[t1].UserAimQuality == TargetInfos[t2].UserAimQuality)
				{
					return 0;
				}
				return 1;
			}
		);
		
		foreach (TargetInfo info in TargetInfos.Values)
		{
			info.Update(this);
		}
	}
	
	public override float GetLockQuality (Target target)
	{
		// Only targets from the latest gather are in the map; any other target makes the indexer
		// throw.
		return TargetInfos[target].UserAimQuality;
	}

	class TargetInfo
	{
		public float TimeTillTargetingStarts;
		public GameObject TargetQualityHUDElement;
		public Target TargetToMonitor;
		bool GoingForwardInAnimation = false;
		public float CurrentLockQuality;
		const float QualityMoveSpeed = 0.3f;
		public float UserAimQuality = 0;
		
		AnimationState AS;
		
		public TargetInfo (Target t, TargetAquireWhackAMoleStyle owner)
		{
			TargetQualityHUDElement = null;
			SetTimeTillTargetingStarts();
			TargetToMonitor = t;
		}
		
		public void Update(TargetAquireWhackAMoleStyle owner)
		{
			if (TargetToMonitor)
			{
				TimeTillTargetingStarts -= Time.deltaTime;
			
				if (TimeTillTargetingStarts<0)
				{
					if (!TargetQualityHUDElement)
					{
						CurrentLockQuality = 0;
						// A new meter always starts empty and rising.
						GoingForwardInAnimation = true;
						TargetQualityHUDElement = LandaVel.AdvancedMonoBehavior.InstantiateAsChild(TargetToMonitor.gameObject, owner.TargetQualityHUDPrefab);
					}
						
					if (AS==null)
					{
						AS = TargetQualityHUDElement.animation["TargetLockQualityAnimation"];
						AS.speed = 0;
					}
					
					AS.normalizedTime = CurrentLockQuality;
					
					if (GoingForwardInAnimation)
					{
						// At 0.3 per second the meter takes about 3.3 seconds to fill and as long
						// again to empty.
						CurrentLockQuality += Time.deltaTime * QualityMoveSpeed;
						if (CurrentLockQuality > 1)
						{
							CurrentLockQuality = 1;
							GoingForwardInAnimation = false;
						}
					}
					else
					{
						CurrentLockQuality -= Time.deltaTime * QualityMoveSpeed;
						if (CurrentLockQuality < 0)
						{
							// Once empty, the meter is removed and a new wait starts the cycle
							// over.
							SetTimeTillTargetingStarts();
							Destroy(TargetQualityHUDElement);
							TargetQualityHUDElement = null;
							AS = null;
						}
					}
				}
				
				if (TargetQualityHUDElement)
				{
					float HudToTargetDistanceScale = 5f;
					
					TargetQualityHUDElement.transform.localScale = new Vector3(HudToTargetDistanceScale,
						HudToTargetDistanceScale, HudToTargetDistanceScale);
					
					// Turns the meter to face the camera.
					LandaVel.Global.PointAtCamera(TargetQualityHUDElement);
				}
			}
			else
			if (TargetQualityHUDElement)
			{
				Destroy(TargetQualityHUDElement);
			}
		}
		
		public void UpdateAimQuality (TargetAquireWhackAMoleStyle owner)
		{
			if (TargetToMonitor)
			{
				Vector2 NormScreenOffset = LandaVel.Global.NormalizedScreenOffsetFromCenter(TargetToMonitor.gameObject);
				// An offset of 0.05 gives 0.5; an offset of 0.1 or more gives 0 or less. Adding
				// the meter level lets a charging target score up to 2.
				UserAimQuality = 1f - Mathf.Abs(NormScreenOffset.magnitude*10);
				if (CurrentLockQuality > 0.01f)
				{
					UserAimQuality += CurrentLockQuality;
				}
			}
		}
		
		void SetTimeTillTargetingStarts ()
		{
			// The integer overload gives a whole number of seconds from 5 to 24.
			TimeTillTargetingStarts = Random.RandomRange(5, 25);
		}
		
		public void Shutdown ()
		{
			Destroy(TargetQualityHUDElement);
		}
	}
}
