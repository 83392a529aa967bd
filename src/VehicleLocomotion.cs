/*
 * Holds the driving settings that a Vehicle applies each physics step. Setup prepares four
 * additive animation states. ApplyForFixedUpdate reads the movement axes, has the matching
 * DirectionSpeedInfo add acceleration and queue damping on the vehicle, then asks the vehicle to
 * apply the damping and adds the acceleration as a force. Accelerations are built in the vehicle's
 * locomotion space and turned into world space only at the end. Smoothed axis values drive the
 * additive animations.
 */
using System;
using LandaVel;
using UnityEngine;

public class VehicleLocomotion : ScriptableObject
{
	/// <summary>
	/// Scales Acceleration down: 0.05 with Speed 20 gives 0.001 per step before the final Speed
	/// factor in ApplyForFixedUpdate.
	/// </summary>
	internal const float accelerationFactor = 0.001f;

	public enum EArchetype{
		Disabled,
		StandardFPS,
	}

	public EArchetype Archetype = EArchetype.Disabled;

	[Serializable]
	public class DirectionSpeedInfo
	{
		public enum EAxis{
			None, 
			X,
			Y, 
			Z,
		}

		/// <summary>
		/// Blends the drive axis from the view's axis (0) toward the body's own axis seen from the
		/// view (1).
		/// </summary>
		public float PhysicalVehicleOrientationAccelerationFactor;

		public float MaxSpeed = 1.0f;
		public float Acceleration = 0.05f;

		public bool CombineWithDefault = false;
		public bool OrientDriveTargetOnActivation = true;
		public float OtherAxisMultipliers = 0.7f;

		public AnimationCurve TractionBasedOnLocomotionAngleToVelocity = new AnimationCurve();
		public AnimationCurve TractionBasedOnNormalizedSpeed = new AnimationCurve();
		public AnimationCurve TractionBasedOnNormalizedDriveOffsetAngle = new AnimationCurve();

		Vector3 GetAxis(EAxis axisIndex, Vehicle vehicle)
		{
			// EAxis.None leaves the axis at zero, so Apply then adds no acceleration.
			Vector3 axis = Vector3.zero;
			switch(axisIndex)
			{
			case EAxis.Z:
				axis = Vector3.Lerp(Vector3.forward, vehicle.LocomotionTransform.worldToLocalMatrix.MultiplyVector(vehicle.PhysicsBody.transform.forward), PhysicalVehicleOrientationAccelerationFactor);
				break;
			case EAxis.X:
				axis = Vector3.Lerp(Vector3.right, vehicle.LocomotionTransform.worldToLocalMatrix.MultiplyVector(vehicle.PhysicsBody.transform.right), PhysicalVehicleOrientationAccelerationFactor);
				break;
			case EAxis.Y:
				axis = Vector3.Lerp(Vector3.up, vehicle.LocomotionTransform.worldToLocalMatrix.MultiplyVector(vehicle.PhysicsBody.transform.up), PhysicalVehicleOrientationAccelerationFactor);
				break;
			}
			return axis;
		}

		internal bool Apply(Vehicle vehicle, ref Vector3 velocityToAdd, EAxis axisIndex, float accelerationAxisMultiplier, 
			bool applyDampenToX, bool applyDampenToY, bool applyDampenToZ)
		{
			float controlMultiplier = vehicle.ControlMultiplier;			

			// Both rates scale with the vehicle's Speed, and acceleration also scales with
			// AccelerationMultiplier, which reads 0 while control is lost.
			float acceleration = Acceleration * vehicle.Speed * vehicle.AccelerationMultiplier * accelerationFactor;
			float maxSpeed = MaxSpeed * vehicle.Speed;

			PhysicsMover mover = vehicle.Mover;
			Transform transformDriveSource = vehicle.LocomotionTransform;

			// The multiplier is the input value, so a negative input makes the axis point backward
			// or left.
			Vector3 axis = GetAxis(axisIndex, vehicle) * accelerationAxisMultiplier;

			float tractionFactor = 1;

			if(TractionBasedOnLocomotionAngleToVelocity.length > 0)
			{
                // The dot product of view forward and velocity direction maps from -1..1 to 0..1.
                // When velocity is zero, its normalized value is zero and the input is 0.5.
                float tractionAngle = 0.5f + 0.5f * Vector3.Dot(transformDriveSource.forward, mover.BodyToMove.velocity.normalized);
				tractionFactor = TractionBasedOnLocomotionAngleToVelocity.Evaluate(tractionAngle);
			}

			// The maxSpeed check keeps the divisions below from running with a zero maxSpeed.
			if(maxSpeed != 0)
			{
				Vector3 velocityLocal = vehicle.LocomotionLocalVelocity;
				float velocityLocalMagnitude = velocityLocal.magnitude;

				if(velocityLocalMagnitude > 0)
				{
					Vector3 velocityLocalNormalized = velocityLocal / velocityLocalMagnitude;
					float velocityNormalizedDot = Vector3.Dot(velocityLocalNormalized, axis.normalized);

					if(velocityNormalizedDot > 0)
					{
						// Only motion along the drive direction counts toward the limit, and
						// acceleration falls off linearly. With maxSpeed 20 and 15 along the axis,
						// it is multiplied by 0.25. Motion against the axis leaves it unscaled.
						float currentSpeed = velocityLocalMagnitude * velocityNormalizedDot;

						if(currentSpeed < maxSpeed)
						{
							float slowSpeedFactor = 1 - (currentSpeed / maxSpeed);
							acceleration *= slowSpeedFactor;
						}
						else
						{
							acceleration = 0;
						}
					}

					if(TractionBasedOnNormalizedSpeed.length > 0)
					{
						tractionFactor *= TractionBasedOnNormalizedSpeed.Evaluate(velocityLocalMagnitude / maxSpeed);
					}
				}
			}

			if(TractionBasedOnNormalizedDriveOffsetAngle.length > 0)
			{
				tractionFactor *= TractionBasedOnNormalizedDriveOffsetAngle.Evaluate(mover.RotationDriveCurrentNormalizedAngleDifference);
			}
			velocityToAdd += axis * acceleration * tractionFactor;

			Vector3 dampenVector = Vector3.one;
			// This equals OtherAxisMultipliers^(control * clamp01(traction)). With 0.7, control 1
			// and traction 1, the flagged axes keep 70% of their velocity; with control 0 they are
			// not damped.
			float otherAxisFactor = Mathf.Pow(Mathf.Pow(OtherAxisMultipliers, controlMultiplier), Mathf.Clamp01(tractionFactor));
			if(applyDampenToX)
				dampenVector.x *= otherAxisFactor;
			if(applyDampenToY)
				dampenVector.y *= otherAxisFactor;
			if(applyDampenToZ)
				dampenVector.z *= otherAxisFactor;

			// This is combined with any factors already queued this step, so several active
			// directions damp shared axes more than once.
			vehicle.LocalLocomotionVelocityMultiplyNextApply = 
				vehicle.LocalLocomotionVelocityMultiplyNextApply.Multiply(dampenVector);

			return OrientDriveTargetOnActivation;
		}
	}

	AnimationState SetupAnimationState(Vehicle vehicle, string nameFragment, ref int layer)
	{
		AnimationState ret = null;

		AnimationClip animationClip = null;
		foreach(AnimationClip clip in vehicle.LocomotionAnimations)
		{
			// The first clip whose name contains the fragment is used. When there is none, the
			// method returns null.
			if(clip.name.Contains(nameFragment))
			{
				animationClip = clip;
				break;
			}
		}

		if(animationClip)
		{
			// The clip is added to the vehicle's animation only when no state of that name exists.
			if(!vehicle.animation[animationClip.name])
			{
				vehicle.animation.AddClip(animationClip, animationClip.name);
			}

			ret = vehicle.animation[animationClip.name];
		}

		if(ret)
		{
			ret.layer = layer;
		}

		return ret;
	}

	public AnimationState HorizontalAxisNegAnimationState;
	public AnimationState HorizontalAxisPosAnimationState;
	public AnimationState VerticalAxisNegAnimationState;
	public AnimationState VerticalAxisPosAnimationState;

	internal void Setup (Vehicle vehicle) 
	{
		int layer = 15;	
		// Speed 0 freezes each state, so HandleAxis can set its pose through normalizedTime while
		// it blends additively at full weight.
		Global.GenericDelegateReturningType<AnimationState> SetupAndPlayAnimationState = (AnimationState s) => { 
			if(s)
			{
				vehicle.animation.Play(s.name);		
				s.normalizedSpeed = 0;
				s.weight = 1;
				s.blendMode = AnimationBlendMode.Additive;
			} 
			return s;
		};

		// Each state gets its own layer, from 15 up to 18.
		HorizontalAxisNegAnimationState = SetupAndPlayAnimationState(SetupAnimationState(vehicle, "HorizontalAxisNeg", ref layer));
		layer ++;

		HorizontalAxisPosAnimationState = SetupAndPlayAnimationState(SetupAnimationState(vehicle, "HorizontalAxisPos", ref layer));
		layer ++;

		VerticalAxisNegAnimationState = SetupAndPlayAnimationState(SetupAnimationState(vehicle, "VerticalAxisNeg", ref layer));
		layer ++;
		
		VerticalAxisPosAnimationState = SetupAndPlayAnimationState(SetupAnimationState(vehicle, "VerticalAxisPos", ref layer));
		layer ++;
	}

	float CurrentHorizontalAxis = 0, CurrentVerticalAxis = 0;

	public float HorizontalAxisSlideSpeed = 1.0f, VerticalAxisSlideSpeed = 1.0f;

	void HandleAxis(AnimationState statePos, AnimationState stateNeg, ref float currentValue, float inputValue, float slideFactor)
	{
		if((currentValue < 0 && inputValue > 0) || (currentValue > 0 && inputValue < 0))
		{
			currentValue = Mathf.SmoothStep(currentValue, inputValue, Mathf.Abs(currentValue) * 0.0f * slideFactor);
		}

		// The value moves toward the input by a SmoothStep and then a 3% Lerp, both scaled by
		// slideFactor, so poses follow input gradually.
		currentValue = Mathf.SmoothStep(currentValue, inputValue, 0.1f * slideFactor);
		currentValue = Mathf.Lerp(currentValue, inputValue, 0.03f * slideFactor);
		
		if(statePos)
		{
			// The positive state receives the value and the negative state receives its negation,
			// so each side mirrors the other.
			statePos.normalizedTime = currentValue;
		}
		
		if(stateNeg)
		{
			stateNeg.normalizedTime = -currentValue;
		}
	}

	public DirectionSpeedInfo Default;

	public DirectionSpeedInfo Forward;
	public DirectionSpeedInfo Backward;
	public DirectionSpeedInfo Sideways;

	internal void ApplyForFixedUpdate(Vehicle vehicle)
	{
		bool orientGoal = false;
		Vector3 velocityToAdd = new Vector3();
		
		Rigidbody rigidbody = null;
		PhysicsMover mover = vehicle.Mover;
		bool movedInXOrZ = false;

		Transform LocalForwardWhenDrivingToXZ = vehicle.LocomotionTransform;
		float axisVertical = 0, axisHorizontal = 0;

		// Only StandardFPS reads input and finds the body. With Disabled, the axes stay 0, so only
		// Default is applied and no force is added, though damping is still queued.
		switch(Archetype)
		{
		case EArchetype.StandardFPS:
			vehicle.LocomotionDriveTargetNormalizedRotation = default(Vector3);

			if(vehicle.Mover)
			{		
				rigidbody = vehicle.Mover.BodyToMove;

				if(rigidbody)
				{
					axisVertical = Input.GetAxis("Vertical");
					if(axisVertical > 0)
					{
						// Forward and backward damp X and Y, sideways damps Y and Z, and Default
						// damps all three.
						orientGoal |= Forward.Apply(vehicle, ref velocityToAdd, DirectionSpeedInfo.EAxis.Z, axisVertical, true, true, false);
						movedInXOrZ |= !Forward.CombineWithDefault;
					}
					else if(axisVertical < 0)
					{								
						orientGoal |= Backward.Apply(vehicle, ref velocityToAdd, DirectionSpeedInfo.EAxis.Z, axisVertical, true, true, false);
						movedInXOrZ |= !Backward.CombineWithDefault;
					}

					axisHorizontal = Input.GetAxis("Horizontal");
					if(axisHorizontal != 0)
					{
						orientGoal |= Sideways.Apply(vehicle, ref velocityToAdd, DirectionSpeedInfo.EAxis.X, axisHorizontal, false, true, true);
						movedInXOrZ |= !Sideways.CombineWithDefault;
					}
				}
			}
			break;
		}

		// Axis
		HandleAxis(HorizontalAxisPosAnimationState, HorizontalAxisNegAnimationState, ref CurrentHorizontalAxis, axisHorizontal, HorizontalAxisSlideSpeed);
		HandleAxis(VerticalAxisPosAnimationState, VerticalAxisNegAnimationState, ref CurrentVerticalAxis, axisVertical, VerticalAxisSlideSpeed);

		// Default is applied when no direction was active, or when every active one has
		// CombineWithDefault set.
		if(!movedInXOrZ)
		{
			orientGoal |= Default.Apply(vehicle, ref velocityToAdd, DirectionSpeedInfo.EAxis.Z, 1, true, true, true);
		}

		// Do some finishing changes to velocity
		vehicle.ApplyAccumulatedForces(orientGoal);

		if(rigidbody && !velocityToAdd.IsZero())
		{
			// The local acceleration is multiplied by Speed once more and then turned into world
			// space.
			velocityToAdd = vehicle.LocomotionTransform.localToWorldMatrix.MultiplyVector(velocityToAdd * vehicle.Speed);
			rigidbody.AddForce(velocityToAdd, ForceMode.Acceleration);
		}
	}

}
