/*
 * Keeps the shared TargetAquire.AllPossibleTargets list in step with which Target components are
 * enabled, and offers a radius hit test around the aim point.
 */
using UnityEngine;
using LandaVel;

[AddComponentMenu("Sentry/Target")]
public class Target : AdvancedMonoBehavior {
	internal bool IsOnGround = false;
	internal bool IsAirborne = false;
	internal bool IsPriorityTarget = false;
	public float IsHittingRange = 1.0f;
	internal Vector3 AimPosition {
		get {
			return transform.position;
		}
	}
	
	internal bool IsHittingThis(Vector3 position) {
		return (position - AimPosition).magnitude < IsHittingRange;
	}
	
	void OnEnable() {
		// Removing before adding keeps the shared list free of duplicates if OnEnable runs again for
		// the same component.
		TargetAquire.AllPossibleTargets.Remove(this);
		TargetAquire.AllPossibleTargets.Add(this);
	}
	
	void OnDisable() {
		TargetAquire.AllPossibleTargets.Remove(this);
	}
	
	/// <summary>
	/// Walks up from the given object through its parents and returns the first Target found, so a
	/// hit on a child collider resolves to its owner; returns null if none is found.
	/// </summary>
	public static Target Get(GameObject possibleTarget) {
		for(Transform i = possibleTarget.transform; i != null; i = i.transform.parent) {
			if(i.gameObject.GetComponent<Target>()) {
				return i.gameObject.GetComponent<Target>();
			}
		}
		return null;
	}
}
