/*
 * Runs a set of weapons automatically. Each frame, when every weapon is Waiting and the owning
 * structure, if there is one, is built, it gathers targets and gives them to the weapons in order
 * before calling Fire. Target acquisition and the owning structure are looked up on first use and
 * then cached. FastComponentRef is a small cached component lookup that converts implicitly to the
 * component it wraps.
 */
using System;
using System.Linq;
using LandaVel.Extensions;
using UnityEngine;
using LandaVel;

/// <summary>
/// The sentry which houses and attackes with weapons.
/// </summary>
[AddComponentMenu("Sentry/Sentry")]
public class Sentry : AdvancedMonoBehavior
{
    internal TargetAquire TargetAquirer
    {
        get
        {
            if (_TargetAquirer == null)
            {
                _TargetAquirer = new FastComponentRef<TargetAquire>(this);
            }
            return _TargetAquirer;
        }
    }
    private FastComponentRef<TargetAquire> _TargetAquirer;

    /// <summary>
    /// Global on/off switch.  Doesn't matter if the weapon is pointing, still firing, spinned
    /// down, etc - when off, the sentry doesn't gather targets and fire on its own.
    /// </summary>
    public bool IsAutomatic = true;

    /// <summary>
    /// All the weapons!  Blam!  Powww!
    /// </summary>
    public Weapon[] Weapons;


    internal bool IsWeaponsReadyToFire
    {
        get
        {
            // A structure that exists but is not yet built keeps all the weapons idle; with no
            // owner structure this check passes.
            if (OwnerStructure && !OwnerStructure.IsBuilt)
            {
                return false;
            }

            // Any weapon still in its cycle holds back all of them, so the group fires together.
            // An empty array counts as ready.
            foreach (Weapon weapon in Weapons)
            {
                if (weapon.State != Weapon.EState.Waiting)
                {
                    return false;
                }
            }
            return true;
        }
    }


    public Structure OwnerStructure
    {
        get
        {
            if (!_OwnerStructure)
            {
                _OwnerStructure = this.Get<Structure>();
            }
            return _OwnerStructure;
        }
    }
    private Structure _OwnerStructure;

    void Start()
    {
        foreach (Weapon weapon in Weapons)
        {
            // Gives each weapon a reference back to this sentry.
            weapon.OwnerSentry = this;
        }
    }

    void Update()
    {

        if (IsWeaponsReadyToFire && IsAutomatic)
        {
            TargetAquirer.GatherTargets();

            int offset = 0;
            foreach (Weapon weapon in Weapons)
            {
                // Weapon i gets gathered target i; weapons beyond the number of targets are
                // skipped this frame.
                if (offset < TargetAquirer.GatheredTargets.Count)
                {
                    weapon.CurrentTarget = TargetAquirer.GatheredTargets[offset];
                    weapon.Fire();
                }
                offset++;
            }
        }
    }


    public void OnGUIAddInfo()
    {
        string targets = string.Empty;

        // The air and ground flags choose the label; with neither set, nothing is drawn.
        if (TargetAquirer.AquireAirTargets && TargetAquirer.AquireGroundTargets)
        {
            targets = "Targets Air and Ground units";
        }
        else if (TargetAquirer.AquireAirTargets)
        {
            targets = "Targets Air units";
        }
        else if (TargetAquirer.AquireGroundTargets)
        {
            targets = "Targets Ground units";
        }



        if (targets.Length > 0)
        {
            Global.GUIColorize(BaseGameManager.ColorOfGUICast("Number"),() =>
            {
                GUILayout.Label(targets, Global.Sized(GameManager.FontSizeSmall, GUI.skin.label));
            });
        }

    }

    public void OnGUIForPurchaseEvent()
    {
        OnGUIAddInfo();
    }

    public void OnGUIForUpgradeEvent()
    {
        OnGUIAddInfo();
    }
}

class FastComponentRef<T> where T : Component
{
    internal GameObject Owner;

    public FastComponentRef(GameObject o)
    {
        Owner = o;
    }

    public FastComponentRef(Component o) : this(o.gameObject)
    {
    }

    internal T Ref
    {
        get
        {
            // Fetched again whenever the cached component is missing or destroyed.
            if (!_Ref)
            {
                _Ref = Owner.Get<T>();
            }
            return _Ref;
        }
    }

    /// <summary>
    /// Lets a FastComponentRef be used wherever T is expected, as the TargetAquirer property does
    /// when it returns the wrapper.
    /// </summary>
    public static implicit operator T(FastComponentRef<T> t)
    {
        return t.Ref;
    }

    private T _Ref;
}
