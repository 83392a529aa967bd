/*
 * Runs a weapon through a timed cycle of Waiting, Warmup, Firing, PostFireSpinndown and Cooldown,
 * advanced in Update. A duration of zero skips its state at once. A trigger pulse sets the target
 * and calls Fire, which leaves Waiting. Each state change selects an animation, rechecks the haste
 * buff and decides which of the three audio emitters play. The weapon also turns toward its
 * target, draws projectiles from a shared resource, resolves its owning Sentry and Structure, and
 * builds AttackInfo to pass damage to components implementing IWeaponTarget.
 */
using UnityEngine;
using System.Collections.Generic;
using LandaVel;

/* weapons are able to have a target */
[AddComponentMenu("Sentry/Weapon")]
public class Weapon : AdvancedMonoBehavior, Trigger.IPulse
{
	public const string PulseAttemptFireAtTarget = "AttemptFireAtGameObjects";
	public const string OnWeaponKilledTarget = "OnWeaponKilledTarget";
	
	public float DamageMultiplier = 1;
	protected DamageModelComponent _DamageModelComponent;
	public List<string> ReportKillStatistics;
	
	internal Sentry _OwnerSentry;
	Structure _OwnerStructure;
	[SerializeField]
	public InternalAudioEmitter AudioWeaponWarmup;
	[SerializeField]
	public InternalAudioEmitter AudioWeaponFiring;
	[SerializeField]
	public InternalAudioEmitter AudioWeaponCooldown;
	/// <summary>
	/// Either 1 or 2. It scales both time in state and turning speed, and is recomputed only on
	/// state changes.
	/// </summary>
	protected float CycleSpeedMultiplier = 1;
	
	public ECycleDisplayMethod GUICycleDisplayMethod;
	public bool AddToGUI = true;
	
	public int ProjectileResourceCost;
	
	public float AnimationCrossFadeTime = 0.2f;
	
	public AdvancedInt ProjectilesAvailablePerCycle = new AdvancedInt();
	
	public DisplayedAdvancedValue ProjectilesAvailableThisCycleDisplay = new DisplayedAdvancedValue();
	internal AdvancedInt ResourceToDrawFrom;
	/// <summary>
	/// Scales how much of ResourceToDrawFrom AttemptReload treats as available.
	/// </summary>
	internal float AvailableResourcesMultiplier = 1;
	
	public bool ReloadAtStartup = false;
	public float CooldownTime = 1;
	
	public float FiringTime = 1;
	public float AutoPointZToTargetSpeed = 1;
	internal float AutoPointZToTargetSpeedMultiplierForState = 1;
	internal Quaternion CurrentAutopointDirection = Quaternion.identity;
	
	Target _CurrentTarget;
	protected IWeaponTarget WeaponTargetInterface;
	internal EState State = EState.Waiting;
	public float WarmupTime = 0;
	protected float PostFireSpindownTime = 0;
	internal float TimeInState = 0;
	/// <summary>
	/// GoToNextState adds one to the enum value, so the declaration order is the cycle order.
	/// </summary>
	internal enum EState
	{
		Waiting,
		Warmup,
		Firing,
		PostFireSpinndown,
		Cooldown,
	}
	
	public enum ECycleDisplayMethod
	{
		None,
		ShowAllSections,
		CombineToShowCycleTime,
		CombineToShowCycleTimeAsCooldown,
	}
	
	public interface IWeaponTarget
	{
		void GetHitBy(DamageModelComponent damage, AttackInfo attackInfo);
		Vector3 GetPositionInSeconds(float seconds);
	}

	void Trigger.IPulse.Pulse(string name, params object[] objects)
	{
		if(name == PulseAttemptFireAtTarget)
		{
			// Pulses that arrive mid-cycle are ignored. A first argument that is not a Target
			// becomes a null target.
			if(State == EState.Waiting)
			{
				Target target = objects[0] as Target;
				CurrentTarget = target;
				Fire();
			}
		}
	}
	
	void UpdateCycleSpeedMultiplier()
	{
		CycleSpeedMultiplier = 1;
		
		// Haste halves every phase. For example, CooldownTime 1 ends after 0.5 s of real time.
		if(OwnerStructure && TemporaryBuff.Find(OwnerStructure.gameObject, TemporaryBuff.EType.Haste))
		{
			CycleSpeedMultiplier *= 2;
		}
	}

	internal WeaponTrigger WeaponTrigger
	{
		get
		{
			// Searches up the hierarchy on every access; the result is not cached.
			return Global.GetUpTree<WeaponTrigger>(gameObject);
		}
	}
	
	public virtual void WeaponKilled(GameObject victim)
	{
		if(OwnerStructure)
		{
			OwnerStructure.SendMessage("OnKill", victim);
		}
		
		if(WeaponTrigger)
		{
			WeaponTrigger.Pulse(OnWeaponKilledTarget, this, victim);
		}
		
		foreach(string statName in ReportKillStatistics)
		{
			Stat.Increment(statName);
		}
	}
	
	public TargetAquire TargetAquirer
	{
		get
		{
			if(OwnerSentry)
			{
				return OwnerSentry.TargetAquirer;
			}
			else
			{
				// Without a sentry, uses the nearest TargetAquire on this object or any ancestor.
				for(Transform xform = transform; xform; xform = xform.parent)
				{
					if(xform.gameObject.GetComponent<TargetAquire>())
					{
						return xform.gameObject.GetComponent<TargetAquire>();
					}
				}
				
				return null;
			}
		}
	}
	
	public DamageModelComponent DamageModelComponent
	{
		get
		{
			// Cached once it is found; the lookup repeats while the value is still null.
			if(!_DamageModelComponent)
			{
				_DamageModelComponent = global::DamageModelComponent.Get(this);
			}
			
			return _DamageModelComponent;
		}
	}
	
	public virtual DamageModelComponent DamageModelComponentPerProjectile
	{
		get
		{
			return DamageModelComponent;
		}
	}
	
	public float AverageDamage
	{
		get
		{
			float ret = 0;
			if(DamageModelComponentPerProjectile)
			{
				// Counts at least one projectile. With an average of 10, 0 available gives 10 and
				// 3 available gives 30.
				ret += System.Math.Max(ProjectilesAvailablePerCycle.Value, 1) * DamageModelComponentPerProjectile.CurrentModel.AverageDamage;
			}
			return ret;
		}
	}
	
	internal Sentry OwnerSentry
	{
		get
		{
			return _OwnerSentry;
		}
		set
		{
			if(_OwnerSentry != value)
			{
				_OwnerSentry = value;
			}	
		}
	}
	
	internal Structure OwnerStructure
	{
		get
		{
			// Cached. It tries the sentry's structure first, then a Structure in the parents.
			if(!_OwnerStructure)
			{
				if(OwnerSentry)
				{
					_OwnerStructure = OwnerSentry.OwnerStructure;
				}
				
				if(!_OwnerStructure)
				{
					_OwnerStructure = GetFromParents<Structure>();
				}
			}
			
			return _OwnerStructure;
		}
	}
	
	public UpgradeInfo CurrentUpgradeInfo
	{
		get
		{
			return OwnerStructure ? OwnerStructure.CurrentUpgradeInfo : null;
		}
	}
	
	/// <summary>
	/// Used as the Inflictor of this weapon's attacks, so hits are attributed to the owning
	/// structure when there is one.
	/// </summary>
	internal GameObject DamageSource
	{
		get
		{
			if(OwnerStructure)
			{
				return OwnerStructure.gameObject;
			}
			else
			{
				return gameObject;
			}
		}
	}

	public UpgradeInfo UpgradeInfo
	{
		get
		{
			if(OwnerStructure)
			{
				return OwnerStructure.CurrentUpgradeInfo;
			}
			
			return null;
		}
	}

	/// <summary>
	/// Runs before Start, so the emitters' AudioSources exist before any GoToState toggles Playing.
	/// </summary>
	protected void Awake()
	{
		AudioWeaponFiring.Owner = this;
		AudioWeaponWarmup.Owner = this;
		AudioWeaponCooldown.Owner = this;
	}

	// Use this for initialization
	protected void Start ()
	{
		// Applies the animation and haste check for the initial Waiting state.
		StateChanged();
		
		ProjectilesAvailableThisCycleDisplay.Setup(gameObject);
		ProjectilesAvailableThisCycleDisplay.Value = ProjectilesAvailablePerCycle;
		
		if(ReloadAtStartup)
		{
			// Without a resource and with a positive cost, AttemptReload grants one projectile;
			// with zero cost it grants all requested.
			ProjectilesAvailablePerCycle.Value += AttemptReload(ProjectilesAvailablePerCycle.ValueMax);
		}
	}
	
	void OnDisable()
	{
		// Refunds unspent projectiles. For example, 3 left at cost 2 returns 6 to the resource.
		if(ProjectilesAvailablePerCycle > 0 && ResourceToDrawFrom != null)
		{
			ResourceToDrawFrom.Value += ProjectileResourceCost * ProjectilesAvailablePerCycle;
			ProjectilesAvailablePerCycle.Value = 0;
		}
		ProjectilesAvailableThisCycleDisplay.Disable();
	}
	
	/// <summary>
	/// Returns how many projectiles were paid for and deducts their cost. Trace: cost 2, resource
	/// 5, multiplier 1, 4 requested gives 5→3, 3→1, then stops because 1 &lt; 2. It returns 2 and
	/// leaves 1 in the resource.
	/// </summary>
	protected int AttemptReload(int numProjectiles)
	{
		int ret = 0;
		
		int availableResources = 0;
		if(ResourceToDrawFrom != null)
		{
			availableResources = (int)(AvailableResourcesMultiplier * ResourceToDrawFrom.Value);
		}
		
		for(;numProjectiles > 0; numProjectiles--)
		{
			if(ProjectileResourceCost * ret > availableResources)
			{
				break;
			}
			
			if(ResourceToDrawFrom != null)
			{
				if(ResourceToDrawFrom.Value >= ProjectileResourceCost)
				{
					ResourceToDrawFrom.Value -= ProjectileResourceCost;
				}
				else
				{
					break;
				}
			}
			
			++ret;
		}
		
		return ret;
	}
	
	internal bool IsMouseOverThis
	{
		get
		{
			Structure structure = OwnerStructure;
			
			if(structure && structure.IsMouseOverThis)
			{
				return true;
			}
			
			return false;
		}
	}
	
	internal Target CurrentTarget
	{
		set
		{
			// Keeps the first IWeaponTarget component of the new target. The field is cleared
			// first, so a target without one leaves it null.
			if(value != _CurrentTarget)
			{
				_CurrentTarget = value;
				WeaponTargetInterface = null;
				if(_CurrentTarget)
				{
					Component[] comps = _CurrentTarget.GetComponents<Component>();
					foreach(Component comp in comps)
					{
						if(comp is IWeaponTarget)
						{
							WeaponTargetInterface = comp as IWeaponTarget;
							break;
						}
					}
				}
			}
		}
		get
		{
			return _CurrentTarget;
		}
	}
	
	internal Vector3 CurrentTargetPosition
	{
		get
		{
			if(CurrentTarget)
			{
				return CurrentTarget.AimPosition;
			}
			else
			{
				return new Vector3(0, 0, 0);
			}
		}
	}

	public float TotalCycleTime
	{
		get
		{
			// Excludes PostFireSpindownTime and ignores haste.
			return FiringTime + WarmupTime + CooldownTime;
		}
	}
	
	internal float MaxRange
	{
		get
		{
			if(OwnerSentry && OwnerSentry.TargetAquirer)
			{
				return OwnerSentry.TargetAquirer.MaxRange;
			}
			else
			{
				return 0;
			}
		}
	}

	/// <summary>
	/// Resets the timer and the per-state turn multiplier. A zero duration recurses straight on.
	/// For example, Fire with WarmupTime 0 enters Warmup and then Firing in the same call. Waiting
	/// never skips, so the recursion stops there even when all durations are zero.
	/// </summary>
	internal void GoToState(EState state)
	{
		State = state;
		TimeInState = 0;
		AutoPointZToTargetSpeedMultiplierForState = 1;
		StateChanged();
		switch(State)
		{
		case EState.Warmup:
			if(WarmupTime == 0)
			{
				GoToNextState();
			}
			break;
		case EState.Firing:
			if(FiringTime == 0)
			{
				GoToNextState();
			}
			break;
		case EState.PostFireSpinndown:
			if(PostFireSpindownTime == 0)
			{
				GoToNextState();
			}
			break;
		case EState.Cooldown:
			CurrentTarget = null;
			if(CooldownTime == 0)
			{
				GoToNextState();
			}
			break;
		}
		
		// Runs after any nested skips and reads the State field, so it reflects the final state.
		// The Playing setters ignore repeated values.
		AudioWeaponWarmup.Playing = (State == EState.Warmup);
		AudioWeaponFiring.Playing = (State == EState.Firing);
		AudioWeaponCooldown.Playing = (State == EState.PostFireSpinndown || State == EState.Cooldown);
	}
	
	internal void GoToNextState()
	{
		// Adding one past Cooldown wraps back to Waiting.
		State += 1;
		if(State > EState.Cooldown)
		{
			State = EState.Waiting;
		}
		GoToState(State);
		
	}
	
	protected virtual void StateChanged()
	{
		// Passes the state's name, such as "Cooldown", to PlayWithPrefix.
		Global.PlayWithPrefix(animation, State.ToString(), AnimationCrossFadeTime);
		UpdateCycleSpeedMultiplier();
	}

	// Update is called once per frame
	void Update ()
	{
		// Called every frame.
		ProjectilesAvailableThisCycleDisplay.Setup(gameObject);
		
		InternalUpdate();
	}
	
	protected virtual void InternalUpdate()
	{
		switch(State)
		{
		case EState.Warmup:
			// Uses >=, so a phase ends as soon as its scaled time is reached.
			if(TimeInState >= WarmupTime)
			{
				GoToNextState();
			}
			break;
		case EState.Firing:
			if(TimeInState >= FiringTime)
			{
				GoToNextState();
			}
			break;
		case EState.PostFireSpinndown:
			if(TimeInState >= PostFireSpindownTime)
			{
				GoToNextState();
			}
			break;
		case EState.Cooldown:
			if(TimeInState >= CooldownTime)
			{
				GoToNextState();
			}
			break;
		}
		
		// Without a target, keeps turning toward the last stored direction. Example at speed 1, 60
		// fps and no haste: each frame rotates at most about 0.025 degrees, then slerps about 4%
		// of the remaining way.
		if(AutoPointZToTargetSpeed > 0)
		{
			if(CurrentTarget)
			{
				Vector3 targetDirection = CurrentTarget.transform.position - transform.position;
				CurrentAutopointDirection = Quaternion.LookRotation(targetDirection);
			}
			
			float speed = AutoPointZToTargetSpeedMultiplierForState * AutoPointZToTargetSpeed * Time.deltaTime * CycleSpeedMultiplier;
			if(speed > 0)
			{
				Quaternion goal = Quaternion.RotateTowards(transform.rotation, CurrentAutopointDirection, speed * 1.5f);
				transform.rotation = Quaternion.Slerp(goal, CurrentAutopointDirection, speed * 2.5f);
			}
		}
		
		// Haste doubles how fast states expire.
		TimeInState += Time.deltaTime * CycleSpeedMultiplier;
	}
	
	internal virtual void Fire()
	{
		GoToNextState();
	}
	
	internal virtual void ManualActivation(bool activated)
	{
		
	}
	
	/// <summary>
	/// Weapon is left unset here, so AttackInfo falls back to a Weapon component on the source.
	/// </summary>
	internal static AttackInfo GetNewAttackInfo(GameObject source, float scale)
	{
		return new AttackInfo()
			{
				Inflictor = source,
				DamageScale = scale,
			};
	}
	
	internal AttackInfo GetNewAttackInfo(float scale)
	{
		AttackInfo ret = GetNewAttackInfo(DamageSource, scale);
		// Set explicitly because the inflictor may be the structure, and ReportKill must still
		// reach this weapon.
		ret.Weapon = this;
		return ret;
	}
	
	internal void ApplyDamageTo(IWeaponTarget target)
	{
		target.GetHitBy(DamageModelComponent, GetNewAttackInfo(1));
	}
	
	internal static void ApplyDamageFrom(GameObject from, DamageModelComponent damage, GameObject target, float scale)
	{
		ApplyDamage(target, damage, GetNewAttackInfo(from, scale));
	}
	
	/// <summary>
	/// Every IWeaponTarget component on the object is hit, unlike CurrentTarget, which keeps only
	/// the first.
	/// </summary>
	internal static void ApplyDamage(GameObject target, DamageModelComponent damage, AttackInfo attackInfo)
	{
		Component[] comps = target.GetComponents<Component>();
		foreach(Component comp in comps)
		{
			if(comp is IWeaponTarget)
			{
				(comp as IWeaponTarget).GetHitBy(damage, attackInfo);
			}
		}
	}
	
	internal static void ApplyDamageFrom(WeaponProjectile from, GameObject target, float scale)
	{
		DamageModelComponent damage = from.DamageModel;
		if(!damage)
		{
			Debug.LogWarning(from + " has no DamageModel attached");
		}
		else
		{
			// When the projectile has no firing weapon, the inflictor is null and the AttackInfo
			// carries no weapon.
			GameObject source = from.WeaponThatFiredThis ? from.WeaponThatFiredThis.gameObject : null;
			ApplyDamageFrom(source, damage, target, scale);
		}
	}
	
	internal void ApplyDamageTo(GameObject target)
	{
		ApplyDamageTo(target, 1);
	}
	
	internal void ApplyDamageTo(GameObject target, float scale)
	{
		ApplyDamage(target, DamageModelComponent, GetNewAttackInfo(scale));
	}
	
	void OnGUIForPurchaseEvent()
	{
		if(AddToGUI)
		{
			OnGUIForInfo(false);
		}
	}
	
	void OnGUIForUpgradeEvent()
	{
		if(AddToGUI)
		{
			OnGUIForInfo(true);
		}
	}
	
	protected virtual void OnGUIForInfo(bool forUpgrade)
	{
		if(DamageModelComponent != null)
		{
			DamageModelComponent.OnGUIForTooltip(forUpgrade);
		}
		
		// Only the two combined modes draw anything here; None and ShowAllSections add nothing.
		switch(GUICycleDisplayMethod)
		{
		case ECycleDisplayMethod.CombineToShowCycleTime:
		case ECycleDisplayMethod.CombineToShowCycleTimeAsCooldown:
			{
				float time = TotalCycleTime;
				
				GUILayout.BeginHorizontal();
				
				Global.GUIColorize(BaseGameManager.ColorOfGUICast("Description"), delegate {
						string text = "Total Cycle Time:";
						if(GUICycleDisplayMethod == ECycleDisplayMethod.CombineToShowCycleTimeAsCooldown)
						{
							text = "Cooldown:";
						}
						GUILayout.Label(text, GameManager.FontSizeNormal.Sized(GUI.skin.label));
					});
				
				Global.GUIColorize(BaseGameManager.ColorOfGUICast("Number"), delegate {
						GUILayout.Label(" " + time + " seconds", GameManager.FontSizeNormal.Sized(GUI.skin.label));
					});
			
				GUILayout.EndHorizontal();
				break;
			}
		}
	}
	
	protected void OnLevelPhaseChange(bool clear)
	{
		if(clear)
		{
			// Steps through each remaining state so each one's entry logic runs, for example
			// Cooldown clearing the target. It ends because Cooldown wraps to Waiting.
			while(State != EState.Waiting)
			{
				GoToNextState();
			}
		}
	}
}
