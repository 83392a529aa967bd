/*
 * Picks one mesh from a list of quality levels for a SkinnedMeshRenderer and follows the game's
 * global quality. Start numbers the levels, derives hysteresis thresholds from neighbouring
 * QualityLevel values and registers UpdateLODObject with GameManager's quality-changed delegates.
 * UpdateLODObject walks from the current level toward higher or lower entries until the global
 * quality lies between the thresholds. The CurrentMesh setter then pushes the mesh into the
 * renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

[System.Serializable]
[AddComponentMenu("Custom Scripts/LOD Mesh Switcher")]
public class LODMeshSwitcher : AdvancedMonoBehavior
{
	internal List<NewInstanceInstantiated> DelegatesNewInstanceInstantiated = new List<NewInstanceInstantiated>();
	internal delegate void NewInstanceInstantiated( LODObjectSwitcher switcher );
	
	/// <summary>
	/// Ordered from highest quality at index 0 to lowest. A lower Index means better quality.
	/// </summary>
	public LODMesh[] Objects = new LODMesh[2];
	[Serializable]
	public class LODMesh
	{
		public float QualityLevel;
		public float QualitySwitchDown;
		public float QualitySwitchUp;
		internal int Index;
		
		public Mesh Mesh;
		public bool SkinNormals = true;
	}
	public LODMesh _CurrentMesh;
	public LODMesh CurrentMesh {
		get {
			// Reading CurrentMesh before Start has run triggers a level selection.
			if ( _CurrentMesh == null ) { UpdateLODObject(); }
			return _CurrentMesh;
		}
		set {
			if ( value != _CurrentMesh ) {
				_CurrentMesh = value;
				SetMesh();
			}
		}
	}
	void Start() {
		GameManager.Singleton.DelegatesGlobalQualityChanged.Add( UpdateLODObject );
		// With QualityLevel values 1.0 and 0.5, entry 0 gets down 1.0 and up 1.25, and entry 1
		// gets down 0.375 and up 0.5.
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
		_CurrentMesh = Objects[0];
	}
	internal void UpdateLODObject() {
		float quality = GameManager.Singleton.GlobalQuality;
		LODMesh currentMesh = _CurrentMesh;
		if ( currentMesh == null ) { currentMesh = Objects[0]; }
		// Moves to better entries while quality exceeds the current upper threshold, then to worse
		// entries while it is below the lower one. From entry 0 with the thresholds above, a
		// quality of 0.8 moves to entry 1.
		while ( quality > currentMesh.QualitySwitchUp && currentMesh.Index > 0 ) {
			currentMesh = Objects[currentMesh.Index-1];
		}
		while ( quality < currentMesh.QualitySwitchDown && currentMesh.Index < Objects.Length - 1 ) {
			currentMesh = Objects[currentMesh.Index+1];
		}
		CurrentMesh = currentMesh;
		// Re-applies the mesh even when the chosen level is unchanged, because the setter only
		// calls SetMesh on a change.
		SetMesh();
	}
	protected virtual void SetMesh() {
		SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
		// Without a SkinnedMeshRenderer on the same object, nothing is applied.
		if ( skinnedMeshRenderer ) {
			skinnedMeshRenderer.sharedMesh = CurrentMesh.Mesh;
			skinnedMeshRenderer.skinNormals = CurrentMesh.SkinNormals;
		}
	}
}
