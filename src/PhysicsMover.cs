/*
 * Pushes a Rigidbody, by default the one on this object, by adding a local-space velocity made of
 * a fixed part plus an optional random part. When a drive target is set, it also steers the body's
 * position and rotation towards that target like a damped spring. WhenToApply picks whether this
 * happens once at Start, once at the first physics step, or every physics step, and a manual Apply
 * call turns off the automatic timing. In the one-shot modes, the component or its GameObject can
 * remove itself after the first application.
 */
using System;
using UnityEngine;
using LandaVel;

[AddComponentMenu("LandaVel/Physics Mover")]
public class PhysicsMover : AdvancedMonoBehavior
{
	public delegate Vector3 DGetDrivePosition( PhysicsMover mover );
	
	public Vector3 PositionDrivePower = new Vector3(1,1,1);
	public float PositionDrivePowerScale = 1.0f;
	public float  PositionDriveLookAheadTime = 0.5f;

	public Vector3 RotationDrivePower = new Vector3(1,1,1);
	public float RotationDrivePowerScale = 1.0f;
	public float  RotationDriveLookAheadTime = 0.5f;
	public float  RotationDriveDampenAtDestinationFactor = 0.1f;
	public float  RotationDriveMaxAngle = 45;
	[System.NonSerialized]
	public float RotationDriveCurrentNormalizedAngleDifference = 1;
	
	public float DriveMultiplier = 1.0f;
	
	[System.NonSerialized]
	public Vector3 CurrentDriveRotationLocalAngles;
	
	public enum EWhenToApply
	{
		Constantly,
		Start,
		FirstUpdate,
	}
	
	
	public EWhenToApply WhenToApply;
	private int NumApplys;
	
	public enum EAutoDestroyMethod
	{
		None,
		ThisComponent,
		GameObject,
	}
	
	public EAutoDestroyMethod AutoDestroyMethod;
	
	public Vector3 RandomLocalVelocityAdd;
	public Vector3 LocalVelocityAdd;
	
	public Rigidbody _BodyToMove;
	
	
	private float VariationFromDriveTargetDot;
	
	public DGetDrivePosition DelegateGetDriveTargetPosition;
	
	public Transform DriveTarget;
	private Quaternion TargetRotatingTowards;
	private Vector3 TorqueDirection;
	private Vector3 DriveToPosition;

	[System.NonSerialized]
	public bool IsAutoApplyDisabled;


	/// <summary>
	/// Continuous mode scales drive strength by the fixed step so the effect is per second.
	/// One-shot modes apply the full amount at once.
	/// </summary>
	public float ForceMultiplierBasedOnTime
	{
		get
		{
			if( WhenToApply == EWhenToApply.Constantly )
			{
				return Time.fixedDeltaTime;
			}
			return 1;
		}
	}
	
	void Start () 
	{
		if( WhenToApply == EWhenToApply.Start && !IsAutoApplyDisabled )
		{
			ApplyInternal();
		}
	}
	
	
	void DampenAxis( ref float currentRotationValue, float rotationAmount, float dampenFactor )
	{
		// Only spin opposing the desired direction is reduced, by the factor on each call. With a
		// factor of 0.9 it loses a tenth per step.
		if( Mathf.Sign( currentRotationValue ) != Mathf.Sign( rotationAmount ) )
		{
			currentRotationValue = currentRotationValue * dampenFactor;
		}
	}
	
	bool UpdateComplete
	{
		get
		{
			if( WhenToApply == EWhenToApply.Constantly )
			{
				return false;
			}
			
			if( NumApplys > 0 )
			{
				return true;
			}
			
			return false;
		}
	}

	
	public void Apply()
	{
		// Stops Start and FixedUpdate from also applying, so only explicit calls take effect.
		IsAutoApplyDisabled = true;
		ApplyInternal();
	}
	
	void ApplyInternal()
	{
		Rigidbody bodyToMove = BodyToMove;
		if( !bodyToMove )
		{
			// Returns before counting an application, so FirstUpdate mode keeps retrying each
			// physics step until a body exists.
			return;
		}
		
		Transform bodyTransform = bodyToMove.transform;
		Transform myTransform = transform;

		Vector3 localVelocityAdd = LocalVelocityAdd;
		
		if( !Global.IsZero( RandomLocalVelocityAdd ) )
		{
			localVelocityAdd += Global.Random( RandomLocalVelocityAdd );
		}
		
		if( !Global.IsZero( localVelocityAdd ) )
		{
			bodyToMove.velocity += myTransform.localToWorldMatrix.MultiplyVector( localVelocityAdd );
		}
					
		NumApplys++;
		
		if( AutoDestroyMethod != EAutoDestroyMethod.None )
		{
			// Destroy takes effect at the end of the frame, so the drive below still runs in this
			// call.
			if( UpdateComplete )
			{
				AutoDestroy();
			}
		}
		
		// Drive forces act on BodyToMove, the body whose position and rotation they correct.
		if( DriveTarget )
		{
			float forceMultiplierBasedOnTime = ForceMultiplierBasedOnTime;
			
			if( DelegateGetDriveTargetPosition != null )
			{
				DriveToPosition = DelegateGetDriveTargetPosition( this );
			}
			else
			{
				DriveToPosition = DriveTarget.position;
			}
			
			//drive position
			Vector3 forces;
				forces = DriveToPosition - bodyTransform.position; //distance to ship
				forces = forces - bodyToMove.velocity * PositionDriveLookAheadTime; //slow down due to speed
				// Example in continuous mode with a 0.02 step and unit powers: 10 units away,
				// moving at 4 towards the target with a 0.5 look-ahead, gives (10 - 2) * 0.02 =
				// 0.16 of velocity change this step.
				forces = Global.Multiply( forces, PositionDrivePower ) * PositionDrivePowerScale * DriveMultiplier * forceMultiplierBasedOnTime;
				bodyToMove.AddForce( forces, ForceMode.VelocityChange );

			// drive rotation
			Quaternion targetRotation = DriveTarget.rotation;
			
			Quaternion inverseCurrentRotation = Quaternion.Inverse( bodyTransform.rotation );
			
			// Shifts the aim back by the current spin times the look-ahead time, so faster
			// spinning aims shorter.
			targetRotation *= Quaternion.Euler( bodyToMove.angularVelocity * -RotationDriveLookAheadTime );

			{
				// A step of at most 1 degree from the current rotation, expressed in the body's
				// local frame, so its Euler angles are small per-axis corrections.
				Quaternion relativeTargetRotation = inverseCurrentRotation * Quaternion.RotateTowards( bodyTransform.rotation, targetRotation, 1 );
				
				forces = relativeTargetRotation.eulerAngles;
				
				// The angle to the target is clamped to the maximum and normalized. With a
				// 45-degree maximum, 9 degrees off gives 0.2, and anything from 45 degrees up
				// gives 1.
				RotationDriveCurrentNormalizedAngleDifference = Mathf.Min(Mathf.Abs(Quaternion.Angle( targetRotation, bodyTransform.rotation )), RotationDriveMaxAngle ) / RotationDriveMaxAngle;
				
				// Spin is moved into local space so each axis can be compared with the local
				// correction angles, and it is moved back at the end.
				Vector3 relativeCurrentRotationRate = inverseCurrentRotation * bodyToMove.angularVelocity;

				#region Rotation Slowdown

				// Euler angles come back in the range 0 to 360, and these lines map them to -180
				// to 180, so 359 reads as -1.
				if( forces.x > 180 ) forces.x -= 360;
				if( forces.y > 180 ) forces.y -= 360;
				if( forces.z > 180 ) forces.z -= 360;
				
				CurrentDriveRotationLocalAngles = forces;
				
				// With a factor of 0.1 and DriveMultiplier 1, opposing spin keeps 0.9 of itself.
				float attenuation = 1-RotationDriveDampenAtDestinationFactor * DriveMultiplier;
				DampenAxis( ref relativeCurrentRotationRate.x, forces.x, attenuation );
				DampenAxis( ref relativeCurrentRotationRate.y, forces.y, attenuation );
				DampenAxis( ref relativeCurrentRotationRate.z, forces.z, attenuation );

				#endregion
				
				
				forces = Global.Multiply( forces, RotationDrivePower * DriveMultiplier * RotationDriveCurrentNormalizedAngleDifference * 2 * forceMultiplierBasedOnTime );
							
				TargetRotatingTowards = targetRotation * bodyTransform.rotation;
				
				TorqueDirection = bodyTransform.rotation * relativeCurrentRotationRate;
				TorqueDirection = targetRotation.eulerAngles;
				
				// In continuous mode, both the clamp bound and the power shrink with the time
				// factor, which bounds the spin added per step.
				float clampValue = 1000 * forceMultiplierBasedOnTime;
				float powerMultiplier = RotationDrivePowerScale * DriveMultiplier * forceMultiplierBasedOnTime * 70;
				relativeCurrentRotationRate.x += Mathf.Clamp( forces.x, -clampValue, clampValue ) * powerMultiplier;
				relativeCurrentRotationRate.y += Mathf.Clamp( forces.y, -clampValue, clampValue ) * powerMultiplier;
				relativeCurrentRotationRate.z += Mathf.Clamp( forces.z, -clampValue, clampValue ) * powerMultiplier;
	
				bodyToMove.angularVelocity = bodyTransform.rotation * relativeCurrentRotationRate;
			}
			
		}			

		
	}
	
	void AutoDestroy()
	{
		switch(AutoDestroyMethod )
		{
		case EAutoDestroyMethod.GameObject:
			Destroy( gameObject );
			break;
		case EAutoDestroyMethod.ThisComponent:
			Destroy( this );
			break;
		}
	}
	
	
	void FixedUpdate()
	{
		// FirstUpdate applies only while nothing has been applied yet.
		if( WhenToApply == EWhenToApply.Constantly || (WhenToApply == EWhenToApply.FirstUpdate && NumApplys == 0) )
		{
			if( !IsAutoApplyDisabled )
			{
				ApplyInternal();
			}
		}
	}
	
	
	
	public Rigidbody BodyToMove
	{
		get
		{
			if( _BodyToMove )
			{
				return _BodyToMove;
			}
			// Falls back to the Rigidbody on this object when none is assigned.
			return rigidbody;
		}
		set
		{
			_BodyToMove = value;
		}
	}
	
	void DrawGizmo( Vector3 pos, Vector3 vector )
	{
		Gizmos.color = Color.red;
		Gizmos.DrawRay(pos, transform.rotation * Vector3.right * vector.x * 5);
		Gizmos.color = Color.green;
		Gizmos.DrawRay(pos, transform.rotation * Vector3.up * vector.x * 5);
		Gizmos.color = Color.blue;
		Gizmos.DrawRay(pos, transform.rotation * Vector3.forward * vector.x * 5);
	}
	
	/// <summary>
	/// Draws the rotation's axes as 5-unit rays: red for x, green for y and blue for z.
	/// </summary>
	void DrawGizmo( Vector3 pos, Quaternion rot )
	{
		Gizmos.color = Color.red;
		Vector3 v = rot * Vector3.right * 5;
		Gizmos.DrawRay(pos, v );
		Gizmos.color = Color.green;
		v = rot * Vector3.up * 5;
		Gizmos.DrawRay(pos, v );
		Gizmos.color = Color.blue;
		v = rot * Vector3.forward * 5;
		Gizmos.DrawRay(pos, v );
	}
	
	void OnDrawGizmos()
	{
	}

}
