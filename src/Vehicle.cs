/*
 * Runs one player vehicle whose physics body is moved by a PhysicsMover and whose driving is
 * delegated to a swappable VehicleLocomotion asset. Each physics step, the locomotion adds
 * acceleration and queues per-axis velocity damping, which ApplyAccumulatedForces then applies.
 * Collisions on the body feed impact animations, camera rumble and a timed loss of control. Loss
 * of control zeroes the control and acceleration multipliers, adds extra gravity and removes drag
 * until the timer runs out. Update and LateUpdate keep follower transforms in step with the body
 * and turn turret motion into tilt of DriveTargetAnimatable and a camera offset.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LandaVel;
using UnityEngine;
using MDelegateCollision = CollisionRelay.DOnCollisionEnter;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[AddComponentMenu("LandaVel/Vehicle")]
public class Vehicle : AdvancedMonoBehavior
{
	public VehicleLocomotion _CurrentLocomotion;
	public VehicleLocomotion CurrentLocomotion
	{
		get { return _CurrentLocomotion; }
		set
		{
			// The equality check keeps Setup from running again when the same asset is reassigned.
			if(_CurrentLocomotion != value)
			{
				_CurrentLocomotion = value;
				SetupCurrentLocomotion();
			}
		}
	}
	public float SpeedMultiplier = 1.0f;

	public float ControlMultiplier
	{
		get { 
			// Reads 0 for the whole time control is lost, so locomotion damping, Mover drive and
			// drag all see no control.
			if(ControlLossTime > 0)
				return 0; 
			return _ControlMultiplier; }
		set { _ControlMultiplier = value; }
	}

	public float AccelerationMultiplier
	{
		get { 
			if(ControlLossTime > 0)
				return 0; 
			return _AccelerationMultiplier; }
		set { _AccelerationMultiplier = value; }
	}	

	public float SpeedBase = 20;			
	public float Speed 
	{
		get { return SpeedMultiplier * SpeedBase; }
	}

	public float MaxCameraRumbleOnImpact = 1;
	public float CameraDriftFactorMaxSpeedFactor = 1;

	public PhysicsMover Mover;
	public TurretController Turret;

	Vector3 VelocityToApply = new Vector3();

	/// <summary>
	/// Tranform to set to view upon change 
	/// </summary>
	public Transform DriveTargetAnimatable;
    public LocalMover CameraLocalMover;
	
    public AnimationCurve CameraDriftFactorBasedOnMaxVelocity;

	Vector3 LastUpdateLocomotionLocalVelocity;

	
    public Vector3 DriveTargetAnimatableAdjustmentCameraOffsetXAxis = Vector3.zero;
    public Vector3 DriveTargetAnimatableAdjustmentCameraOffsetYAxis = Vector3.zero;
    public Vector3 DriveTargetAnimatableAdjustmentCameraOffsetZAxis = Vector3.zero;

	internal Vector3 DriveTargetAnimatableAdjustments = Vector3.zero;
    public Vector3 DriveTargetAnimatableRotationAdjustmentMax = Vector3.zero;
	internal Vector3 LocomotionDriveTargetNormalizedRotation = new Vector3(0, 0, 0);
	public List<AnimationClip> LocomotionAnimations = new List<AnimationClip>();
	public Vector3 LocomotionDriveTargetRotation = new Vector3(45, 45, 45);

	public List<Transform> MoveToPhysicalVehicle;
	public List<Transform> OrientToPhysicalVehicle;
	public List<Transform> OrientToPhysicalVehicleByLocomotionRequest;

	[SerializeField]
	public InternalAudioEmitter ControlLostAudio = new InternalAudioEmitter();
	[SerializeField]
	public InternalAudioEmitter InControlAudio = new InternalAudioEmitter();

	public float MinimumControlLostTime = 0.5f;
	float _ControlLossTime = 0;
	public float ControlLossTime
	{
		get { return _ControlLossTime; }
		set {
			// Negative values clamp to 0. A loss that starts from full control is raised to at
			// least MinimumControlLostTime, so setting 0.2 with a 0.5 minimum gives 0.5. The lost
			// and regained effects fire only when the value crosses zero, not when it changes
			// while above zero.
			float newValue = Mathf.Max(value, 0);
			if(newValue != _ControlLossTime)
			{
				if(_ControlLossTime == 0)
				{
					newValue = Mathf.Max(MinimumControlLostTime, newValue);
				}
				if((_ControlLossTime == 0) != (newValue == 0))
				{
					ChangeControlLoss(_ControlLossTime == 0);
				}
				_ControlLossTime = newValue;
			} } }

	void ChangeControlLoss(bool lost)
	{
		// Lost and regained clips both play on layer 10, above the impact clips on layer 5.
		int layer = 10;

		ControlLostAudio.Playing = lost;
		InControlAudio.Playing = !lost;

		if(lost)
		{
			if(ControlLostAnimation != null)
			{
				ControlLostAnimation.layer = layer;
				animation.Play(ControlLostAnimation.name);
			}
		}
		else
		{
			if(ControlRegainedAnimation != null)
			{
				ControlRegainedAnimation.layer = layer;
				animation.Play(ControlRegainedAnimation.name);
			}
		}
	}
    List<AnimationState> CollisionAnimations;

    AnimationState ControlLostAnimation;
    AnimationState ControlRegainedAnimation;

	public bool IsInControl
	{
		get { return _ControlLossTime == 0;}
	}

	public float InitialDrag = 0;
	public float InitialAngularDrag = 0;

	public float ControlLostGravityMultiplier = 1;

	public float ControlLostPopup = 1;
	public float ControlLostPopback = 1;

	public float _ControlMultiplier = 1; // Changed dynamically by locomotion helpers
	public float _AccelerationMultiplier = 1; // Changed dynamically by locomotion helpers

	public Transform LookDirection
	{
		get{ 
			if(Turret)
			{
				return Turret.transform; 
			}
			return transform;
		}
	}

	public Transform LocomotionTransform
	{
		get{ return LookDirection;}
	}

	/// <summary>
	/// Body velocity expressed in LookDirection space, which is the turret when there is one, so Z
	/// is speed along the view.
	/// </summary>
	public Vector3 LocomotionLocalVelocity
	{
		get
		{
			return LocomotionTransform.worldToLocalMatrix.MultiplyVector(PhysicsBody.velocity);
		}
	}

	public Rigidbody PhysicsBody
	{
		get{ return Mover.BodyToMove;}
	}

	bool LocalLocomotionVelocityMultiplyNextApplyActive = false;
	Vector3 _LocalLocomotionVelocityMultiplyNextApply;
	public Vector3 LocalLocomotionVelocityMultiplyNextApply
	{
		get
		{
			// Reads (1,1,1) when nothing is queued, so successive get-multiply-set calls in one
			// step compound their factors from a neutral start.
			if(LocalLocomotionVelocityMultiplyNextApplyActive)
			{
				return _LocalLocomotionVelocityMultiplyNextApply;
			}
			return new Vector3(1, 1, 1);
		}
		set
		{
			_LocalLocomotionVelocityMultiplyNextApply = value;
			LocalLocomotionVelocityMultiplyNextApplyActive = true;
		}
	}

	void FixedUpdate()
	{
		if(CurrentLocomotion)
		{
			CurrentLocomotion.ApplyForFixedUpdate(this);
			ApplyAccumulatedForces(false);
		}

		// Extra gravity grows as control drops: at a multiplier of 0 the body gets Physics.gravity
		// times ControlLostGravityMultiplier on top of normal gravity.
		float controlMultiplier = ControlMultiplier;
		if(controlMultiplier < 1)
		{
			PhysicsBody.AddForce(Physics.gravity * ((1-controlMultiplier) * ControlLostGravityMultiplier), ForceMode.Acceleration);
		}

		// Impulses queued by the collision handler are spent once here and then cleared.
		PhysicsBody.AddForce(VelocityToApply, ForceMode.Acceleration);		
		VelocityToApply = Vector3.zero;

		// Apply control response updates
		DriveTargetAnimatableAdjustments = Vector3.Lerp(DriveTargetAnimatableAdjustments, Vector3.zero, 0.05f);

		// Mover.Apply runs last, after this step's forces and damping are already on the body.
		Mover.Apply();
	}

	internal bool shouldOrientToView;

	internal void ApplyAccumulatedForces(bool orientToView)
	{
		// Do some final processing to velocity
		if(LocalLocomotionVelocityMultiplyNextApplyActive)
		{
			Vector3 velocity = PhysicsBody.velocity;

			Matrix4x4 transformWorldFromLocomotionLocal = LocomotionTransform.localToWorldMatrix;
			velocity = transformWorldFromLocomotionLocal.MultiplyVector(
				Global.Multiply(LocomotionTransform.worldToLocalMatrix.MultiplyVector(velocity), _LocalLocomotionVelocityMultiplyNextApply));

			PhysicsBody.velocity = velocity;

			LocalLocomotionVelocityMultiplyNextApplyActive = false;
		}

		if(orientToView)
		{
			// Only requested orientation snaps these transforms to the view rotation, while
			// OrientToPhysicalVehicle follows the body every frame.
			foreach(Transform mirror in OrientToPhysicalVehicleByLocomotionRequest)
			{
				mirror.rotation = LocomotionTransform.rotation;
			}
		}
	}

	void SetupCurrentLocomotion()
	{
		if(CurrentLocomotion)
			CurrentLocomotion.Setup(this);
	}

	void Start()
	{
        ControlLostAudio.Owner = PhysicsBody;
        InControlAudio.Owner = PhysicsBody;

		animation.PlayIfContains("BaseConstant", 0f);

		// These lookups take the first matching state, so the ControlLost and ControlRegained
		// clips are expected on the animation component.
		CollisionAnimations = animation.Filter(Global.FilterNameContains<AnimationState>("ImpactScaleTimeByEnergy"));
		ControlLostAnimation = animation.Filter(Global.FilterNameContains<AnimationState>("ControlLost")).First();
		
		ControlRegainedAnimation = animation.Filter(Global.FilterNameContains<AnimationState>("ControlRegained")).First();

		if(PhysicsBody)
		{
			Global.Assure<CollisionRelay>(PhysicsBody.gameObject).OnCollisionEnterDelegates.Add((Collision collision, CollisionRelay r) => {
				// The first 0.5 of relative speed is ignored, so light touches do nothing.
				float velocityImpact = collision.relativeVelocity.magnitude;

				const float f_relativeVelocityAllowance = 0.5f;
				velocityImpact -= f_relativeVelocityAllowance;

				if(velocityImpact > 0)
				{
					float normalTowardsBodyFactor = 0;

					Vector3 relativeVelocityNormalized = collision.relativeVelocity.normalized;
					foreach(ContactPoint cp in collision.contacts)
					{
						// The factor is the best alignment of the impact direction with any
						// contact normal, and it never drops below 0. Glancing or receding
						// contacts therefore give 0.
						normalTowardsBodyFactor = Math.Max(normalTowardsBodyFactor, Vector3.Dot(relativeVelocityNormalized, cp.normal));
					}

                    // Example: relative speed 25.5, mass 1 and factor 1 give (25.5-0.5)/1*1*0.04 =
                    // 1.0. Animation and rumble use a copy capped at 2.5.
                    float impactScale = velocityImpact / PhysicsBody.mass * normalTowardsBodyFactor * 0.04f;
                    float impactScaleFinal = Math.Min(impactScale, 2.5f);

					if(impactScale > 0)
                    {
						foreach(AnimationState animState in CollisionAnimations)
                        {
							animState.layer = 5;

                            if(!animState.enabled)
                                animation.Play(animState.name);

							// A stronger hit gives a smaller normalized speed. If that is slower
							// than the clip's current speed, the clip restarts at that speed;
							// otherwise only its normalized time is moved.
							float newNormalizedSpeed = animState.length / impactScaleFinal;
							if(newNormalizedSpeed < animState.normalizedSpeed)
							{
								animState.normalizedSpeed = newNormalizedSpeed;
								animState.time = 0;
							}
							else
							{
								animState.normalizedTime = Math.Max(0, (newNormalizedSpeed / animState.normalizedSpeed) * 0.25f);
							}
                        }

						if(CameraLocalMover)
						{
							float impactCameraRumbleAmount = 0.5f * impactScaleFinal * MaxCameraRumbleOnImpact;
							// Rumble keeps the larger of the new and current amount, capped at
							// MaxCameraRumbleOnImpact.
							CameraLocalMover.PositionRumbleOffset = Mathf.Min(MaxCameraRumbleOnImpact, Mathf.Max(impactCameraRumbleAmount, CameraLocalMover.PositionRumbleOffset));							
						}
                    }

					float controlLossPrev = ControlLossTime;
					// Loss time is impactScale-1 held to 0..2, so only an impactScale above 1
					// removes control; a lighter hit leaves the loss already running.
					ControlLossTime = Math.Max(Math.Min(2, impactScale - 1), controlLossPrev);

					if(!IsInControl)
					{
						// Pop-up and push-back scale with how much loss time this hit added.
						VelocityToApply += Physics.gravity * (-ControlLostPopup * (ControlLossTime - controlLossPrev));
						VelocityToApply += relativeVelocityNormalized * (Mathf.Max(0, ControlLostPopback * (ControlLossTime - controlLossPrev) * normalTowardsBodyFactor));
					}
				}
			});

			// These are read after the handler is registered and before any Update changes drag,
			// so they hold the body's configured values.
			InitialAngularDrag = PhysicsBody.angularDrag;
			InitialDrag = PhysicsBody.drag;
		}


		if(!CameraLocalMover)
		{
			// With no camera mover assigned, one is taken from the turret, so Turret must then be
			// set.
			CameraLocalMover = Turret.Get<LocalMover>();    
		}

		SetupCurrentLocomotion();
	}

	void Update()
	{
        if (Input.GetMouseButtonDown(0))
        {
            // A left click toggles cursor lock.
            Screen.lockCursor = !Screen.lockCursor;
        }

		Transform current = PhysicsBody.transform;

		foreach(Transform trans in MoveToPhysicalVehicle)
		{
			trans.position = current.position;
		}
		foreach(Transform trans in OrientToPhysicalVehicle)
		{
			trans.rotation = current.rotation;
		}

		float controlMultiplier = ControlMultiplier;
		if(!IsInControl)
		{
			// The timer counts down in frame time. When the setter reaches 0 it plays the regained
			// effects.
			ControlLossTime = Mathf.Max(ControlLossTime - Time.deltaTime, 0.0f);
			PhysicsBody.angularDrag = 0;
			PhysicsBody.drag = 0;
		}
		else
		{
			// In control, drag scales with ControlMultiplier from the drag read in Start.
			PhysicsBody.angularDrag = (controlMultiplier) * InitialAngularDrag;
			PhysicsBody.drag = (controlMultiplier) * InitialDrag;
		}

		if(Turret)
		{
			// Turret yaw and pitch changes build up a tilt that is held within the configured
			// maxima and decays in FixedUpdate.
			DriveTargetAnimatableAdjustments.z = Mathf.Clamp(DriveTargetAnimatableAdjustments.z - Turret.AxisChanges.y, -DriveTargetAnimatableRotationAdjustmentMax.z, DriveTargetAnimatableRotationAdjustmentMax.z);
			DriveTargetAnimatableAdjustments.x = Mathf.Clamp(DriveTargetAnimatableAdjustments.x + Turret.AxisChanges.x, -DriveTargetAnimatableRotationAdjustmentMax.x, DriveTargetAnimatableRotationAdjustmentMax.x);
		}

		// The rotation is reset here and rebuilt in LateUpdate from the current adjustments, so
		// tilt never builds up across frames.
		DriveTargetAnimatable.localRotation = Quaternion.identity;
	}

	void LateUpdate()
	{
		if(Mover)
		{
			Mover.DriveMultiplier = ControlMultiplier;
		}

		float rotationAdjustment = 0.02f;
		
		// Each unit of adjustment rotates by 0.02 around the local axis.
		DriveTargetAnimatable.RotateAroundLocal(Vector3.forward, DriveTargetAnimatableAdjustments.z * rotationAdjustment);
		DriveTargetAnimatable.RotateAroundLocal(Vector3.right, DriveTargetAnimatableAdjustments.x * rotationAdjustment);

		if(CameraLocalMover)
		{
			// The offset is rebuilt from zero each frame as the sum of the per-axis offsets, each
			// weighted by its adjustment.
			CameraLocalMover.PositionOffset = Vector3.zero;
			CameraLocalMover.PositionOffset += DriveTargetAnimatableAdjustmentCameraOffsetXAxis * DriveTargetAnimatableAdjustments.x;
			CameraLocalMover.PositionOffset += DriveTargetAnimatableAdjustmentCameraOffsetYAxis * DriveTargetAnimatableAdjustments.y;
			CameraLocalMover.PositionOffset += DriveTargetAnimatableAdjustmentCameraOffsetZAxis * DriveTargetAnimatableAdjustments.z;

			if(CameraDriftFactorBasedOnMaxVelocity.length > 0)
			{
				// The curve input is speed as a fraction of the reference speed: velocity 10,
				// Speed 20 and factor 1 evaluate at 0.5.
				float driftFactor = CameraDriftFactorBasedOnMaxVelocity.Evaluate(PhysicsBody.velocity.magnitude / (CameraDriftFactorMaxSpeedFactor * Speed));
				CameraLocalMover.TetherDistance = driftFactor;
			}

			CameraLocalMover.Apply();
		}

		LastUpdateLocomotionLocalVelocity = LocomotionLocalVelocity;
	}
}
