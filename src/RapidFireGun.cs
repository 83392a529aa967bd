/*
 * Sprays visual particle bullets at the current target and applies the damage separately on a
 * timer. Entering Firing turns on the emitters, sizes particle lifetime and spread to the target
 * distance, and starts HitCoroutine after the bullets' travel time. The coroutine spreads the
 * cycle's bullets evenly over FiringTime, calling ApplyDamageTo for each one, and pulses
 * OnWeaponRapidFireCycleComplete when it finishes. PostFireSpinndown stops the emitters, and
 * Cooldown tips the barrel upward.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LandaVel;
using LandaVel.Extensions;

/// <summary>
/// Rapid fire gun, streams bullets at the current target and applies damage per bullet over the
/// firing time, with particle emitters for the visual effect.
/// </summary>
[AddComponentMenu("Sentry/Rapid Fire Gun")]
public class RapidFireGun : Weapon
{
    public const string OnWeaponRapidFireCycleComplete = "OnWeaponRapidFireCycleComplete";


    public float VariationHitRange = 0.5f;
    public float BulletVelocityMultiplier = 1;

    /// <summary>
    /// Each unit of the multiplier adds 50 units per second.
    /// </summary>
    internal float BulletVelocity { get { return BulletVelocityMultiplier*50; } }

    public ParticleEmitter[] FiringEmitters;
    public ParticleEmitter BulletEmitter;
    public ParticleEmitter BulletHitSpawner;


    /// <summary>
    /// Reads the magazine's current value, not its maximum.
    /// </summary>
    public int BulletFiredPerCycle
    {
        get { return ProjectilesAvailablePerCycle.Value; }
    }

    protected override void InternalUpdate()
    {
        base.InternalUpdate();
    }

    private void SetParticleEmission(bool emit)
    {
        BulletEmitter.emit = emit;
        BulletEmitter.localVelocity = new Vector3(0, 0, BulletVelocity);
        foreach (ParticleEmitter e in FiringEmitters)
        {
            if (e)
            {
                e.emit = emit;
            }
        }
        
    }

    private void StartGettingHit()
    {
        
    }

    private void FireBullet()
    {
        if (WeaponTargetInterface != null)
        {
            ApplyDamageTo(WeaponTargetInterface);
        }
    }

    private IEnumerator HitCoroutine(float waitTime)
    {
        // The target and bullet count are captured before the travel delay, so damage goes to the
        // target that was aimed at when firing began.
        Target currentTarget = CurrentTarget;
        int bulletsFiredPerCycle = BulletFiredPerCycle;
        Transform bulletHitTransform = currentTarget.transform;
        yield return new WaitForSeconds(waitTime);
        int bulletsFired = 0;

        float timePassed = 0;
        float timeSinceDistanceCalc = 0;

        if (BulletHitSpawner && bulletHitTransform)
        {
            BulletHitSpawner.emit = true;
        }

        // Time between damage ticks: a FiringTime of 2 with 10 bullets gives 0.2 seconds, and
        // since the first tick is due at zero it lands on the first frame.
        float secondsPerBullet = FiringTime/BulletFiredPerCycle;

        while (timePassed < FiringTime)
        {
            if (BulletHitSpawner && bulletHitTransform)
            {
                BulletHitSpawner.transform.position =
                    bulletHitTransform.position;
            }

            timePassed += Time.deltaTime;
            timeSinceDistanceCalc += Time.deltaTime;
            // Emitter lifetime and spread are refreshed at most every 0.1 seconds so they follow a
            // moving target.
            if (timeSinceDistanceCalc > 0.1f)
            {
                timeSinceDistanceCalc = 0.0f;
                if (currentTarget)
                {
                    CalculateDistanceStuff(currentTarget.AimPosition);
                }
            }

            while (bulletsFired < bulletsFiredPerCycle && bulletsFired*secondsPerBullet < timePassed)
            {
                bulletsFired++;
                FireBullet();
            }

           


            yield return 1; //states that this function continues next frame
        }

        if (BulletHitSpawner)
        {
            BulletHitSpawner.emit = false;
        }

        // Any bullets not yet applied when FiringTime runs out are applied at once, so the full
        // count always lands.
        while (bulletsFired < bulletsFiredPerCycle)
        {
            bulletsFired++;
            FireBullet();
        }


        if (WeaponTrigger)
        {
            WeaponTrigger.Pulse(OnWeaponRapidFireCycleComplete, new object[] {this, currentTarget});
        }
    }

    private float CalculateDistanceStuff(Vector3 targetPos)
    {

        
        // Spindown lasts as long as a bullet takes to cross the full range, which gives the last
        // particles time to arrive.
        PostFireSpindownTime = MaxRange/(BulletVelocity);

        float distanceFromLaunchPoint;
        Vector3 v;
        Vector3 velFinal = CurrentTargetPosition - BulletEmitter.transform.position;
        distanceFromLaunchPoint = velFinal.magnitude;

        
        // Particles live just long enough to travel one unit short of the target: at distance 21
        // and velocity 50 the lifetime is 20 / 50 = 0.4 seconds. The lower bound of 1 keeps close
        // targets from getting a zero or negative lifetime.
        float m = Mathf.Max(1, distanceFromLaunchPoint - 1) / BulletVelocity;
        BulletEmitter.minEnergy = BulletEmitter.maxEnergy = m;
        BulletEmitter.minEmission = 10000;

        BulletEmitter.maxEmission = BulletFiredPerCycle / FiringTime * 8;


        // The spread comes from the direction to a point VariationHitRange off to the side at the
        // target distance, scaled to bullet speed, so farther targets get a narrower random
        // spread.
        v = new Vector3(VariationHitRange, VariationHitRange, distanceFromLaunchPoint) ;
                        
        v = ((v).normalized) * (BulletVelocity);
        v.z = v.x;

        BulletEmitter.rndVelocity = v;

        return distanceFromLaunchPoint;
    }

    protected override void StateChanged()
    {
        switch (State)
        {
            case EState.Warmup:
                AutoPointZToTargetSpeedMultiplierForState = 2;
                break;
            case EState.Firing:
                AutoPointZToTargetSpeedMultiplierForState = 5;
                SetParticleEmission(true);
                // HitCoroutine waits distance / BulletVelocity, the time the particles need to
                // reach the target.
                float distance = CalculateDistanceStuff(CurrentTargetPosition);

                StartCoroutine(HitCoroutine(distance/BulletVelocity));

                break;
            case EState.PostFireSpinndown:
                SetParticleEmission(false);
                break;
            case EState.Cooldown:
                AutoPointZToTargetSpeedMultiplierForState = 1;

                // Points the barrel along its local forward direction, tipped up by 5 units while
                // it cools down.
                Vector3 newDirection = new Vector3(0, 0, 1);
                newDirection = transform.localToWorldMatrix.MultiplyVector(newDirection);
                newDirection.y += 5;
                CurrentAutopointDirection = Quaternion.LookRotation(newDirection);
                break;
        }

        base.StateChanged();
    }

    void Start ()
    {

        base.Start();

        SetParticleEmission(false);
        if (BulletHitSpawner)
        {
            BulletHitSpawner.emit = false;
        }
        
    }

    protected override void OnGUIForInfo(bool forUpgrade)
    {
        // Shown only when more than one bullet is loaded.
        if (BulletFiredPerCycle > 1)
        {
            GUILayout.BeginHorizontal();
            BaseGameManager.OnGUINumberAndDescription("Bullets Per Magazine", BulletFiredPerCycle, 0, GameManager.FontSizeNormal);
            GUILayout.EndHorizontal();
        }
        base.OnGUIForInfo(forUpgrade);
    }

}
