using System;
using System.Linq;
using UnityEngine;
using LandaVel;
using LandaVel.Extensions;

/// <summary>
/// The gun which goes boom.  Can fire either by clicking somewhere or dragging to a location. A
/// projectile goes to that location, spawns a sub weapon, and then tether death.
/// </summary>
[AddComponentMenu("Sentry/Manually Activated Weapon")]
public class ManuallyActivatedWeapon : Weapon
{
    /// <summary>
    /// How the player sets this weapon off. Update only checks for activation once a charge is
    /// held.
    /// </summary>
    public enum EActivationMethod
    {
        /// <summary>
        /// A right click somewhere and the gun activates there
        /// </summary>
        RightClick,

        /// <summary>
        /// Upon dragging the gun to a destination it is activated there.
        /// </summary>
        DragDropLocation,
    }

    /// <summary>
    /// Amount of time to charge the ability
    /// </summary>
    public AdvancedFloat ChargeTime = new AdvancedFloat();

    /// <summary>
    /// Prefab of widget to display a virtual mouse drag location
    /// </summary>
    public GameObject DragDropTargetPrefab;
    internal GameObject DragDropTarget;

    /// <summary>
    /// The projectile that will fire
    /// </summary>
    public WeaponProjectile ProjectilePrefab;
    /// <summary>
    /// The actual weapon that will spawn and fire after the projectile dies
    /// </summary>
    public Weapon SubWeaponPrefab;
    internal Weapon SubWeaponInstance;

    /// <summary>
    /// Charges ready to spend. While this is above zero the charged effect shows and no further
    /// charging runs.
    /// </summary>
    internal int NumCharges;

    internal bool GainChargeInCooldown;
    public InternalAnimatedActivationEffect ChargedEffect;
    public InternalAnimatedActivationEffect ChargingEffect;
    public EActivationMethod ActivationMethod;
    /// <summary>
    /// Lets charging be paused. When it is false, the charging effect stays off even with no charge
    /// held.
    /// </summary>
    private bool IsChargingAvailable = true;

    /// <summary>
    /// Launch point and rotation. ActivateInternal(true) copies them from this transform before
    /// anything is placed.
    /// </summary>
    private Vector3 ActivationPosition;
    private Vector3 ActivationDestination;
    private Quaternion ActivationRotation;
    /// <summary>
    /// Distance the projectile may travel before it dies. A right click uses zero; a drag uses the
    /// distance from this weapon to the drop point.
    /// </summary>
    private float ActivationDeathTether;

    void Awake()
    {
        base.Awake();
    }

	void Start ()
	{
	    base.Start();
	    // Created in Start so the sub weapon exists before the first activation. ActivateInternal
	    // calls this again in case the instance was destroyed.
	    AssureSubWeapon();
	    ChargedEffect.Owner = OwnerStructure;
	    ChargingEffect.Owner = OwnerStructure;
	    
        
    }

    /// <summary>
    /// Each frame, either charges the weapon or, once a charge is held, listens for the configured
    /// activation input.
    /// </summary>
    void Update()
    {
        InternalUpdate();
        ChargedEffect.Active = NumCharges > 0;
        // Charging and charged are never shown together. The charged effect takes priority.
        ChargingEffect.Active = !ChargedEffect.Active && IsChargingAvailable;

        if (ChargingEffect.Active)
        {
            // Charge time builds only while the weapon is idle, so it does not advance during a
            // firing cycle.
            if (State == EState.Waiting)
            {
                ChargeTime.Value += Time.deltaTime;
            }

            ChargingEffect.NormalizedTime = ChargeTime;
            if (ChargeTime.Normalized > 1.0f)
            {
                NumCharges++;
            }
        }
        else
        {
            switch (ActivationMethod)
            {
                case EActivationMethod.RightClick:
                    if (IsMouseOverThis)
                    {
                        if (Input.GetMouseButtonUp(1))
                        {
                            // A right click activates on the weapon itself, so destination and
                            // launch point coincide. ActivateInternalGO then keeps the current
                            // rotation, because the direction has zero length.
                            ActivationDestination = transform.position;
                            ActivationDeathTether = 0.0f;
                            ActivateInternal(true);
                        }
                    }
                    break;

                case EActivationMethod.DragDropLocation:

                    // A press on this weapon registers it as a drag source. The drop is then
                    // delivered through OnDragDropReleased.
                    if (IsMouseOverThis && DragDrop.Left.Clicked)
                    {
                        DragDrop.Left.DragSourceObjects.Add(this);
                    }

                    if (DragDrop.Left.Dragging && DragDrop.Left.DragSourceObjects.Contains(this))
                    {
                        // Only one target widget exists per drag. It is created on the first
                        // dragging frame and reused after that.
                        if (!DragDropTarget && DragDropTargetPrefab)
                        {
                            DragDropTarget = (GameObject)Instantiate(DragDropTargetPrefab);
                        }

                    }
                    else
                    {
                        KillDragDropTarget();
                    }

                    if (DragDropTarget)
                    {
                        // The widget follows the highest world point under the mouse, and that
                        // point becomes the destination on release.
                        DragDropTarget.transform.position = StructurePlacementHandler.Singleton.WorldHighestMousePosition;
                    }
                    break;

            }

        }
    }
    /// <summary>
    /// The widget fades over half a second and is destroyed after 4 seconds. The reference is
    /// cleared at once, so a new drag can create a fresh widget.
    /// </summary>
    private void KillDragDropTarget()
    {
        if (DragDropTarget)
        {
            Debug.Log("Killing drag drop target");
            Destroy(DragDropTarget, 4);
            DragDropTarget.FadeOutAlpha(true, 0.5f);
            DragDropTarget = null;
        }
    }

    /// <summary>
    /// Launches the projectile and activates the sub weapon at the activation destination.
    /// </summary>
    /// <param name="setThisAsLaunchPoint">If true, the tank will invoke the weapon attack FROM its
    /// current position TO the target.  If false, we assume it's already been activated and is
    /// targeting to where it's already been activated</param>
    private void ActivateInternal(bool setThisAsLaunchPoint)
    {
        // Resets the charge timer so charging starts over after each activation.
        NumCharges = Math.Min(NumCharges - 1, 0);
        ChargeTime.Value = 0;

        // When true, the launch point is taken from this transform; when false, the stored launch
        // point and rotation are reused.
        if (setThisAsLaunchPoint)
        {
            ActivationPosition = transform.position;
            ActivationRotation = transform.rotation;
        }

        if (ProjectilePrefab)
        {
            WeaponProjectile p = ((GameObject) Instantiate(ProjectilePrefab.gameObject)).Get<WeaponProjectile>();
            ActivateInternalGO(p.gameObject);
            // The projectile is placed and aimed before its owner and tether are set, and only
            // then launched.
            p.WeaponThatFiredThis = this;
            p.DeathTether = ActivationDeathTether;
            p.Launch();

        }

        AssureSubWeapon();

        // The sub weapon is moved to the destination and fired there directly, at the same moment
        // the projectile is launched.
        if (SubWeaponPrefab && SubWeaponInstance)
        {
            ActivateInternalGO(SubWeaponInstance.gameObject);
            SubWeaponInstance.transform.position = ActivationDestination;
            SubWeaponInstance.ManualActivation(true);
            
        }
    }

    private void AssureSubWeapon()
    {
        if (!SubWeaponInstance && SubWeaponPrefab)
        {
            SubWeaponInstance = this.InstantiateAsChild(SubWeaponPrefab).GetComponent<Weapon>();
        }
    }

    private void ActivateInternalGO(GameObject o)
    {
        // LookRotation needs a non-zero direction. When the destination equals the launch point,
        // the last rotation is kept.
        if ((ActivationDestination - ActivationPosition).magnitude > 0)
        {
            ActivationRotation = Quaternion.LookRotation(ActivationDestination - ActivationPosition);
        }

        o.transform.position = ActivationPosition;
        o.transform.rotation = ActivationRotation;
    }

    /// <summary>
    /// Activation happens only if a target widget exists, meaning the drag went on long enough to
    /// spawn one.
    /// </summary>
    private void OnDragDropReleased(DragDrop dragDrop)
    {
        if (DragDropTarget)
        {
            ActivationDestination = DragDropTarget.transform.position;
            // The tether equals the straight-line drag distance. For example, a drop 12 units away
            // gives a tether of 12.
            ActivationDeathTether = (ActivationDestination - transform.position).magnitude;
            ActivateInternal(true);
            KillDragDropTarget();
        }
    }

    private void OnDragDropCancelled(DragDrop dragDrop)
    {
        KillDragDropTarget();
    }

    protected override void OnGUIForInfo(bool forUpgrade)
    {
        if (!forUpgrade)
        {
            string activationDesc = string.Empty;

            switch (ActivationMethod)
            {
                case EActivationMethod.DragDropLocation:
                    activationDesc = "Left click and drag to activate";
                    break;
                case EActivationMethod.RightClick:
                    activationDesc = "Right click to activate";
                    break;
            }

            Global.GUIColorize(BaseGameManager.ColorOfGUICast("SmallDescription"),() =>
            {
                GUILayout.Label(activationDesc, Global.Sized(GameManager.FontSizeSmall, GUI.skin.label));
            });

            Global.GUIColorize(BaseGameManager.ColorOfGUICast("SmallDescription"), () =>
            {
            });

        }

        base.OnGUIForInfo(forUpgrade);
    }
}
