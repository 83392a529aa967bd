/*
 * Picks one target along the main camera's line of sight and builds up a lock quality on it while
 * it stays the nearest target in view. Each frame, Update casts a sphere (when TargetRayRadius is
 * above 0) or a ray from the camera, walks the hits nearest first, and raises or drains the
 * quality. That quality, clamped to 0..1, picks the frame of a HUD meter. GatherTargets hands the
 * sighted target on, starts a 2.5 second cooldown for it, moves its quality into LastLockedQuality
 * and resets it. GetLockQuality returns that stored value for any target passed in.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Sentry/Target Aquire Laser Sight")]
public class TargetAquireLaserSight : TargetAquire
{
	public GameObject TargetQualityHUDPrefab;
	public GameObject StretchedLaserSightPrefab;
	
	public float TargetLockQualitySpeedMultiplier = 1;
	
	public float TargetRayRadius = 0;
	
	private GameObject StretchedLaserSight;
	
	private Target CurrentSightedTarget;
	private float CurrentSightedTargetLockQuality;
	private float LastLockedQuality = 0;
	private Target LastUserLockedTarget;
	
	private Dictionary<Target, float> TargetLockRealtime = new Dictionary<Target, float>();
	
	private GameObject TargetQualityHUDElement;
	private float TimeTillTargetingStarts;
	private AnimationState AS;
	
	void Start ()
	{
		if (StretchedLaserSightPrefab)
		{
			StretchedLaserSight = InstantiateAsChild(StretchedLaserSightPrefab);
		}
	}
	
	void Update ()
	{
		RaycastHit[] Hits;
		
		// Starts at full range, so the laser spans MaxRange when nothing is hit; each examined hit
		// then overwrites it.
		float TargetDistance = MaxRange;
		
		if (TargetRayRadius>0)
		{
			Hits = Physics.SphereCastAll(Camera.main.transform.position,
				TargetRayRadius,
				Camera.main.transform.forward,
				TargetDistance);
		}
		
		else
		{
			Hits = Physics.RaycastAll(Camera.main.transform.position,
			Camera.main.transform.forward,
				TargetDistance);
		}
		
		bool KeptTarget = false;
		bool ShouldFadeLockout = false;
		
		if (Hits.Length>0)
		{
			// Sorting lets the loop treat the first eligible target as the one in front.
			LandaVel.Global.SortByDistance(Hits, Camera.main.transform.position);
			
			foreach (RaycastHit Hit in Hits)
			{
				// Skipped hits still set this, so the laser ends at the chosen target or, if none
				// is found, at the last hit examined.
				TargetDistance = (Camera.main.transform.position - Hit.point).magnitude;
				
				Target target = Target.Get(Hit.collider.gameObject);
				if (target)
				{
					if (TargetLockRealtime.ContainsKey(target)) //if target was already locked
					{
						// A target handed out by GatherTargets is ignored for 2.5 seconds of real
						// time, so the sight passes through it to whatever lies behind.
						if (LandaVel.Global.RealtimeSinceLevelLoaded - TargetLockRealtime[target] < 2.5f) //if haven't been locked longer than N, skip
						{
							continue;
						}
					}
				
					if (CurrentSightedTarget == target)
					{
						// Rises at the multiplier per second; with a multiplier of 2, quality goes
						// from 0 to 1 in 0.5 seconds.
						CurrentSightedTargetLockQuality += Time.deltaTime * TargetLockQualitySpeedMultiplier;
						KeptTarget = true;
					}
					else
					{
						ShouldFadeLockout = true;
						
						// Another target only takes over once the current quality has drained to
						// zero or the current target is gone; until then it speeds up the drain
						// below.
						if (CurrentSightedTargetLockQuality <=0 || !CurrentSightedTarget)
						{
							CurrentSightedTarget = target;
							CurrentSightedTargetLockQuality = 0;
							KeptTarget = true;
						}
					}
					// Only the nearest eligible target is considered each frame.
					break;
				}
			}
		}
		
		if (!KeptTarget)
		{
			if (ShouldFadeLockout)
			{
				// With a multiplier of 1 and another target in front, quality drains at 2.5 per
				// second, so 0.5 is gone in 0.2 seconds.
				CurrentSightedTargetLockQuality -= Time.deltaTime * 1.5f * TargetLockQualitySpeedMultiplier;
			}
			
			CurrentSightedTargetLockQuality -= Time.deltaTime;
			
			if (CurrentSightedTargetLockQuality<0)
			{
				CurrentSightedTarget = null;
			}
		}
		
		if (StretchedLaserSight)
		{
			StretchedLaserSight.transform.localScale = new Vector3(1,1, TargetDistance);
		}
		
		// Clamping keeps the value usable as the meter's normalized animation time.
		CurrentSightedTargetLockQuality = Mathf.Clamp01(CurrentSightedTargetLockQuality);
		
		UpdateTargetLockQuality();
	}
	
	void OnDisable()
	{
		if (TargetQualityHUDElement)
		{
			UnityEngine.Object.Destroy(TargetQualityHUDElement.gameObject);
		}
	}
	
	void UpdateTargetLockQuality ()
	{
		TimeTillTargetingStarts -= Time.deltaTime;
		
		if (CurrentSightedTarget)
		{
			if (!TargetQualityHUDElement)
			{
				TargetQualityHUDElement = LandaVel.AdvancedMonoBehavior.InstantiateAsChild(gameObject, TargetQualityHUDPrefab);
			}
			
			if (AS==null)
			{
				AS = TargetQualityHUDElement.animation["TargetLockQualityAnimation"];
				// Speed 0 stops the clip from playing on its own, so the frame follows the quality
				// alone.
				AS.speed = 0;
			}
			
			AS.normalizedTime = CurrentSightedTargetLockQuality;
		}
		else
		{
			Destroy(TargetQualityHUDElement);
			TargetQualityHUDElement = null;
			// Cleared so the next HUD element's animation state is fetched again.
			AS = null;
		}
		
		if (TargetQualityHUDElement)
		{
			float HudToTargetDistanceScale = 5f;
			
			if (CurrentSightedTarget)
			{
				// Reparented every frame so the meter stays attached to whichever target is
				// currently sighted.
				TargetQualityHUDElement.transform.parent = CurrentSightedTarget.transform;
			}

			TargetQualityHUDElement.transform.localScale = new Vector3(HudToTargetDistanceScale,
				HudToTargetDistanceScale, HudToTargetDistanceScale);
		}
	}
	
	public override void GatherTargets ()
	{
		GatheredTargets.Clear();
		
		if (CurrentSightedTarget)
		{
			LockQualityOnCurrentTarget();
			GatheredTargets.Add(CurrentSightedTarget);
		}
	}
	
	public override float GetLockQuality (Target target)
	{
		return LastLockedQuality;
	}
	
	void LockQualityOnCurrentTarget ()
	{
		// Without a HUD element this does nothing, so a target gets its cooldown time and quality
		// reset only once per meter.
		if (TargetQualityHUDElement) //when returned, hud element is nulled to allow finding a new target
		{
			//stores the time each target was locked
			TargetLockRealtime[CurrentSightedTarget] = LandaVel.Global.RealtimeSinceLevelLoaded;
			
			TargetQualityHUDElement.animation.Stop();
			AS = null;
			
			// The meter fades over 2 and is destroyed after 5, but is detached now so the next
			// sighting builds a fresh one.
			LandaVel.Game.FadeOutAlpha(TargetQualityHUDElement, true, 2);
			Destroy(TargetQualityHUDElement, 5);
			TargetQualityHUDElement = null;
			
			LastLockedQuality = CurrentSightedTargetLockQuality;
			CurrentSightedTargetLockQuality = 0;
		}
	}
}
