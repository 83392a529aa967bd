/*
 * Chooses one prefab from a list of quality levels and keeps a live instance of it in step with
 * the game's global quality. This plain serializable class has no Start, so the first
 * UpdateLODObject call does the one-time work: it numbers entries, derives switch thresholds and
 * registers with GameManager. Later calls walk to the entry that fits the quality. A change of
 * prefab instantiates the new one, notifies listeners, carries playing animations over and
 * destroys the old instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

[System.Serializable]
[AddComponentMenu("Custom Scripts/LOD Object Switcher")]
public class LODObjectSwitcher
{
	internal List<NewInstanceInstantiated> DelegatesNewInstanceInstantiated = new List<NewInstanceInstantiated>();
	internal delegate void NewInstanceInstantiated( LODObjectSwitcher switcher );
	
	/// <summary>
	/// Ordered from highest quality at index 0, with the same thresholds as LODMeshSwitcher. For
	/// levels 1.0 and 0.5, entry 1 switches up above 0.5 and entry 0 switches down below 1.0.
	/// </summary>
	public LODObject[] Objects = new LODObject[2];
	[Serializable]
	public class LODObject
	{
		public float QualityLevel;
		internal float QualitySwitchDown;
		internal float QualitySwitchUp;
		internal int Index;
		
		public GameObject Object;
	}
	public LODObject _CurrentObjectPrefab;
	public LODObject CurrentObjectPrefab {
		get {
			// The first read runs the lazy setup through UpdateLODObject, so callers need no
			// separate initialization.
			if ( _CurrentObjectPrefab == null || Started == false ) { UpdateLODObject(); }
			return _CurrentObjectPrefab;
		}
		set {
			if ( value != _CurrentObjectPrefab ) {
				_CurrentObjectPrefab = value;
				InstantiateNewInstance();
			}
		}
	}
	public GameObject _CurrentObjectInstance;
	public GameObject CurrentObjectInstance { get {
			// Reading the instance creates one from the current prefab when none exists or when
			// the previous one was destroyed.
			if ( _CurrentObjectInstance == null ) {
				if ( CurrentObjectPrefab != null ) {
					InstantiateNewInstance();
				}
			}
			return _CurrentObjectInstance;
		} }
	/// <summary>
	/// Guards the one-time setup so the quality-changed delegate is registered once per switcher.
	/// </summary>
	private bool Started = false;
	internal void UpdateLODObject() {
		if ( !Started ) {
			Started = true;
			GameManager.Singleton.DelegatesGlobalQualityChanged.Add( UpdateLODObject );
			for ( int iObj = 0; iObj < Objects.Length; iObj++ ) {
				Objects[iObj].Index = iObj;
				if ( iObj == 0 ) {
					Objects[iObj].QualitySwitchDown = Objects[iObj].QualityLevel - ( 1f - Objects[iObj].QualityLevel ) * 0.25f;
				} else {
					Objects[iObj].QualitySwitchDown = Objects[iObj].QualityLevel - ( Objects[iObj - 1].QualityLevel - Objects[iObj].QualityLevel ) * 0.25f;
				}
				if ( iObj == Objects.Length - 1 ) {
					Objects[iObj].QualitySwitchUp = Objects[iObj - 1].QualityLevel * 0.5f;
				} else {
					Objects[iObj].QualitySwitchUp = Objects[iObj].QualityLevel + ( Objects[iObj].QualityLevel - Objects[iObj + 1].QualityLevel ) * 0.5f;
				}
			}
			// Assigned to the field directly, so setup alone spawns nothing. Only the setter call
			// below instantiates.
			_CurrentObjectPrefab = Objects[0];
		}
		
		float quality = GameManager.Singleton.GlobalQuality;
		LODObject currentObjectPrefab = _CurrentObjectPrefab;
		if ( currentObjectPrefab == null ) { currentObjectPrefab = Objects[0]; }
		// Climbs to better entries while quality is above the upper threshold, then descends while
		// it is below the lower one. The index bounds keep both loops inside the array.
		while ( quality > currentObjectPrefab.QualitySwitchUp && currentObjectPrefab.Index > 0 ) {
			currentObjectPrefab = Objects[currentObjectPrefab.Index-1];
		}
		while ( quality < currentObjectPrefab.QualitySwitchDown && currentObjectPrefab.Index < Objects.Length - 1 ) {
			currentObjectPrefab = Objects[currentObjectPrefab.Index+1];
		}
		// Goes through the setter, so a different entry instantiates its prefab and an equal one
		// does nothing.
		CurrentObjectPrefab = currentObjectPrefab;
	}
	protected virtual void InstantiateNewInstance() {
		GameObject previousInstance = _CurrentObjectInstance;
		// Replaces the field before the listeners run, so each handler sees the new instance while
		// the old one still exists.
		_CurrentObjectInstance = (GameObject)GameObject.Instantiate( CurrentObjectPrefab.Object );
		foreach ( NewInstanceInstantiated newInstanceInstantiated in DelegatesNewInstanceInstantiated ) {
			newInstanceInstantiated( this );
		}
		// The old instance is destroyed only after listeners ran and its animation state was
		// copied.
		if ( previousInstance ) {
			if ( _CurrentObjectInstance && previousInstance.animation && _CurrentObjectInstance.animation ) {
				// Carries playing animations over to the new instance, adding any clip it lacks,
				// so a level switch keeps the motion going; a prefab without an Animation has none.
				foreach ( AnimationState state in previousInstance.animation ) {
					AnimationState destinationAnimationState = _CurrentObjectInstance.animation[state.name];
					if ( destinationAnimationState == null ) {
						_CurrentObjectInstance.animation.AddClip( state.clip, state.name );
						destinationAnimationState = _CurrentObjectInstance.animation[state.name];
					}
					if ( previousInstance.animation.IsPlaying( state.name ) ) {
						_CurrentObjectInstance.animation.Play( state.name );
						destinationAnimationState.normalizedTime = state.normalizedTime;
						destinationAnimationState.normalizedSpeed = state.normalizedSpeed;
						destinationAnimationState.blendMode = state.blendMode;
					}
				}
			}
			// The destroy happens even when the Animation copy was skipped.
			GameObject.Destroy( previousInstance );
		}
	}
}
