/*
 * Scans the global target list for targets inside a horizontal radius whose ground or air state
 * this acquirer accepts, stores them in GatheredTargets, then invokes the registered callbacks. A
 * TargetAll buff on the object lifts the ground and air filter. BestTarget reads the first
 * gathered entry, so it follows the global list's order and is current only after GatherTargets
 * runs. The range visualizer is created on first access and rescaled to MaxRange on every access.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LandaVel;

[AddComponentMenu("Sentry/TargetAquire")]
public class TargetAquire : AdvancedMonoBehavior {
	
	public GameObject TargetingRangeVisualizerPrefab;
	GameObject _TargetRangeVisualizer;
	public GameObject TargetRangeVisualizer {
		get {
			if(!_TargetRangeVisualizer) {
				_TargetRangeVisualizer = InstantiateAsChild(TargetingRangeVisualizerPrefab);
				Global.OnBranchMaterials(_TargetRangeVisualizer, delegate(Material m) {
					Color color = Color.green+Color.white*.25f;
					m.color = color;
					m.SetColor("_TintColor", color);
				});
			}
			_TargetRangeVisualizer.transform.localScale = new Vector3(MaxRange, MaxRange, MaxRange);
			return _TargetRangeVisualizer;
		}
	}
	
	[NonSerialized]
	public List<Target> GatheredTargets = new List<Target>();
	public bool AquireGroundTargets = true;
	public bool AquireAirTargets = true;
	public float _MaxRange = 20;
	public float MaxRange {get{return _MaxRange;}}
	public List<Global.DGenericDelegate<TargetAquire>> NotifyTargetsGatheredDelegates = new List<Global.DGenericDelegate<TargetAquire>>();
	
	public static List<Target> AllPossibleTargets = new List<Target>();
	
	void Update() {
	}
	
	public virtual void GatherTargets() {
		GatheredTargets.Clear();
		
		bool targetAll = false;
		if(TemporaryBuff.Find(gameObject, TemporaryBuff.EType.TargetAll) != null) {
			targetAll = true;
		}
		
		foreach(Target target in AllPossibleTargets) {
			if(!targetAll && !(AquireGroundTargets && target.IsOnGround) && !(AquireAirTargets && target.IsAirborne)) {
				continue;
			}
			
			Vector3 positionOffset = target.AimPosition - transform.position;
			// Height is ignored and only horizontal distance counts, so a target 30 units above
			// but 5 to the side is inside a range of 20.
			positionOffset.y = 0;
			float dist = positionOffset.magnitude;
			
			if(dist < MaxRange) {
				GatheredTargets.Add(target);
			}
		}
		
		// Callbacks are skipped only when no target exists anywhere; they still run when targets
		// exist but none is in range.
		if(AllPossibleTargets.Count > 0) {
			foreach(Global.DGenericDelegate<TargetAquire> cb in NotifyTargetsGatheredDelegates) {
				cb(this);
			}
		}
	}
	
	public virtual float GetLockQuality(Target target) {
		return 1f;
	}
	
	public Target BestTarget {
		get {
			if(GatheredTargets.Count > 0) {
				return GatheredTargets[0];
			} else {
				return null;
			}
		}
	}
	
	public void ActivateRangeVisualizationAnimation(string name, float speed) {
		if(TargetRangeVisualizer) {
			foreach(AnimationState state in TargetRangeVisualizer.animation) {
				if(state.name.StartsWith(name)) {
					TargetRangeVisualizer.animation.CrossFade(state.name, .5f/speed);
					state.speed = speed;
				}
			}
		}
	}
}
