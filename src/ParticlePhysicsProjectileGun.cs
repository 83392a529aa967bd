/*
 * Fires a magazine of particle bullets during the firing phase of the base weapon's state cycle,
 * spacing the shots evenly so that a full magazine spans FiringTime. StateChanged refills the
 * magazine on entering Waiting and works out the shot interval on entering Firing. InternalUpdate
 * then emits every bullet whose scheduled time has passed, and ManualActivation lets a held button
 * start, interrupt or resume the burst. Hits are handled by a world collision callback registered
 * on the bullet emitter's animator: it ignores the gun's own colliders, spawns hit particles, and
 * pushes and damages any rigidbody it strikes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LandaVel.Extensions;
using UnityEngine;
using LandaVel;
using Random = UnityEngine.Random;

/// <summary>
/// Handles the particle physics based gun, fires into a target, particle emitters with world
/// colliders along the path of the bullet check to see if they are in the way.
/// </summary>
[AddComponentMenu("Sentry/Particle Physics Projectile Gun")]
public class ParticlePhysicsProjectileGun : Weapon
{

    /// <summary>
    /// Filled in Start with every collider under this gun, so that bullets pass through the gun's
    /// own parts instead of hitting them.
    /// </summary>
    private List<Collider> CollidersToExclude = new List<Collider>();

    public float BulletVelocityMultiplier = 1;
    public float BulletLifespan = 2;
    public float BulletForce = 100;
    public float BulletAngleVariation = 5;
    public bool InterruptFireIfButtonReleased = true;

    public Translator.Translation MagazineDescription = new Translator.Translation();


    /// <summary>
    /// Emitted speed in units per second: a multiplier of 1 gives 15, and 2 gives 30.
    /// </summary>
    internal float BulletVelocity { get { return BulletVelocityMultiplier * 15; } }

    public ParticleEmitter[] FiringEmitters;
    public ParticleEmitter BulletEmitter;
    public ParticleEmitter BulletHitSpawner;

    /// <summary>
    /// Counts bullets since the last Waiting state; multiplied by TimeBetweenBullets it gives the
    /// time at which the next bullet is due.
    /// </summary>
    internal int BulletsFiredThisCycle;
    internal float TimeBetweenBullets;
    public float BulletRandomEmitOffsetInsideSphere;

    [SerializeField]
    public InternalAudioEmitter ReloadAudio = new InternalAudioEmitter();

    protected override void InternalUpdate()
    {
        base.InternalUpdate();

        if (State == EState.Firing)
        {
            // Catches up on every bullet that is due by now, so one long frame can fire several
            // bullets at once. With a FiringTime of 1 and a magazine of 10 the interval is 0.1, so
            // by TimeInState 0.25 the bullets due at 0, 0.1 and 0.2 have all fired. The ammo check
            // ends the loop once the magazine is empty.
            while (TimeBetweenBullets*BulletsFiredThisCycle < TimeInState && ProjectilesAvailablePerCycle > 0)
            {
                FireBullet();
            }
        }
    }

    private void SetParticleEmission(bool emit)
    {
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
        foreach (ParticleEmitter particleEmitter in FiringEmitters)
        {
            if (particleEmitter)
            {
                particleEmitter.Emit(1);
            }
        }

        // Random pitch and yaw, each within plus or minus BulletAngleVariation degrees, around the
        // emitter's forward axis.
        Quaternion rot = 
            Quaternion.Euler(new Vector3(
                Random.Range(-BulletAngleVariation, BulletAngleVariation),
                Random.Range(-BulletAngleVariation, BulletAngleVariation),
                0
                ));

        Vector3 vel = rot*Vector3.forward*BulletVelocity;
        Vector3 offset = new Vector3();

        if (BulletRandomEmitOffsetInsideSphere > 0)
        {
            offset += Random.insideUnitSphere*
                      BulletRandomEmitOffsetInsideSphere;
        }

        // Velocity and offset are built in the emitter's local space; for a world space emitter
        // the velocity is rotated into world space and the offset becomes a world point around the
        // emitter.
        if (BulletEmitter.useWorldSpace)
        {
            vel = BulletEmitter.transform.localToWorldMatrix.
                MultiplyVector(vel);
            offset = BulletEmitter.transform.localToWorldMatrix.
                MultiplyPoint3x4(offset);

        }
        
        BulletEmitter.Emit(offset, vel, BulletEmitter.maxSize, BulletLifespan, Color.white);

        // Both counters move together: one bullet leaves the magazine and the next due time moves
        // one interval later.
        ProjectilesAvailablePerCycle.Value--;
        BulletsFiredThisCycle++;
    }


    protected override void StateChanged()
    {
        switch (State)
        {
            case EState.Waiting:
                BulletsFiredThisCycle = 0;
                // The magazine is set to whatever AttemptReload returns when asked for a full
                // load, and the reload sound plays only if that is more than zero.
                ProjectilesAvailablePerCycle.Value = AttemptReload(ProjectilesAvailablePerCycle.ValueMax);
                if (ProjectilesAvailablePerCycle > 0)
                {
                    ReloadAudio.Playing = true;
                }
                break;
            case EState.Warmup:
                break;
            case EState.Firing:
                // The interval is based on the full magazine size, not on the bullets actually
                // loaded, so a partly loaded magazine runs out before FiringTime ends.
                TimeBetweenBullets = FiringTime/ProjectilesAvailablePerCycle.ValueMax;

                Debug.Log("Firing " + ProjectilesAvailablePerCycle + " bullets at one per " + TimeBetweenBullets + " seconds");
                // With nothing loaded the state is advanced at once, and base.StateChanged is not
                // called for Firing.
                if (ProjectilesAvailablePerCycle == 0)
                {
                    State++;
                    return;
                }
                break;
            case EState.PostFireSpinndown:
                break;
            case EState.Cooldown:
                ReloadAudio.Playing = false;
                break;
        }
        base.StateChanged();
    }

    private void Awake()
    {
        base.Awake();
        ReloadAudio.Owner = this;
    }

    void Start ()
    {

        base.Start();

        // Must be filled before any bullet hits, since WorldCollisionDelegate checks this list on
        // every collision.
        CollidersToExclude.AddRange(GetComponentsInChildren<Collider>());
        BulletEmitter.GetComponent<RobsParticleAnimator>()
            .WorldCollisionDelegates.Add(WorldCollisionDelegate);


        SetParticleEmission(false);
        if (BulletHitSpawner)
        {
            BulletHitSpawner.emit = false;
        }
        
    }

    /// <summary>
    /// Returning false lets the particle pass through excluded colliders. Otherwise a hit effect
    /// spawns if there is a hit spawner, and rigidbodies are pushed away from the gun and damaged.
    /// </summary>
    private bool WorldCollisionDelegate(RobsParticleAnimator animator, RaycastHit hit, ref Particle particle)
    {
        if (CollidersToExclude.Contains(hit.collider))
        {
            return false;
        }

        if (BulletHitSpawner)
        {
            BulletHitSpawner.Emit(hit.point, Vector3.zero,
                                  BulletHitSpawner.maxSize,
                                  BulletHitSpawner.maxEnergy,
                                  Color.white

                );
        }

        if (hit.rigidbody)
        {
            // Normalising the direction makes the push equal to BulletForce however far the body
            // is from the gun.
            Vector3 dir = hit.rigidbody.transform.position - transform.position;
            dir = dir.normalized;
            hit.rigidbody.AddForce(dir*BulletForce);
            ApplyDamageTo(hit.rigidbody.gameObject);
        }
        
        return true;
    }

    internal override void ManualActivation(bool activated)
    {
        if (activated)
        {
            if (State == EState.Waiting)
            {
                GoToNextState();
            }

            // Pressing again during Cooldown with bullets left resumes firing. TimeInState is set
            // to the next bullet's due time, so InternalUpdate carries on at the same rate instead
            // of firing a catch-up burst.
            if (State == EState.Cooldown && ProjectilesAvailablePerCycle > 0)
            {
                GoToState(EState.Firing);
                TimeInState = TimeBetweenBullets*BulletsFiredThisCycle;
            }
        }
        else
        {
            // Releasing the button ends the burst early only when InterruptFireIfButtonReleased is
            // set.
            if (State == EState.Firing && InterruptFireIfButtonReleased)
            {
                GoToNextState();
            }
        }
    }

    protected override void OnGUIForInfo(bool forUpgrade)
    {
        // Magazine size is shown only for guns that hold more than one bullet.
        if (ProjectilesAvailablePerCycle.ValueMax > 1)
        {
            GUILayout.BeginHorizontal();
            BaseGameManager.OnGUINumberAndDescription(MagazineDescription, ProjectilesAvailablePerCycle.ValueMax, 0, GameManager.FontSizeNormal);
            GUILayout.EndHorizontal();
            
        }
        base.OnGUIForInfo(forUpgrade);
    }

    protected void OnLevelPhaseChange(bool clear)
    {
        base.OnLevelPhaseChange(clear);
        // Only a clearing phase change removes the bullets and hit effects still in flight.
        if (clear)
        {
            if (BulletEmitter)
            {
                BulletEmitter.ClearParticles();
            }

            if (BulletHitSpawner)
            {
                BulletHitSpawner.ClearParticles();
            }
        }
    }
}
