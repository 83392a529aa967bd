/*
 * Makes a physics-driven unit hold its assigned node in a UnitFormation. Setup snaps the unit onto
 * the node, registers it with the formation and hooks up its PhysicsMover, whose drive target then
 * comes from a delegate that returns the node's predicted position; Start repeats the hookup.
 * InFormationQuality turns the distance to the node into a score from 0 to 1 that the formation
 * reads. Disabled toggles the component, its mover and its membership together.
 */
using System;
using System.Linq;
using UnityEngine;
using LandaVel;

[AddComponentMenu("Sentry/Unit Formation Follower")]
public class UnitFormationFollower : AdvancedMonoBehavior {
	[NonSerialized]
	public UnitFormation FormationToFollow;
	GameObject FormationNodeToFollow;
	PhysicsMover Mover;
	
	Quaternion TargetRotatingTowards;
	Vector3 TorqueDirection;
	Vector3 DriveToPosition;
	public Vector3 PositionDrivePower = new Vector3(1,1,1);
	public float PositionDrivePowerScale = .01f;
	public float PositionDriveLookAheadTime = .5f;
	public Vector3 RotationDrivePower = new Vector3(1,1,1);
	public float RotationDrivePowerScale = .05f;
	public float RotationDriveLookAheadTime = .5f;
	public float InFormationNodeDistance = 2;
	public float OutOfFormationNodeDistance = 5;
	public float UnitFormationSpeed = 1;
	public float ControlMultiplier = 1;
	
	public float InFormationQuality {
		get {
			float distance = (FormationNodeToFollow.transform.position - transform.position).magnitude;
			// Distance is divided by ControlMultiplier plus 0.1, so a higher value makes the unit
			// count as closer. With the defaults (1, 2 and 5), a gap of 3.85 becomes 3.5 and
			// scores 1 - (3.5 - 2) / 3 = 0.5.
			distance /= (ControlMultiplier+.1f);
			if(distance < InFormationNodeDistance) {
				return 1;
			}
			else if(distance > OutOfFormationNodeDistance) {
				return 0;
			} else {
				return 1-(distance-InFormationNodeDistance)/(OutOfFormationNodeDistance-InFormationNodeDistance);
			}
		}
	}
	
	void OnDestroy() {
		if(Mover) {
			// Clearing the delegate stops the mover from calling the lookup that this follower
			// installed.
			Mover.DelegateGetDriveTargetPosition = null;
		}
		Mover = null;
	}
	
	public bool Disabled {
		get {
			return !enabled;
		}
		set {
			if(value != Disabled) {
				enabled = !value;
				if(Mover) {
					Mover.enabled = enabled;
				}
				if(FormationToFollow) {
					if(enabled) {
						// The Contains check prevents a duplicate entry on re-enable, while
						// removal goes through RemoveFollower so the formation's update timer is
						// also expended.
						if(!FormationToFollow.Followers.Contains(this)) {
							FormationToFollow.Followers.Add(this);
						}
					} else {
						FormationToFollow.RemoveFollower(this);
					}
				}
			}
		}
	}
	
	public PathFollower PathFollower {
		get {
			return Get<PathFollower>(FormationToFollow);
		}
	}
	
	public float NormalizedPathPosition {
		get {
			if(PathFollower) {
				return PathFollower.NormalizedPathPosition;
			}
			
			return 0;
		}
	}
	
	void Connect() {
		Mover = Get<PhysicsMover>();
		if(Mover) {
			if(FormationNodeToFollow)
				Mover.DriveTarget = FormationNodeToFollow.transform;
			Mover.BodyToMove = rigidbody;
			Mover.DelegateGetDriveTargetPosition = delegate(PhysicsMover mover) {
				Matrix4x4 targetTransform = FormationToFollow.GetTargetTransform(rigidbody, FormationNodeToFollow.gameObject);
				// Only the translation of the predicted node transform is used; its rotation is
				// discarded.
				Vector3 extrapolatedTargetPos = targetTransform.MultiplyPoint(Vector3.zero);
				return extrapolatedTargetPos;
			};
		}
	}
	
	void Start() {
		Connect();
	}
	
	void DrawGizmo(Vector3 pos, Vector3 vector) {
		Gizmos.color = Color.red;
		Gizmos.DrawRay(pos, transform.rotation*Vector3.right*vector.x*5);
		Gizmos.color = Color.green;
		Gizmos.DrawRay(pos, transform.rotation*Vector3.up*vector.x*5);
		Gizmos.color = Color.blue;
		Gizmos.DrawRay(pos, transform.rotation*Vector3.forward*vector.x*5);
	}
	
	void DrawGizmo(Vector3 pos, Quaternion rot) {
		Gizmos.color = Color.red;
		Vector3 vector = rot*Vector3.right*5;
		Gizmos.DrawRay(pos, vector);
		Gizmos.color = Color.green;
		vector = rot*Vector3.up*5;
		Gizmos.DrawRay(pos, vector);
		Gizmos.color = Color.blue;
		vector = rot*Vector3.forward*5;
		Gizmos.DrawRay(pos, vector);
	}
	
	void OnDrawGizmos() {
	}
	
	internal void Setup(UnitFormation formationToFollow, GameObject formationNodeToFollow) {
		FormationToFollow = formationToFollow;
		FormationNodeToFollow = formationNodeToFollow;
		transform.position = FormationNodeToFollow.transform.position;
		transform.rotation = FormationNodeToFollow.transform.rotation;
		FormationToFollow.Followers.Add(this);
		
		Connect();
	}
}
