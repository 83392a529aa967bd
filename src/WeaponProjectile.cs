using System.Collections.Generic;
using UnityEngine;

using LandaVel;

/// \ingroup MechWarriorEngine
/// Weapon Projectile and effects.  WeaponProjectiles that travel provide a force when they hit.
[AddComponentMenu("Sentry/Weapon Projectile")]
public class WeaponProjectile : LandaVel.AdvancedMonoBehavior
{
	/// Minimum velocity
	public float MinimumVelocity = 1.0f;
	/// Maximum velocity
	public float MaximumVelocity = 5.0f; 
	/// Acceleration
	public float Acceleration = 0.5f; 
	/// Deceleration of motion which is not parallel to the projectile direction  
	public float Deceleration = 1.0f; 
	/// If the projectile is to seek its target
	public Target SeekerTarget = null; 
	/// Interface to the weapon target
	[System.NonSerialized] 
	internal Weapon.IWeaponTarget WeaponTargetInterface = null; 
	/// The maximum distance away from the target to compute the look ahead
	public float SeekMaxLookAheadDistance = 5.0f; 
	/// The maximum time to extrapolate the projectile movement, no more than the Max Look Ahead Distance over the velocity
	public float SeekMaxLookAheadTime = 1.0f; 
	/// If the missile seeker loses its target, after this amount of time, the missile will detonate
	private const float SeekLostLifespan = 2.0f;
	/// Multiplier applied to the blast force
	private const float BlastForceMultiplier = 5.0f;
	/// Detonators to spawn on detonation
	public GameObject[] DetonationObjects;
	/// Travel Animation State (if present)
	private AnimationState TravelAnimationState;
	/// Audio source
	public InternalAudioEmitter Audio;
	/// Weapon that fired this
	[System.NonSerialized]
	internal Weapon WeaponThatFiredThis = null;
	/// Base damage multiplier
	public float DamageMultiplier = 1.0f;
	/// Damage multiplier when striking the target directly
	public float DirectHitDamageMultiplier = 1.0f;
	/// Age
	[System.NonSerialized]
	internal float Age = 0.0f;
	/// Launch velocity to apply
	public float LaunchVelocityMultiplierOfMaximimum = 0.0f;
	/// Amount of gravity to apply (for fuzz, use a low number, 0.1f)
	public float GravityMultiplier = 0.0f;
	/// Maximum age before death
	public float MaxLifespan = 0.0f;
	/// Number of times the projectile will bounce off walls, etc.
	public int BouncesBeforeDetonation = 0;
	/// Radius of force for detonation
	public float BlastRadius = 0.0f;
	/// Whether or not to scale the explosions
	public bool ScaleExplosions = false;
	/// Force of blast
	public float BlastForce = 0.0f;
	/// Mover to apply after blast
	public PhysicsMover MoverToApply = null;
	/// Space for applying physics mover 
	public EPhysicsMoverSpace MoverToApplySpace = EPhysicsMoverSpace.Projectile;
	/// Force of direct hit
	public float HitForce = 0.0f;
	/// Amount of gravity to apply for this object at launch time
	private Vector3 GravityToApply = new Vector3( 0, 0, 0 );
	/// Whether or not detonation has taken place.
	private bool IsDetonated = false;
	/// How far the weapon can go
	internal float DeathTether = 0.0f;
	/// The position the projectile was launched at
	private Vector3 LaunchPosition = new Vector3( 0, 0, 0 );
	/// The deceleration applied during the last physics step
	private Vector3 DecelerationVector = new Vector3( 0, 0, 0 );
	/// Normalized velocity used by some 
	private Vector3 NormalizedVelocity = new Vector3( 0, 0, 0 );
	
	// Get the object which fired this (if any)
	public GameObject OwnerGameObject
	{
		get
		{
			if ( WeaponThatFiredThis ) 
				return WeaponThatFiredThis.gameObject;
			else if ( transform.parent )
				return transform.parent.gameObject;
			else 
				return null;
		}
	}
	
	// Get the damage multiplier taking into any weapon multiplier
	public float ModifiedDamageMultiplier
	{
		get
		{
			float damageMultiplier = DamageMultiplier;

			if ( WeaponThatFiredThis ) 
				damageMultiplier *= WeaponThatFiredThis.DamageMultiplier;

			return damageMultiplier;
		}
	}
	
	/// Get the damage model
	public DamageModelComponent DamageModel
	{
		get
		{
			// The projectile's own damage model wins; the firing weapon's model is used only when
			// the projectile has none, and null comes back when neither exists.
			if ( Get<DamageModelComponent>() ) return Get<DamageModelComponent>();
			if ( WeaponThatFiredThis ) return WeaponThatFiredThis.DamageModelComponent;
			return null;
		}
	}
	
	private void Awake( )
	{
		// Audio is assumed to be assigned in the inspector; a null Audio throws here before any
		// launch can happen.
		Audio.Owner = this;
	}
	
	private void Start( )
	{
	}
	
	// Get the velocity
	private Vector3 Velocity 
	{
		set 
		{
			// Without a rigidbody the setter does nothing and the getter returns zero, so launch
			// velocity and hit velocity are silently dropped.
			if ( rigidbody ) rigidbody.velocity = value;
		}
		get 
		{ 
			if ( rigidbody ) return rigidbody.velocity; 
			return new Vector3( 0, 0, 0 ); 
		}
	}
	
	/// The initial launch 
	internal virtual void Launch( )
	{
		// Set the tier of the damage via the damage model of the weapon which fired
		DamageModelComponent damageModel = DamageModel;
		// The tier is copied only when the damage model, the weapon and its upgrade info all
		// exist; otherwise the damage model keeps its current tier.
		if ( damageModel && WeaponThatFiredThis && WeaponThatFiredThis.CurrentUpgradeInfo != null )
			damageModel.CurrentTier = WeaponThatFiredThis.CurrentUpgradeInfo.CurrentUpgradeTier;

		// Record the position of the launch
		LaunchPosition = transform.position;

		// Apply launch velocity
		if ( LaunchVelocityMultiplierOfMaximimum != 0 )
			Velocity += transform.forward * LaunchVelocityMultiplierOfMaximimum * MaximumVelocity;

		// Compute the amount of gravity to apply this frame
		GravityToApply = GravityMultiplier * ( Physics.gravity * Time.fixedDeltaTime );

		// Start any travel animations, which are driven by the distance travelled
		if ( animation )
		{
			foreach ( AnimationState state in animation )
			{
				// Every state whose name starts with "Travel" is played at speed 0 on layer 2, so
				// Update drives it by position alone; only the last such state is kept for Update.
				if ( state.name.StartsWith( "Travel" ) )
				{
					state.layer = 2;
					state.speed = 0;
					animation.Play( state.name );
					TravelAnimationState = state;
				}
			}
		}

		// Update audio
		Audio.Playing = true;
	}
	
	private void Update( )
	{
		// Check for death tether
		if ( DeathTether > 0 )
			if ( ( transform.position - LaunchPosition ).magnitude >= DeathTether )
				Detonate( );
		
		// Age keeps advancing after detonation, while lifespan and seek checks stop.
		Age += Time.deltaTime;

		// Detonate if the projectile is past its maximum lifespan
		if ( !IsDetonated )
		{
			// A MaxLifespan of zero means no time limit.
			if ( MaxLifespan != 0 ) 
				if ( Age > MaxLifespan )
					Detonate( );

			// Check for a direct hit on the seeking target this frame (or anywhere along its travels this frame)
			if ( SeekerTarget )
			{
				if ( SeekerTarget.IsHittingThis( transform.position ) )
					Hit( SeekerTarget );
			}
			// Something like a decoy was destroyed, so set a timer for our death
			else if ( WeaponTargetInterface != null )
			{
				// Clearing the interface makes this branch run once; the lifespan is reset to two
				// seconds from now, e.g. Age 3.5 gives MaxLifespan 5.5.
				WeaponTargetInterface = null;
				MaxLifespan = SeekLostLifespan + Age;
			}
		}

		if ( TravelAnimationState )
		{
			// With no tether the travel animation is held at its end; with a tether of 20 and 5
			// units travelled it sits at 0.25.
			float tetherAmount = 1.0f;
			if ( DeathTether > 0 )
				tetherAmount = ( transform.position - LaunchPosition ).magnitude / DeathTether;
			TravelAnimationState.normalizedTime = tetherAmount;
		}
	}
	
	// Directly hit a target
	private void Hit( Target target )
	{
		// Check to make sure the projectile actually should damage hit targets
		if ( DirectHitDamageMultiplier == 0 ) return;

		// Apply any damage direct hit damage
		AttackInfo attackInfo = Weapon.GetNewAttackInfo( this.gameObject, ModifiedDamageMultiplier * DirectHitDamageMultiplier );
		attackInfo.Projectile = this;
		attackInfo.WorldHitPosition = transform.position;
		attackInfo.WorldHitVelocity = Velocity;
		Weapon.ApplyDamage( target.gameObject, DamageModel, attackInfo );
		
		// Half the hit force is applied at the impact point, which can add spin, and the full
		// force is applied again at the centre of mass, giving 1.5 times HitForce in all.
		if ( target.rigidbody && HitForce > 0 )
		{
			// Push at the point of impact
			target.rigidbody.AddForceAtPosition( transform.forward * HitForce * 0.5f, transform.position );
			// Position independent "good jolt" force
			target.rigidbody.AddForce( transform.forward * HitForce );
		}

		// A direct hit always ends the projectile, unless the DirectHitDamageMultiplier of zero
		// has already returned early.
		Detonate( );
	}
   
	// Direction the missile accelerates
	private Vector3 AccelerateDirection
	{
		get 
		{
			Vector3 projectileForward;
			// Steering needs both the target and its interface; the Target alone is not enough to
			// predict a position.
			if ( SeekerTarget != null && WeaponTargetInterface != null )
			{
				// Compute how far the target is
				float distance = ( SeekerTarget.transform.position - transform.position ).magnitude;

				// Lerp between 0 and the max look ahead time based on the distance from the target and the max look ahead distance
				float lookAheadTime = Mathf.Lerp( 0, SeekMaxLookAheadTime, distance / SeekMaxLookAheadDistance );

				// Compute the forward vector for the projectile
				projectileForward = ( WeaponTargetInterface.GetPositionInSeconds( lookAheadTime ) - transform.position ).normalized;
			}
			else
			{
				// Must be travelling forward
				projectileForward = transform.forward.normalized;
			}

			return projectileForward; 
		}
	}
	
	private void FixedUpdate( )
	{    
		// Don't run this once we're detonated
		if ( IsDetonated ) return;

		// If the object has a rigidbody, accelerate along the current vector
		if ( rigidbody )
		{
			// Apply changes to the rigidbody velocity
			Vector3 velocity = rigidbody.velocity;

			// Compute the direction that the missile is aiming
			Vector3 projectileDirection = AccelerateDirection;
			
			// Compute the speed of the missile's movement
			float speed = velocity.magnitude;
			
			// Ignore acceleration/deceleration if we're not moving (i.e., we just launched)
			if ( speed != 0 )
				// Normalize the velocity for the trajectory
				NormalizedVelocity = velocity / speed;
			else
				// Set the normalized velocity, as we're at rest
				NormalizedVelocity = projectileDirection;
			
			// Apply any deceleration, if we're going some where that's not in the same direction as we
			// are aimed 
			if ( Deceleration > 0 )
			{
				// The braking scales with how far velocity and aim differ: a dot of 1 gives none,
				// perpendicular gives Deceleration, and opposite gives twice Deceleration, all
				// opposite the current velocity.
				DecelerationVector = -( NormalizedVelocity * ( 1 - Vector3.Dot( NormalizedVelocity, projectileDirection ) ) * Deceleration  ) ;
				velocity += DecelerationVector;
			}
			
			// Set the rotation for the missile speed direction
			transform.rotation = Quaternion.Slerp( transform.rotation, Quaternion.LookRotation( projectileDirection ), 1f );
			
			// Accelerate in the current direction
			velocity += projectileDirection * Acceleration * Time.deltaTime;

			// Clamp missile speed, keeping the direction of the new velocity
			speed = velocity.magnitude;
			if ( speed != 0 ) NormalizedVelocity = velocity / speed;
			if ( speed < MinimumVelocity ) 
			{
				 velocity =NormalizedVelocity * MinimumVelocity;
			}
			
			if ( speed > MaximumVelocity ) 
			{
				velocity = NormalizedVelocity * MaximumVelocity;
			}

			// Apply some gravity (if any)
			if ( GravityMultiplier != 0 ) velocity += GravityToApply;
			
			// 	Set the new velocity
			rigidbody.velocity = velocity;
		}
	}

	// Spawn effects and momentum
	private void Blast( )
	{
		// Check for colliders which touch the sphere we're about to spawn.
		Collider[] colliders = null; 
		Vector3 blastPosition = transform.position;
		// A BlastRadius of zero would divide by zero in the falloff below; Detonate only calls
		// this when the radius is above zero.
		colliders = Physics.OverlapSphere( blastPosition, BlastRadius );
		// A body of several colliders is blasted once
		List<Rigidbody> blastedBodies = new List<Rigidbody>( );

		foreach ( Collider c in colliders )
		{
			// Double-check for null in case one of the sentries has been recently destroyed
			if ( !c ) continue;

			// Apply force and damage to everything with a rigidbody
			if ( c.rigidbody && !blastedBodies.Contains( c.rigidbody ) )
			{
				blastedBodies.Add( c.rigidbody );
				// Apply mover if appropriate
				if ( MoverToApply )
				{
					// The mover is created as a child of the struck object so it follows it; its
					// rotation sets the direction in which it pushes.
					PhysicsMover newMover = AdvancedMonoBehavior.InstantiateAsChild( c.gameObject, MoverToApply.gameObject ).GetComponent<PhysicsMover>();
					newMover.BodyToMove = c.rigidbody;

					switch ( MoverToApplySpace )
					{
						// Projectile space
						case EPhysicsMoverSpace.Projectile: 
						{
							newMover.transform.rotation = transform.rotation;
							break;
						}
						// Blast direction
						case EPhysicsMoverSpace.BlastDirection: 
						{
							// LookRotation needs a nonzero vector; a body centred exactly on the
							// blast point gives a zero direction.
							newMover.transform.rotation = Quaternion.LookRotation( c.transform.position - blastPosition );
							break;
						}
						// Blast direction (horiz. only)
						case EPhysicsMoverSpace.BlastDirectionXZOnly: 
						{
							Vector3 vectorToTarget = c.transform.position - blastPosition;
							// Flattening removes the vertical part, so a body straight above or
							// below the blast leaves a zero vector.
							vectorToTarget.y = 0;
							newMover.transform.rotation = Quaternion.LookRotation( vectorToTarget );
							break;
						}
						// Target rotation
						case EPhysicsMoverSpace.Target: 
						{
							newMover.transform.rotation = c.transform.rotation;
							break;
						}

					}
				}

				// Scale by a constant amount
				c.rigidbody.AddExplosionForce( BlastForce * BlastForceMultiplier, blastPosition, BlastRadius );

				// Apply any damage
				Weapon.ApplyDamageFrom( this, c.rigidbody.gameObject, ModifiedDamageMultiplier * Mathf.Max( 0, 1 - ( (c.gameObject.transform.position - transform.position).magnitude/BlastRadius ) ) );
			}
		}
	}

	/// The projectile detonates, usually at the end of its lifespan or when the Collider hits something.
	internal virtual void Detonate( )
	{	
		// Update audio
		Audio.Playing = false;


		// Only detonate once
		if ( !IsDetonated )
		{
			// Detonate
			IsDetonated = true;


			// Fire off particles, etc.
			ReplaceWithInstancesAsChildren( ref DetonationObjects );
			// The instances are detached so the 5 second cleanup of this object does not take the
			// effects with it.
			foreach ( GameObject obj in DetonationObjects )
			{
				if ( obj ) obj.transform.parent = null;
				
				// Scale the explosion if needed
				if ( ScaleExplosions )
				{
					// Effect size is multiplied by the radius, so a radius of 3 makes the
					// detonator three times its prefab size.
					Global.OnBranch<DetonatorComponent>( obj, delegate( DetonatorComponent d ){ d.size *= BlastRadius; } );
				}
				
				// Setup the detonators
				Game.SetupLandavelInstance( obj );
			}
			
			// Only apply blast damage if there's a blast radius (otherwise, we just have a small shell, and no need for the extra check for consumed missiles for light shows)
			if ( BlastRadius > 0 ) Blast( );
			
			// Disable the mesh
			Global.OnBranch<MeshRenderer>( gameObject, delegate( MeshRenderer r ){ r.enabled = false; } );
			
			// Stop the movement
			if ( rigidbody ) rigidbody.velocity = new Vector3( 0, 0, 0 );
			
			// Clean up all effects
			Global.DisableEffectsAndDestroyInSeconds( this.gameObject, 5 );
		}
	}
	
	private void OnDrawGizmos( )
	{
		if ( SeekerTarget )
		{
			// Draw the seek direction
			Gizmos.color = Color.blue;
			Gizmos.DrawLine( transform.position, transform.position + AccelerateDirection * 15 );
			
			// Draw the deceleration direction
			Gizmos.color = Color.red;
			Gizmos.DrawLine( transform.position, transform.position + DecelerationVector * 15 );
		}
	}
	
	private void OnCollisionEnter( Collision collision )
	{
		// The counter is decremented on every contact, so with a value of 2 the third contact hits
		// or detonates.
		--BouncesBeforeDetonation;
		
		if ( BouncesBeforeDetonation < 0 ) 
		{
			// Only an object carrying a Target takes direct-hit damage; any other contact simply
			// detonates.
			if ( Target.Get( collision.collider.gameObject ) )
				Hit( Target.Get( collision.collider.gameObject ) );
			else
				Detonate( );
		}
	}

	/// Method to display projectile info in the weapon target selection tooltip hover
	virtual public void OnGUIForTooltip( UpgradeInfo upgradeInfo, bool forUpgrade )
	{
		// Inform the damage model of the tier
		DamageModelComponent damage = DamageModel;
		if ( damage )
		{
			damage.CurrentTier = upgradeInfo.CurrentUpgradeTier;
			damage.OnGUIForTooltip( forUpgrade );
		}
		
		// Display misc info
		if ( BlastRadius > 0 )
		{
			GUILayout.BeginHorizontal( );
			// The radius is truncated to an int for display, so 2.9 shows as 2.
			BaseGameManager.OnGUINumberAndDescription( "Blast Radius", (int)BlastRadius, 0, GameManager.FontSizeNormal, null );
			GUILayout.EndHorizontal( );
		}
		
		return;
	}

	private void OnLevelPhaseChange( bool clear )
	{
		if ( clear ) Destroy( gameObject );
	}

	/// Apply the launch method 
	static public void ApplyLaunchMethod( WeaponProjectile projectile, EProjectileLaunchMethod method, GameObject launcher, WeaponProjectile projectilePrefab )
	{
		switch ( method )
		{
			// No action needed
			case EProjectileLaunchMethod.Standard: break;
			// Do a teleport if applicable
			case EProjectileLaunchMethod.Teleport: 
			{
				// Teleport needs both a seeker target and the prefab; without them the projectile
				// stays at its launch position.
				if ( projectile.SeekerTarget && projectilePrefab )
				{
					// Move the projectile
					projectile.transform.position = projectile.SeekerTarget.AimPosition + projectilePrefab.gameObject.transform.localPosition;
				}
				break;
			}
		}
	}
	
	/// The rotation type to apply to movers on blast
	public enum EPhysicsMoverSpace
	{
		/// Direction of the projectile
		Projectile,		
		/// Direction exactly away from the center of the blast
		BlastDirection,	
		/// Direction horizontally away from the blast (good for mines)
		BlastDirectionXZOnly,
		/// Direction of the blasted object
		Target
	}
}
