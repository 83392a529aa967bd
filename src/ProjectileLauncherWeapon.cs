/*
 * Launches WeaponProjectile instances at the current target, one volley each time the base weapon
 * enters its Firing state. StateChanged drives the cycle: Waiting and Warmup refill the magazine
 * at once when there is no trickle reload, and Firing gathers targets, picks the best one and
 * calls Fire. When ReloadTimeWhileWaiting is set, InternalUpdate instead reloads one round per
 * interval. FireProjectile sets the volley size from lock quality and spawns each projectile at
 * the firing point. It then keeps the projectile from colliding with this weapon, poses its lock
 * quality animations and launches it.
 */
using System;
using UnityEngine;
using System.Linq;
using LandaVel.Extensions;
using LandaVel;

/// <summary>
/// Projectile Launcher weapon - looks at TargetAquirer component to determine Target and launches
/// projectiles from the firing point using the configured launch method.
/// </summary>
[AddComponentMenu("Sentry/ProjectileLauncherWeapon")]
public class ProjectileLauncherWeapon : Weapon
{
    public enum ESpecialtyLaunchLogic
    {
        Normal,
        MultipleProjectilesByLockQuality,
    }

    /// <summary>
    /// If set, this game object is the firing point.  Otherwise, the weapon's own game object is
    /// used.
    /// </summary>
    [SerializeField]
    private GameObject _FiringPoint;

    /// <summary>
    /// The visual effect / prefab to spawn when a projectile is fired.
    /// </summary>
    public GameObject ProjectileFiredEffect;

    /// <summary>
    /// If not zero, the spawned fired effect is destroyed after this many seconds.
    /// </summary>
    public float ProjectileFiredEffectDestroyInSeconds;

    /// <summary>
    /// How the target is pivoted (autopointed or animated)
    /// </summary>
    public EProjectileLaunchMethod LaunchMethod;

    /// <summary>
    /// How this thing launches things and looks at things.
    /// </summary>
    public ESpecialtyLaunchLogic SpecialtyLaunchLogic;
    /// <summary>
    /// Scales lock quality into extra projectiles under MultipleProjectilesByLockQuality.
    /// </summary>
    public float SpecialtyLaunchLogicValue;

    /// <summary>
    /// While the weapon is below its maximum ammo, it takes this amount of time to reload a unit of ammo
    /// </summary>
    public float ReloadTimeWhileWaiting;

    /// <summary>
    /// The projectile itself to go fire
    /// </summary>
    public WeaponProjectile ProjectileToFire;

    public float AdjustSeekByLockQuality;
    public float AdjustDamageByLockQuality;

    internal int ProjectilesFiredThisCycle;
    /// <summary>
    /// Seconds counted toward the next single round of trickle reload; reset to zero on entering
    /// Waiting.
    /// </summary>
    public float TimeSinceLastReload;

    public bool InterruptFireIfButtonReleased = true;


    public GameObject FiringPoint
    {
        get
        {
            if (_FiringPoint)
            {
                return _FiringPoint;
            }
            return gameObject;
        }
    }

    public override DamageModelComponent DamageModelComponentPerProjectile
    {
        // Damage information comes from the projectile prefab when one is set, and from the base
        // weapon otherwise.
        get { return ProjectileToFire ? ProjectileToFire.DamageModel : base.DamageModelComponentPerProjectile; }
    }


    protected override void StateChanged()
    {
        switch (State)
        {
            case EState.Waiting:
                // With ReloadTimeWhileWaiting at zero the magazine is filled at once; otherwise
                // InternalUpdate reloads it over time.
                TimeSinceLastReload = 0;
                if (ReloadTimeWhileWaiting == 0)
                {
                    ProjectilesAvailablePerCycle.Value = ProjectilesAvailablePerCycle.ValueMax;
                }
                break;
            case EState.Warmup:
                if (ReloadTimeWhileWaiting == 0)
                {
                    ProjectilesAvailablePerCycle.Value = ProjectilesAvailablePerCycle.ValueMax;
                }
                ProjectilesFiredThisCycle = 0;
                break;
            case EState.Firing:

                // The target is chosen on entering Firing, so the projectile seeks the best target
                // at that moment rather than one picked earlier.
                if (TargetAquirer)
                {
                    TargetAquirer.GatherTargets();
                    CurrentTarget = TargetAquirer.BestTarget;
                }

                Fire();


                break;
            case EState.PostFireSpinndown:
                break;
            case EState.Cooldown:
                break;
        }
        base.StateChanged();
    }

    private void Fire()
    {
        switch (SpecialtyLaunchLogic)
        {
            case ESpecialtyLaunchLogic.Normal:

                FireProjectile();

                break;
            case ESpecialtyLaunchLogic.MultipleProjectilesByLockQuality:

                FireProjectile();
                break;
        }
    }


    protected override void InternalUpdate()
    {
        // Runs in every state, not only in Waiting. Subtracting instead of zeroing keeps the
        // leftover time: with a reload time of 2 and 2.1 seconds counted, one round is attempted
        // and 0.1 carries over. At most one round is added per frame, and only while the magazine
        // is below its maximum.
        if (ReloadTimeWhileWaiting != 0)
        {
            TimeSinceLastReload += Time.deltaTime;
            if (TimeSinceLastReload > ReloadTimeWhileWaiting)
            {
                TimeSinceLastReload -= ReloadTimeWhileWaiting;
                if (ProjectilesAvailablePerCycle.Value < ProjectilesAvailablePerCycle.ValueMax)
                {
                    ProjectilesAvailablePerCycle.Value += AttemptReload(1);
                }
            }
        }
        base.InternalUpdate();
    }


    private void FireProjectile()
    {
        int numProjectilesFired = 1;
        float lockQuality = 0;

        if (CurrentTarget && TargetAquirer)
        {
            lockQuality = TargetAquirer.GetLockQuality(CurrentTarget);
        }


        switch (SpecialtyLaunchLogic)
        {
            case ESpecialtyLaunchLogic.MultipleProjectilesByLockQuality:
                // One projectile plus lock quality times SpecialtyLaunchLogicValue, rounded to the
                // nearest whole number. A lock quality of 0.6 and a value of 4 give 2.4 + 0.5 =
                // 2.9, which truncates to 2 extra, so 3 projectiles in total.
                numProjectilesFired += (int)(lockQuality*SpecialtyLaunchLogicValue + 0.5f);
                break;
        }


        for (int i = 0; i < numProjectilesFired; i++)
        {
            // Each projectile in the volley uses one round; once the magazine is empty the
            // remaining passes of the loop do nothing.
            if (ProjectilesAvailablePerCycle.Value > 0)
            {
                ProjectilesFiredThisCycle++;
                ProjectilesAvailablePerCycle.Value--;


                // The projectile starts under the firing point, and clearing its parent lets it
                // move independently of the weapon.
                WeaponProjectile p = FiringPoint.InstantiateAsChild(ProjectileToFire.gameObject).GetComponent<WeaponProjectile>();


                p.transform.parent = null;
                p.SeekerTarget = CurrentTarget;
                p.WeaponTargetInterface = WeaponTargetInterface;

                p.WeaponThatFiredThis = this;

                // The launch method is applied after the seeker and owner fields are set and
                // before Launch.
                WeaponProjectile.ApplyLaunchMethod(p, LaunchMethod, gameObject, ProjectileToFire);
                p.gameObject.OnBranchGO(delegate(GameObject o)
                {
                    // Objects left on the default layer are moved to the Projectile layer; objects
                    // already given a layer keep it.
                    if (o.layer == 0)
                    {
                        o.layer = LayerMask.NameToLayer("Projectile");
                    }


                    if (o.collider)
                    {
                        // Every collider reached in the projectile's branch is set to ignore every
                        // collider reached in this weapon's branch, so a projectile cannot hit the
                        // weapon that fired it.
                        gameObject.OnBranchGO(delegate(GameObject thisObject)
                        {
                            if (thisObject.collider)
                            {
                                Physics.IgnoreCollision(o.collider, thisObject.collider);
                            }
                        });
                    }
                });


                if (ProjectileFiredEffect)
                {
                    GameObject newEffect = FiringPoint.InstantiateAsChild(ProjectileFiredEffect);
                    if (ProjectileFiredEffectDestroyInSeconds != 0)
                    {
                        Destroy(newEffect, ProjectileFiredEffectDestroyInSeconds);
                    }
                }


                // Animation states whose names start with LockQuality are frozen at a normalized
                // time equal to the lock quality, at full weight, on layers counting up from 2.
                // All other states are left as they are, because wh stays at -1 for them.
                if (p.animation)
                {
                    int layerCounter = 2;
                    foreach (AnimationState k in p.animation)
                    {
                        float wh = -1;
                        if (k.name.StartsWith("LockQuality"))
                        {
                            wh = lockQuality;
                        }
                        if (wh >= 0)
                        {
                            k.enabled = true;
                            k.normalizedSpeed = 0;
                            k.weight = 1;
                            k.normalizedTime = wh;
                            k.layer = layerCounter++;

                        }
                    }

                }

                // Launch comes last, so the projectile starts with its target, owner, layer and
                // animation already set.
                p.Launch();

            }
        }
    }

    internal override void ManualActivation(bool activated)
    {
        if (activated)
        {
            // A press only starts a cycle from Waiting; presses in any other state are ignored.
            if (State == EState.Waiting)
            {
                GoToNextState();
            }
        }
        else
        {
            if (State == EState.Firing && InterruptFireIfButtonReleased)
            {
                GoToNextState();
            }
        }
    }

    protected override void OnGUIForInfo(bool forUpgrade)
    {
        // The base weapon info is drawn first, then the projectile's own tooltip.
        base.OnGUIForInfo(forUpgrade);

        if (ProjectileToFire)
        {
            ProjectileToFire.OnGUIForTooltip(CurrentUpgradeInfo, forUpgrade);
        }
    }

}
