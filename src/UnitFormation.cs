/*
 * Leads a group of followers along a path, using its child objects as formation nodes that each
 * follower steers toward, predicted one second ahead. Every half second it averages follower
 * quality and scales the path speed by the result. Every two seconds it drops destroyed followers
 * and, if DieWhenFollowersAreGone is set, destroys itself once none remain.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LandaVel;

[AddComponentMenu("Sentry/Unit Formation")]
public class UnitFormation : AdvancedMonoBehavior {
	const bool VisualizeNodes = false;
	
	PathFollower _PathFollower;
	internal List<UnitFormationFollower> Followers = new List<UnitFormationFollower>();
	
	public float EstimatedDifficultyMultiplier = 1f;
	[NonSerialized]
	public float InFormationQuality;
	[NonSerialized]
	public float TimeOutOfFormation;
	public bool DieWhenFollowersAreGone = true;
	public static AllResourceImplimentations<UnitFormation> All = new AllResourceImplimentations<UnitFormation>();
	public bool AdjustSpeedBasedOnFormationQuality = true;
	float OriginalPathTraverseSpeed;
	
	PolledBoolean TimeTillUpdate = new PolledBoolean(2);
	PolledBoolean TimeTillFormationSpeedUpdate = new PolledBoolean(.5f);
	
	void Start() {
		_PathFollower = Get<PathFollower>();
		if(PathFollower) {
			OriginalPathTraverseSpeed = PathFollower.PathTraverseSpeed;
		}
		
		foreach(var node in Nodes) {
			node.DisableRendering();
		}
	}
	
	internal void RemoveFollower(UnitFormationFollower follower) {
		Followers.Remove(follower);
		TimeTillUpdate.ExpendTime();
	}
	
	void Update() {
		if(TimeTillUpdate && DieWhenFollowersAreGone) {
			Global.RemoveNullComponent(Followers);
			if(Followers.Count == 0) {
				Destroy(gameObject);
			}
		}
		//Count our quality
		if(TimeTillFormationSpeedUpdate) {
			InFormationQuality = 0;
			int count = 0;
			Vector3 averageFollowerPos = Vector3.zero;
			foreach(UnitFormationFollower follower in Followers) {
				if(follower) {
					InFormationQuality += follower.UnitFormationSpeed * follower.InFormationQuality;
					averageFollowerPos += follower.transform.position;
					count++;
				}
			}
			
			if(count > 0) {
				averageFollowerPos /= count;
				// Worked through with an average quality of 0.4: a dot of 0 keeps 0.4, a dot of
				// 0.5 gives 0.7, a dot of 1 (group centre straight ahead) gives 1, and any
				// negative dot is clamped so it keeps 0.4.
				float isInFrontOrBehindOfUs = Vector3.Dot((averageFollowerPos - transform.position).normalized, transform.forward);
				InFormationQuality /= count;
				//Weight it on whether it's in front of us or not (0 = even, -1 or 1 = bad)
				InFormationQuality = Mathf.Lerp(1f, InFormationQuality, Mathf.InverseLerp(1, 0, isInFrontOrBehindOfUs));
				if(InFormationQuality < .2f) {
					// Each check that scores below 0.2 adds one poll interval to the total.
					TimeOutOfFormation += TimeTillFormationSpeedUpdate.Durration;
				}
			}
			
			if(AdjustSpeedBasedOnFormationQuality && PathFollower) {
				PathFollower.PathTraverseSpeed = OriginalPathTraverseSpeed * InFormationQuality;
			}
			
			
		}
	}
	
	
	
	internal List<GameObject> Nodes {
		get {
			return ListChildren(gameObject, false);
		}
	}
	
	public PathFollower PathFollower {get{return _PathFollower;}}
	
	internal virtual Matrix4x4 GetTransformationSecondsFromNow(float time) {
		if(PathFollower) {
			Vector3 P2;
			Quaternion Q2;
			// Advances the normalized path position by progress per second times the given seconds
			// and samples the path there; without a PathFollower the current transform is
			// returned.
			PathFollower.PositionAndRotationAtNormalizedPosition(PathFollower.NormalizedPathProgressPerSecond*time + PathFollower.NormalizedPathPosition, out P2, out Q2);
			return Matrix4x4.TRS(P2, Q2, transform.lossyScale);
		}
		
		return transform.localToWorldMatrix;
	}
	
	internal Matrix4x4 GetTargetTransform(Rigidbody thingAsking, GameObject nodeFollowing) {
		float timeFrom = 1;
		
		
		Matrix4x4 currentTransform = GetTransformationSecondsFromNow(timeFrom);
		
		// Expresses the node relative to the formation, then applies that offset to the
		// formation's pose one second ahead, giving the node's predicted world pose.
		Matrix4x4 idealTransfom = transform.worldToLocalMatrix*nodeFollowing.transform.localToWorldMatrix;
		
		Matrix4x4 targetTransform = currentTransform * idealTransfom;
		
		return targetTransform;
	}
}
