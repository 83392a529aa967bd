/*
 * Drives one enemy unit: it turns weapon hits and collisions into accumulated damage, stun and
 * temperature, and from those decides whether the unit keeps moving, dies or detonates. Start
 * sizes the unit from its size and the running level, covering health scale, bounty, HUD bar and
 * animation states, and ends by setting FrozenTemperature, which the temperature logic divides by.
 * GetHitBy and OnCollisionEnter both funnel into ApplyDamage, which updates the damage model,
 * shows a popup number and calls Die or Detonate. Update then decays stun and temperature each
 * frame and feeds the result into ControlMultiplier, which throttles the formation follower and
 * the physics mover.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LandaVel;
using LandaVel.Particles;

[AddComponentMenu("Sentinels/Creep")]
public class Creep : AdvancedMonoBehavior, Weapon.IWeaponTarget
{
	/// <summary>
	/// Filled lazily by the Damage property, so read it through Damage rather than directly.
	/// </summary>
	internal FastComponentRef<DamageModelComponent> _Damage;
	public GameObject DetonatePrefab;
	public GameObject DeathHitPrefab;
	public EUnitSize Size = EUnitSize.Medium;
	public EUnitSpeed Speed = EUnitSpeed.Normal;
	/// <summary>
	/// Picked in Start by name substring; the first match wins for the normal and temperature
	/// states.
	/// </summary>
	private AnimationState NormalAnimationState;
	private AnimationState NormalizedTemperatureAnimationState;
	private List<AnimationState> StunAnimationStates = new List<AnimationState>();
	private PhysicsMover Mover;
	/// <summary>
	/// Set in Start only when a PhysicsMover exists: Fast gives 4, Normal gives 2, and other speeds
	/// keep 1. It is multiplied with ControlMultiplier to give the mover's drive.
	/// </summary>
	private float _DrivePowerMultiplier = 1f;
	public float OffsetAboveFollowNode;
	public float FormationScale = 1;
	public float FormationSpacingScale = 1;
	public float EffectScaleMultiplier = 1;
	private GameObject HUDStatusDisplay;
	private GUINormalizedStatusBar HealthDisplay;
	private float _ControlMultiplier;
	/// <summary>
	/// A value of 1 counts as unset for the Power setter's guard.
	/// </summary>
	private float _Power = 1;
	internal float Bounty;
	/// <summary>
	/// Keeps AwardBounty idempotent, because both Escape and Die call it.
	/// </summary>
	private bool BountyAwarded;
	internal float EnergyFromKill;

	/// <summary>
	/// Tested as a boolean in Update, where it gates the formation and base temperature checks.
	/// </summary>
	private PolledBoolean InfrequentUpdateCheck = new PolledBoolean(2);

	/// <summary>
	/// Captured in Start and restored when stun ends, because stunning sets angular drag to 0.
	/// </summary>
	float DefaultAngularDrag;
	private bool _Stunned;
	/// <summary>
	/// Set whenever the temperature total is nonzero, and cleared by Update once the normalized
	/// temperature returns to exactly 0.
	/// </summary>
	bool TempCheckActive;

	internal static List<Creep> ForPreview = new List<Creep>();

	/// <summary>
	/// The temperature total divided by FrozenTemperature and clamped to [-1, 1] in Update;
	/// negative means cold.
	/// </summary>
	internal float NormalizedTemperature;
	internal float FrozenTemperature;

	public EUnitType Type;
	internal Vector3 StartingVelocityToApply;

	/// <summary>
	/// Extrapolates linearly from the current velocity. For example, position (0,0,0), velocity
	/// (2,0,0) and time 1.5 give (3,0,0). Without a rigidbody the current position is returned.
	/// </summary>
	Vector3 Weapon.IWeaponTarget.GetPositionInSeconds(float time)
	{
		if (rigidbody)
		{
			return transform.position + rigidbody.velocity * time;
		}
		else
		{
			return transform.position;
		}

	}

	void Weapon.IWeaponTarget.GetHitBy(DamageModelComponent damage, AttackInfo attackInfo)
	{
		if (!damage)
		{
			// This would be an unusual instance of a weapon without a damage model
			Debug.LogWarning("No DamageModel on weapon, don't know how to take damage");
		}
		else if (gameObject)
		{

			ApplyDamage(damage, attackInfo);
		}
	}


	private UnitFormationFollower _FormationFollower;

	public DamageModelComponent Damage
	{
		get
		{
			if (_Damage == null)
			{
				_Damage = new FastComponentRef<DamageModelComponent>(this);
			}

			return _Damage;
		}
	}

	public DamageModel CurrentDamageModel
	{
		get
		{
			return Damage.CurrentModel;
		}
	}


	public Target Target
	{
		get
		{
			return Get<Target>();
		}
	}

	/// <summary>
	/// The setter forces 0 on a dead unit, but only when the value changes. It always pushes the
	/// result to the follower, which is disabled at 0 or below, and to the mover. For example, 0.5
	/// on a Normal-speed unit gives a drive of 0.5 × 2 = 1.
	/// </summary>
	private float ControlMultiplier
	{
		get
		{
			return _ControlMultiplier;
		}
		set
		{
			if (value != _ControlMultiplier)
			{
				_ControlMultiplier = value;
				if (!IsAlive)
				{
					_ControlMultiplier = 0;
				}
			}

			if (FormationFollower)
			{
				FormationFollower.ControlMultiplier = _ControlMultiplier;
				FormationFollower.Disabled = _ControlMultiplier <= 0;
			}
			if (Mover)
			{
				Mover.DriveMultiplier = _ControlMultiplier * _DrivePowerMultiplier;
			}
		}
	}

	/// <summary>
	/// Scales collision speed into impact damage: 90 normally, or 180 while stunned.
	/// </summary>
	private float ImpactMultiplier
	{
		get
		{
			float multiplier = 90;
			if (Stunned)
			{
				multiplier *= 2;
			}

			return multiplier;
		}

	}

	internal void AwardBounty()
	{
		if (!this.BountyAwarded)
		{
			Stat.Increment(Sentinels.StatBountyEarned, (int)Bounty);
			Stat.Increment(Sentinels.StatCreepsKilled, 1);
			SentinelsLevel.Running.BountyToAward += Bounty;
			BountyAwarded = true;
		}
	}

	public int DamageOnEscape
	{
		get
		{
			return SentinelsLevel.Running.DamageOnEscape(Size);
		}
	}

	public float EffectScale
	{
		get
		{
			return EffectScaleMultiplier * Scale;
		}
	}

	/// <summary>
	/// Start scales health by this value, so a value set after Start only affects collision damage
	/// and popup sizing. Setting it again logs an error but still assigns.
	/// </summary>
	internal float Power
	{
		get
		{
			return _Power;
		}
		set
		{
			if (_Power != 1)
			{
				Debug.LogError("This is currently not designed to be set more than once.");
			}
			_Power = value;

		}
	}

	public bool Stunned
	{
		get
		{
			return _Stunned;
		}
		// Stunning zeroes control, plays every stun clip, adds random spin, turns gravity on and
		// removes angular drag. Recovery reverses these changes but does not restore control;
		// Update does that later.
		set
		{
			if (_Stunned != value)
			{
				_Stunned = value;

				if (_Stunned)
				{
					ControlMultiplier = 0;
				}

				foreach (AnimationState s in StunAnimationStates)
				{
					if (_Stunned)
					{
						animation.Play(s.name);
					}
					else
					{
						animation.Stop(s.name);
					}
				}

				if (!_Stunned)
				{
					animation.Play(NormalAnimationState.name);
					if (rigidbody)
					{
						rigidbody.angularDrag = DefaultAngularDrag;
						rigidbody.useGravity = false;
					}
				}
				else
				{
					if (rigidbody)
					{
						rigidbody.AddRelativeTorque(UnityEngine.Random.onUnitSphere * 2.5f);
						rigidbody.angularDrag = 0;
						rigidbody.useGravity = true;
					}
				}
			}

		}
	}

	/// <summary>
	/// Cold slows the unit and heat speeds it up. At -1 the result is 0.4, at 0 it is 1, and at +1
	/// it is 1.7.
	/// </summary>
	internal float TemperatureFormationSpeedMultiplier
	{
		get
		{
			if (NormalizedTemperature < 0)
			{
				return 1 + NormalizedTemperature * 0.6f;
			}
			else
			{
				return 1 + NormalizedTemperature * 0.7f;
			}
		}
	}

	internal UnitFormationFollower FormationFollower
	{
		get
		{
			if (!_FormationFollower)
			{
				_FormationFollower = Get<UnitFormationFollower>();
			}
			return _FormationFollower;
		}
	}

	private static DamageModelComponent _ImpactDamageModel;
	/// <summary>
	/// One model shared by all creeps and created on first use. OnCollisionEnter overwrites its
	/// Impact.Minimum before each hit, and ApplyDamage recognizes it by reference to detonate dead
	/// bodies on collision.
	/// </summary>
	internal static DamageModelComponent ImpactDamageModel
	{
		get
		{
			if (_ImpactDamageModel != null)
			{
				return _ImpactDamageModel;
			}
			GameObject o = new GameObject();
			_ImpactDamageModel = o.AddComponent<DamageModelComponent>();


			return _ImpactDamageModel;
		}
	}

	internal float NormalizedHealth
	{
		get
		{
			if (!Damage)
			{
				return 0;
			}
			// Health can go below 0 because cumulative damage may exceed the maximum; IsAlive
			// treats exactly 0 as dead.
			return 1 - Damage.CurrentModel.NormalizedMaximumCumulativeDamage;
		}
	}

	/// <summary>
	/// Returns 0 without a follower, so such a unit can never escape.
	/// </summary>
	internal float NormalizedPathProgress
	{
		get
		{
			if (FormationFollower)
			{
				return FormationFollower.NormalizedPathPosition;
			}
			else
			{
				return 0;
			}
		}
	}

	public static float GenericScale(EUnitSize size)
	{
		switch (size)
		{

			case EUnitSize.Small:
				return 0.6f;
			case EUnitSize.Medium:
				return 1;
			case EUnitSize.Large:
				return 1.6f;
			case EUnitSize.Boss:
				return 1.8f;
			default:
				return 1;
		}
	}


	public float Scale
	{
		get
		{
			return GenericScale(Size);
		}
	}

	internal bool IsAlive
	{
		get
		{
			// This is true while NormalizedHealth > 0, so a creep at exactly full damage is dead.
			return NormalizedHealth > 0;
		}
	}

	internal bool IsAbleToEscape
	{
		get
		{
			return NormalizedPathProgress >= 1;
		}
	}

	void Awake()
	{
	}

	/// <summary>
	/// Must run before the unit takes damage, because it scales the health model and sets
	/// FrozenTemperature.
	/// </summary>
	void Start()
	{
		Mover = Get<PhysicsMover>();
		if (Mover)
		{
			switch (Speed)
			{
				case EUnitSpeed.Fast:
					_DrivePowerMultiplier = 4;
					break;
				case EUnitSpeed.Normal:
					_DrivePowerMultiplier = 2;
					break;
			}
		}

		var lt = gameObject.Assure<LandaVelLightTarget>();
		lt.DynamicLightMultiplier = 1.5f;

		foreach (Rigidbody rigidbody in GetComponentsInChildren<Rigidbody>())
		{
			rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		}

		// Adds the shared standard clips without replacing clips the unit already has under the
		// same name.
		if (AddStanardCreepAnimations)
		{
			if (!animation)
			{
				gameObject.AddComponent<Animation>();
				animation.playAutomatically = false;
			}

			foreach (AnimationClip clip in SharedLevelData.Singleton.CreepStuff.StandardAnimations)
			{
				if (!animation.GetClip(clip.name))
				{
					animation.AddClip(clip, clip.name);
				}
			}
		}

		Bounty = SentinelsLevel.Running.CurrentWaveBountyValue(Size);


		HUDStatusDisplay = InstantiateAsChild(SharedLevelData.Singleton.HUDElements.BasicCreepHealthIndicator);

		if (HUDStatusDisplay)
		{
			HealthDisplay = FindInBranchWithPrefix<GUINormalizedStatusBar>(HUDStatusDisplay, "Health");

			if (HealthDisplay)
			{
				HealthDisplay.NormalizedValue = 1;
				HealthDisplay.SlideSpeed = 0;
			}

			HUDStatusDisplay.transform.localScale = new Vector3(Scale, Scale, Scale);
		}




		rigidbody.velocity = StartingVelocityToApply;

		DefaultAngularDrag = rigidbody.angularDrag;

		if (Target)
		{
			if (Type == EUnitType.Air)
			{
				Target.IsAirborne = true;
			}
			else
			{
				Target.IsOnGround = true;
			}
		}


		// Health is scaled by Power times the level's per-size multiplier. For example, Power 1.5
		// and multiplier 2 turn a maximum of 100 into 300.
		Damage.AutoScaleToTier = false;
		Damage.CurrentModel.ApplyScale(_Power * SentinelsLevel.Running.CreepHealthMultiplier(Size));

		// In preview, every object in the branch loses its collider, target, trails and particle
		// renderer and gets the preview material, so the unit is display only.
		if (SentinelsLevel.Running && SentinelsLevel.Running.PreviewingEnemies)
		{
			Global.OnBranchGO(gameObject, (o) =>
			{
				DestroyIfPresent(o.collider);
				DestroyIfPresent(Get<Target>(o));
				DestroyIfPresent(Get<TrailRenderer>(o));
				DestroyIfPresent(Get<ParticleRenderer>(o));

				if (o.renderer)
				{
					o.renderer.material = SharedLevelData.Singleton.MiscMaterials.PreviewCreepMaterial;
				}
			});

			ForPreview.Add(this);
		}


		Game.ApplyScaleToAllKnownEffects(gameObject, EffectScale);


		// Stun states move to the hit-reaction layer. The temperature state is frozen at speed 0
		// so that Update can scrub it through normalizedTime.
		if (animation)
		{

			foreach (AnimationState i in animation)
			{
				if (i.name.Contains("_Stun_"))
				{
					StunAnimationStates.Add(i);
					i.layer = (int)SharedSettings.AnimationLayer.HitReaction;
				}
				if (i.name.Contains("_ReturnToNormal_") && !NormalAnimationState)
				{
					NormalAnimationState = i;
				}

				if (i.name.Contains("_NormalizedTemperature_") && !NormalizedTemperatureAnimationState)
				{
					NormalizedTemperatureAnimationState = i;
					NormalizedTemperatureAnimationState.layer = (int)SharedSettings.AnimationLayer.Status;
					NormalizedTemperatureAnimationState.speed = 0;
				}


			}

		}

		// The level multiplier is divided back out, but Power is not. For example, a base of 600
		// with Power 1.5 and multiplier 2 gives 1800 / 2 / 6 = 150.
		FrozenTemperature = CurrentDamageModel.MaximumCumulativeDamage / SentinelsLevel.Running.CreepHealthMultiplier(Size) / 6;
	}

	public static Creep Get(GameObject o)
	{
		return o.GetComponent<Creep>();
	}

	/// <summary>
	/// An escaping unit damages the city unless the level is previewing, still grants its bounty,
	/// and is destroyed at once.
	/// </summary>
	internal void Escape()
	{
		if (!SentinelsLevel.Running.PreviewingEnemies)
		{
			SentinelsLevel.Running.CityHealth -= DamageOnEscape;
		}

		AwardBounty();
		RemoveFromGame();

		Destroy(gameObject);
	}



	private void OnAttachEffect(GameObject effect)
	{
		if (effect)
		{
			effect.transform.localScale *= EffectScale;
		}
	}

	/// <summary>
	/// Zeroes control, removes the follower and Target so the unit stops moving and is no longer
	/// targeted, detaches from its parent and expires all temporary buffs.
	/// </summary>
	private void RemoveFromGame()
	{
		ControlMultiplier = 0;

		if (FormationFollower)
		{
			Destroy(FormationFollower);
		}
		this.gameObject.transform.parent = null;


		if (Target)
		{
			Target.enabled = false;
			Destroy(Target);
		}


		foreach (TemporaryBuff tb in GetComponents<TemporaryBuff>())
		{
			tb.Durration = 0;
		}
	}

	/// <summary>
	/// The body stays for 12 seconds, tumbling under gravity. The score grows by the unit's full
	/// health capacity rather than by the damage of the final hit.
	/// </summary>
	private void Die(GameObject killer, AttackInfo attackInfo)
	{
		AwardBounty();
		ThingThatKilledMe = killer;

		if (attackInfo != null)
		{
			attackInfo.ReportKill(gameObject);
		}

		RemoveFromGame();

		if (rigidbody)
		{
			rigidbody.AddRelativeTorque(UnityEngine.Random.onUnitSphere * 10.5f);
			rigidbody.angularDrag = 0;
			rigidbody.useGravity = true;
		}

		var trailers = GetComponentsInChildren<TrailRenderer>();
		foreach (TrailRenderer tr in trailers)
		{
			if (tr.name.StartsWith("Alive"))
			{
				Game.FadeOut(tr);
			}
		}

		var emitters = GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter a in emitters)
		{
			if (a.name.StartsWith("Alive"))
			{
				a.emit = false;
			}
		}


		if (HUDStatusDisplay)
		{
			if (HealthDisplay)
			{
				HealthDisplay.NormalizedValue = 1;
				HealthDisplay.SnapToPosition();
				HealthDisplay = null;
			}
			HUDStatusDisplay.animation.Play();
		}

		// A hit position exactly at the origin is treated as absent, so no death hit effect is
		// spawned.
		if (attackInfo != null && attackInfo.WorldHitPosition.sqrMagnitude > 0 && DeathHitPrefab)
		{
			GameObject o = InstantiateAsChild(DeathHitPrefab);
			o.transform.position = Global.ClosestWorldPointOnVisibleMesh(gameObject, attackInfo.WorldHitPosition);
			Game.ApplyScaleToAllKnownEffects(o, EffectScale);
			Game.SetupLandavelInstance(o);
		}



		SentinelsLevel.Running.IncrementScore((int)Damage.CurrentModel.MaximumCumulativeDamage);
		Destroy(gameObject, 12);



	}


	/// <summary>
	/// Worked example: relative speed 3.7 becomes 3.2, then 3.0, then ×90 = 270. Against a body of
	/// mass 1 with its own mass 2, that is ×1/3 = 90, and ×0.04 at Power 1 gives 3.6 impact damage.
	/// A collider without a rigidbody applies the full amount.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		if (!rigidbody)
		{
			return;
		}

		ContactPoint contact = collision.contacts[0];
		Quaternion hitRotation = Quaternion.FromToRotation(Vector3.up, contact.normal);
		Vector3 pos = contact.point;

		float mag = collision.relativeVelocity.magnitude;
		mag -= 0.5f;

		if (mag > 0)
		{
			float collisionMg = mag;

			collisionMg = Math.Max(0, collisionMg - 0.2f);

			collisionMg *= ImpactMultiplier;

			if (collisionMg > 0)
			{
				if (collision.rigidbody)
				{
					float f = collision.rigidbody.mass / (collision.rigidbody.mass + rigidbody.mass);
					collisionMg *= f;

				}

				ImpactDamageModel.CurrentModel.Impact.Minimum = collisionMg * 0.04f * Power;
				ApplyDamage(ImpactDamageModel, Weapon.GetNewAttackInfo(contact.otherCollider.gameObject, 1f));
			}



		}

	}

	/// <summary>
	/// Alive status is captured before the damage is added, so Die fires only on the transition
	/// from alive to dead. Later hits on the body can only detonate it.
	/// </summary>
	private void ApplyDamage(DamageModelComponent damage, AttackInfo attackInfo)
	{
		bool isAlive = IsAlive;

		bool forceDetonate = false;

		float damageScale = attackInfo.DamageScale;
		damageScale *= TemporaryBuff.GetDamageScale(attackInfo);

		int origDamage = (int)Damage.CurrentModel.CumulativeDamage;


		Damage.CurrentModel.AddToThisAsDamage(damage.CurrentModel, damageScale);
		float cumuDamage = Damage.CurrentModel.CumulativeDamage;

		// While frozen, each hit may shatter the unit. Impact counts four times. For example,
		// impact 10 and uncategorized 5 at scale 1 give 45; with FrozenTemperature 150 that is 1 +
		// 45×8/150 = 3.4, and ×0.5 at -0.5 temperature gives a 1.7% chance.
		if (NormalizedTemperature < 0)
		{
			DamageModel m = damage.CurrentModel;
			float realDamage = (m.Impact.Average * 4 + m.Piercing.Average + m.Uncategorized.Average) * damageScale;
			float additionalFreezing = (1 + realDamage * 8 / FrozenTemperature) * -NormalizedTemperature;
			if (UnityEngine.Random.Range(0f, 100f) < additionalFreezing)
			{

				forceDetonate = true;
			}


			if (forceDetonate)
			{
				// Raising uncategorized damage to the full capacity makes the unit dead, so the
				// death checks below see the transition. cumuDamage was read earlier, so the popup
				// still shows only this hit.
				CurrentDamageModel.Uncategorized.Minimum = CurrentDamageModel.MaximumCumulativeDamage;
			}
		}



		// This is damage dealt by this hit, truncated to an integer.
		int damageDealt = (int)cumuDamage - origDamage;
		if (damageDealt > 0)
		{
			float size = Scale * 0.7f;
			float timeScale = 1.7f;

			// For example, 10 damage at Power 1 gives 100. That enlarges the text by 100^0.2 ≈
			// 2.51, slows its animation to 1.7/100^0.16 ≈ 0.81, and brightens red toward yellow by
			// 100^0.1 − 1 ≈ 0.585.
			float powerSlowDown = damageDealt / Power * 10;
			size *= Mathf.Pow(powerSlowDown, 0.2f);
			timeScale /= Mathf.Pow(powerSlowDown, 0.16f);

			Color color = Color.red;
			float colorExcite = Mathf.Pow(powerSlowDown, 0.1f);
			color.r += colorExcite - 1;
			color.g += colorExcite - 1;
			color.a = colorExcite;


			GameObject prefab = SharedLevelData.Singleton.PopupText.PopupTextStandardDamge;
			// AsOutput is a fresh random roll within the impact range, so any nonzero impact range
			// picks the impact popup.
			if (damage.CurrentModel.Impact.AsOutput > 0)
			{
				prefab = SharedLevelData.Singleton.PopupText.PopupTextImpactDamge;
			}

			GameObject o = GameManager.Singleton.DisplayPopupText(transform.position,
				color,
				Global.FormatForScore(damageDealt),
				prefab);

			o.transform.localScale = VectorMultiply(new Vector3(size, size, size), o.transform.localScale);
			Global.OnBranch<LocalMover>(o, (m) =>
			{

				m.PositionOffset = UnityEngine.Random.insideUnitSphere * Scale * 40;
			});

			foreach (AnimationState state in o.animation)
			{
				state.normalizedSpeed *= timeScale;
			}
		}

		if (HealthDisplay)
		{
			HealthDisplay.NormalizedValue = Mathf.Clamp01(NormalizedHealth);
		}

		if (forceDetonate)
		{
			Detonate(SharedLevelData.Singleton.CreepStuff.DefaultShatterDetonatePrefab);
		}

		if (isAlive)
		{
			if (!IsAlive)
			{
				Die(attackInfo.Inflictor, attackInfo);
			}
			else
			{
				// A stun total above 10 stuns the unit; Update then drains it.
				if (CurrentDamageModel.Stun.Minimum > 10)
				{
					Stunned = true;
				}
			}
		}
		else
		{
			if (!IsDetonated)
			{
				if (Damage.CurrentModel.NormalizedMaximumCumulativeDamage > 1.5f || ReferenceEquals(damage, ImpactDamageModel))
				{
					Detonate(DetonatePrefab);
				}
			}
		}

		if (CurrentDamageModel.Temperature.Minimum != 0)
		{
			TempCheckActive = true;
		}

	}

	internal bool IsDetonated;

	public GameObject ThingThatKilledMe;

	/// <summary>
	/// IsDetonated is set first so that later hits cannot detonate the unit again. Body renderers
	/// are hidden, the effect is spawned unparented so it outlives the unit, and the physics is
	/// removed before the object is destroyed after 5 seconds.
	/// </summary>
	private void Detonate(GameObject detonatePrefab)
	{
		IsDetonated = true;
		Game.DisableEffects(gameObject);
		TrailRenderer[] trailers = GetComponentsInChildren<TrailRenderer>();
		foreach (TrailRenderer tr in trailers)
		{
			Game.FadeOut(tr);
		}


		var renderers = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers)
		{
			if (r.name.StartsWith("Body"))
			{
				r.enabled = false;
			}
		}


		if (detonatePrefab)
		{
			GameObject o = InstantiateAsChild(detonatePrefab);
			o.transform.parent = null;
			Game.ApplyScaleToAllKnownEffects(o, EffectScale);
			Game.SetupLandavelInstance(o);
		}




		Global.DestroyPhysics(gameObject);
		Destroy(gameObject, 5);
	}

	public bool AddStanardCreepAnimations = true;

	/// <summary>
	/// Stun drains by a fixed 2.5 per second plus 20% of the remainder. For example, 20 with a
	/// frame time of 0.1 becomes 19.75 and then 19.355.
	/// </summary>
	void Update()
	{
		if (Stunned)
		{
			float r = CurrentDamageModel.Stun.Minimum;
			r -= Time.deltaTime * 2.5f;
			r -= Time.deltaTime * r * 0.2f;
			CurrentDamageModel.Stun.Minimum = Mathf.Max(r, 0);

			if (CurrentDamageModel.Stun.Minimum <= 0)
			{
				Stunned = false;
			}
		}

		// A dead body keeps control at 0 and skips the formation and temperature logic.
		if (!IsAlive)
		{
			ControlMultiplier = 0;
			return;
		}

		if (InfrequentUpdateCheck)
		{
			// A unit that has lost its formation, or has been out of formation for more than 8,
			// dies with no killer but still pays its bounty.
			if (FormationFollower)
			{
				if (!FormationFollower.FormationToFollow)
				{
					//hunt it down and kill it
					Die(null, null);
				}
				else if (FormationFollower.FormationToFollow.TimeOutOfFormation > 8)
				{
					//hunt it down and kill it
					Die(null, null);
				}


			}

			if (CurrentDamageModel.Temperature.Minimum != 0)
			{
				TempCheckActive = true;
			}
			else
			{
				// Restores full control when the temperature total is zero.
				ControlMultiplier = 1;
			}


		}

		// Temperature drifts toward 0 at FrozenTemperature × 0.15 per second, twice as fast beyond
		// ±1. For example, with 150 a total of -75 normalizes to -0.5 and recovers at 22.5 per
		// second.
		if (TempCheckActive)
		{
			NormalizedTemperature = CurrentDamageModel.Temperature.Minimum;

			if (NormalizedTemperature < 0)
			{
				float multiplier = FrozenTemperature * 0.15f;
				NormalizedTemperature = NormalizedTemperature / FrozenTemperature;
				if (NormalizedTemperature < -1)
				{
					multiplier *= 2;
					NormalizedTemperature = -1;
				}

				CurrentDamageModel.Temperature.Minimum = Mathf.Min(CurrentDamageModel.Temperature.Minimum + Time.deltaTime * multiplier, 0);
			}
			else
			{
				float multiplier = FrozenTemperature * 0.15f;
				NormalizedTemperature = NormalizedTemperature / FrozenTemperature;
				if (NormalizedTemperature > 1)
				{
					multiplier *= 2;
					NormalizedTemperature = 1;
				}

				CurrentDamageModel.Temperature.Minimum = Mathf.Max(CurrentDamageModel.Temperature.Minimum - Time.deltaTime * multiplier, 0);

			}


			if (NormalizedTemperature != 0)
			{
				if (NormalizedTemperature < 0)
				{
					// Only cold reduces control. At -0.25 control is 0.6, and at -0.5 or lower it
					// bottoms out at 0.2.
					ControlMultiplier = Mathf.Clamp(1 + NormalizedTemperature * 1.6f, 0.2f, 2);
				}

				if (NormalizedTemperatureAnimationState)
				{
					if (!NormalizedTemperatureAnimationState.enabled)
					{
						animation.Play(NormalizedTemperatureAnimationState.name);
					}
					// Maps -1 to the start of the clip, 0 to its middle and +1 to its end.
					NormalizedTemperatureAnimationState.normalizedTime = Mathf.Clamp01(NormalizedTemperature * 0.5f + 0.5f);
				}

			}
			else
			{
				TempCheckActive = false;
				if (NormalizedTemperatureAnimationState)
				{
					NormalizedTemperatureAnimationState.enabled = false;
				}
				ControlMultiplier = 1;
			}



			if (FormationFollower)
			{
				FormationFollower.UnitFormationSpeed = TemperatureFormationSpeedMultiplier;
			}


		}

	}
}
