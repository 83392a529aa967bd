using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

/// \ingroup MechWarriorEngine
/// Fires weapons in reaction to trigger pulses, with an optional pre-activation delay
[AddComponentMenu("Sentry/WeaponReaction")]
public class WeaponReaction : LandaVel.AdvancedMonoBehavior, Trigger.IPulse
{
	/// List of weapons to fire.  If zero, nohing happens.
	public List<Weapon> WeaponsToFire = new List<Weapon>( );

	/// Trigger to pulse upon activation.  
	[SerializeField]
	public Trigger.InternalHeavyweightPulseContainer PulseOnActivation = new Trigger.InternalHeavyweightPulseContainer( );

	/// List of triggers we're listening to
	private List<Trigger> TriggersConnectedTo = new List<Trigger>( );

	/// If we should be reacting to our neighbor structures' triggers
	public bool ReactToNeighborTriggers = false;

	/// The amount of time to wait before firing the weapons
	public LandaVel.AdvancedFloat PreActivationDelay = new LandaVel.AdvancedFloat( );
	
	/// Prefab to attach to the target while the pre-activation delay is in effect
	public GameObject PreActivationTargetEffectPrefab = null;

	/// Amount to scale the target effect
	public float PreActivationTargetEffectScale = 1.0f;

	/// Determines what kind of target is required before this activates
	public enum ETargetRequirementForActivation
	{
		/// No target needed
		None,
		/// We need a pulse object which has a target component
		RequireTarget,
		/// We need a pulse object which has an ENABLED target component
		RequireLivingTarget
	}

	/// Determines what this component requires for a target
	public ETargetRequirementForActivation TargetRequirementForActivation = ETargetRequirementForActivation.None;

	/// Fire whenever a weapon finishes a rapid fire cycle.
	public bool ActivateOnWeaponRapidFireCycleComplete = false;

	/// Fire only when we kill a target
	public bool ActivateOnWeaponKill = false;

    /// Use the average damage from the source weapon 
    public float MultiplierForSourceWeaponAverageDamage = 0.0f;

	/// Perform pre-activation tasks
	void Trigger.IPulse.Pulse( string eventName, params object[] objects  )
	{
		// Each pulse starts its own coroutine, so pulses arriving within the delay run in parallel
		// and can each fire.
		StartCoroutine( InternalActivateCoroutine( eventName, objects ) );
	}

	/// Disable
	private void Disconnect( )
	{
		foreach ( Trigger t in TriggersConnectedTo )
			if ( t ) t.PulseObjects.Remove( this );
		TriggersConnectedTo.Clear( );
	}

	private void OnDisable( )
	{
		Disconnect( );
	}

	/// Connect to the triggers that we want
	private void ConnectToTriggers( )
	{
		// Reconnecting first removes old links, so a trigger is never added twice when the
		// neighbours change.
		Disconnect( );

		PulseOnActivation.Clear( );

		// React to neighbor triggers
		if ( ReactToNeighborTriggers && Structure.Get( gameObject ) )
		{
			// Iterate through the neighbors
			foreach ( Structure n in Structure.Get( gameObject ).Neighbors )
				// Iterate through their hierarchy 
				foreach ( Trigger t in Global.Get<Trigger>( Global.ParentsAndThis( n.gameObject ) ) )
				{
					// Attach ourselves to the trigger
					t.PulseObjects.Add( this );

					// Record what we connected to
					TriggersConnectedTo.Add( t );
				}
		}
	}

	private void Start( )
	{
		// Pulse on activation ourselves by default
		if ( !PulseOnActivation.Owner ) PulseOnActivation.Owner = gameObject;

		// Remove any empty spaces from the weapon array
		Global.RemoveNull<Weapon>( WeaponsToFire );

		// Connect to stuff
		ConnectToTriggers( );
	}

	private void OnStructureNeighborsUpdated( Structure structure )
	{
		// Reconnect if nessesary
		if ( ReactToNeighborTriggers ) ConnectToTriggers( );
	}

    /// Determine if the target  meets the requirements that have been special 
    bool IsTargetRequirementMet( Target target )
    {
		switch ( TargetRequirementForActivation )
		{
			case ETargetRequirementForActivation.RequireTarget:
				if ( !target ) return false;
				break;
			case ETargetRequirementForActivation.RequireLivingTarget:
				if ( !target ) return false;
				if ( !target.enabled ) return false;
				break;
		}
        return true;
    }

	// Internal routine for pre-activation
	IEnumerator InternalActivateCoroutine( string eventName, params object[] objects )
	{
		// Get objects which were passed to us
		Weapon weapon = objects[0] as Weapon;			// Weapon that fired to us
		// objects[0] and objects[1] are read without a length check, so every pulse must pass at
		// least two arguments.
		Target target = objects[1] as Target;			// Target that was affected by the weapon

		// Target may be null, but is passed as a gameobject, so check for it
		if ( !target ) target = Get<Target>( objects[1] as GameObject );
		
		// Flag for run or not
		bool run = true;

		// The amount of time to wait before firing
		float activationTime = 0;

		// Check for a target requirement
		if ( !IsTargetRequirementMet( target ) ) run = false;

		// All weapons should fire based on the settings or only specific weapons
		bool fireAllWeapons = false;
        
		// If weapons are specified, only specified weapons should fire
		if ( run && WeaponsToFire.Count > 0 )
		{
            // Disable running anywhere unless a weapon is ready 
            run = false;
			// Reaching this loop means one or more entries exist, and Start has removed null
			// slots, so run depends only on a weapon being Waiting; another weapon may still be busy.
			foreach ( Weapon w in WeaponsToFire )
				if ( w.State == Weapon.EState.Waiting )
					run = true;
		}

		// Check that everything is okay
		if ( run )
		{

			// Do pre-activation stuff (play energy charges animations, oil tank, etc.)
			{
				// The delay is drawn again on every activation, between the Value and ValueMax
				// limits.
				activationTime = Random.RandomRange( PreActivationDelay.Value, PreActivationDelay.ValueMax );
				
				// Instantiate an effect to play during pre-activation time
				if ( PreActivationTargetEffectPrefab && target && activationTime > 0 )
				{
					GameObject preActivationEffect = InstantiateAsChild( target.gameObject, PreActivationTargetEffectPrefab );


					// "Scale" the length of the animation states to the computed pre-actiavtion time
					if ( preActivationEffect.animation )
					foreach ( AnimationState s in preActivationEffect.animation )
						if ( s.name.Contains( "_Normalized_" ) )
							s.normalizedSpeed /= activationTime;
					
					// Replace the icon any icon textures
					ObjectInfo info = Get<ObjectInfo>( gameObject );
					if ( info && info.Icon )
						Global.OnBranchMaterials( preActivationEffect, delegate( Material m ){ if ( m.mainTexture.name.Contains( "_IconToReplace_" ) ) m.mainTexture = info.Icon; } );

					// Scale it
					preActivationEffect.transform.localScale *= PreActivationTargetEffectScale;
					
					// Attach effects to the new structure
					Global.NotifyEffectAttached( target.gameObject, preActivationEffect );
				
					// Make sure the pre-activation effect gets cleaned eventually
					Destroy( preActivationEffect, activationTime * 3.0f );
				}

			    // Wait for the delay
			    if ( activationTime > 0 ) yield return new WaitForSeconds( activationTime );
			    
                // Fire all the weapons, regardless of this condition
                if ( ActivateOnWeaponRapidFireCycleComplete && eventName == RapidFireGun.OnWeaponRapidFireCycleComplete )
                    fireAllWeapons = true;

			    // Fire all the weapons, regardless of this condition
			    if ( ActivateOnWeaponKill && eventName == Weapon.OnWeaponKilledTarget )
				    fireAllWeapons = true;

			}
            // Do the logic for if we want to fire all of the weapons
            if ( fireAllWeapons )
            {
                foreach ( Weapon w in WeaponsToFire )
                    if ( w )
                {
                        ( (Trigger.IPulse)w ).Pulse( Weapon.PulseAttemptFireAtTarget, target );

                        // See if we have a weapon that's firing us 
                        if ( weapon )
                        {
                            // Adjust our multiplier
                            w.DamageMultiplier = this.MultiplierForSourceWeaponAverageDamage * weapon.AverageDamage;
                        }
                }
				// The activation pulse goes out only when the weapons were told to fire, and it
				// carries the resolved target.
				PulseOnActivation.Pulse( this, target );
            }
		}
		// Stop for another frame
		yield return 1;
	}
}
