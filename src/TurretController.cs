/*
 * Puts the player in control of a turret camera. Activate records the previous camera and cursor
 * lock, hides the old camera, enables this turret's camera and audio listener, restores any aim
 * saved for the same attached component, and starts an entry camera animation. While enabled,
 * Update turns the camera base from mouse motion and drives the spawned weapons with the left
 * mouse button. Deactivate saves the current aim under the attached component and restores what
 * Activate stored, so Activate must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using LandaVel;
using Object=UnityEngine.Object;
using Random=System.Random;

[AddComponentMenu("LandaVel/Turret Controller")]
public class TurretController : AdvancedMonoBehavior {
	[Serializable]
	public class WeaponSpawner {
		public Weapon Wepon;
		public GameObject[] SpawnNodes;
		internal Weapon[] Instances;
		
		internal void Spawn() {
			Instances = new Weapon[SpawnNodes.Length];
			for(int i = 0; i < SpawnNodes.Length; ++i) {
				GameObject spawnNode = SpawnNodes[i];
				if(spawnNode) {
					// A copy is made from each non-null node, and each copy gets a resource share
					// that grows with its index; with three nodes the multipliers are 1/3, 2/3 and
					// 1. Slots for null nodes stay null, which Update checks for.
					GameObject spawned = AdvancedMonoBehavior.InstantiateAsChild(spawnNode, Wepon.gameObject);
					Instances[i] = spawned.GetComponent<Weapon>();
					Instances[i].AvailableResourcesMultiplier = ((float)(i+1))/SpawnNodes.Length;
				}
			}
		}
	}
	public GameObject CameraBaseToMove;
	[System.NonSerialized]
	public Vector3 AxisChanges;
	internal Camera Cam;
	public float TurnSpeedX = 5f;
	public float TurnSpeedY = 4f;
	internal Vector3 CurrentAngle;
	internal Camera CamBeforeActivation;
	public float TimeScaleMultiplier = 1f;
	public WeaponSpawner LeftMouseWeapon = new WeaponSpawner();
	bool CursorLockBeforeActivation;
	public AudioClip ActivateSound;
	
	Component ThingAttachedTo;
	static Dictionary<Component, SavedAttachInfo> SavedAttachedInfo = new Dictionary<Component, SavedAttachInfo>();
	
	class SavedAttachInfo {
		public Vector3 rotation;
	}
	
	void Awake() {
		LeftMouseWeapon.Spawn();
		CurrentAngle = CameraBaseToMove.transform.rotation.eulerAngles;
	}
	
	void Start() {
	}
	
	void Update() {
		Global.TimeScaleMultiplierThisFrame *= TimeScaleMultiplier;
		CurrentAngle = CameraBaseToMove.transform.localEulerAngles;
		
		AxisChanges.x = Input.GetAxis("Mouse Y") * -TurnSpeedX;
		CurrentAngle.x += AxisChanges.x;
		AxisChanges.y = Input.GetAxis("Mouse X") * TurnSpeedY;
		CurrentAngle.y += AxisChanges.y;
		
		// Euler x comes back in the range 0 to 360, so values above 180 are shifted negative
		// before clamping; 350 becomes -10 instead of being clamped to 85.
		if(CurrentAngle.x > 180) {
			CurrentAngle.x -= 360;
		}
		CurrentAngle.x = Mathf.Clamp(CurrentAngle.x, -85, 85);
		
		CameraBaseToMove.transform.localEulerAngles = CurrentAngle;
		
		foreach(Weapon i in LeftMouseWeapon.Instances) {
			if(i) {
				i.ManualActivation(Input.GetMouseButton(0));
			}
		}
	}
	
	public virtual void Deactivate() {
		SavedAttachInfo info = new SavedAttachInfo();
		info.rotation = CameraBaseToMove.transform.localRotation.eulerAngles;
		// The rotation is keyed by the attached component, so a later Activate with that same
		// component resumes this aim.
		SavedAttachedInfo[ThingAttachedTo] = info;
		
		if(CamBeforeActivation) {
			CamBeforeActivation.gameObject.SetActiveRecursively(true);
		}
		if(CameraBaseToMove.GetComponentInChildren<AudioListener>()) {
			CameraBaseToMove.GetComponentInChildren<AudioListener>().enabled = false;
		}
		Cam.enabled = false;
		TimeScaleMultiplier = 1;
		Screen.lockCursor = CursorLockBeforeActivation;
	}
	
	IEnumerator EnterTurretCoroutine() {
		yield return 1;
		
		AnimationState camState = Camera.main.animation["MainCameraEnterCommanderTurret"];
		float speedMultiplier = 1;
		camState.normalizedSpeed = 1 * speedMultiplier;
		camState.time = 0;
		camState.layer = 2;
		Camera.main.animation.Play(camState.name);
		// Each frame the world time multiplier and the clip speed are set from mult in opposite
		// directions. Mult goes from about 0.00016 at normalized time 0 to about 1.02 at time 1.
		while(camState.normalizedTime < 1) {
			float mult = Mathf.Pow(camState.normalizedTime+.01f, 1.9f);
			camState.normalizedSpeed = speedMultiplier / mult;
			Global.TimeScaleMultiplierThisFrame *= mult;
			yield return 1;
		}
		yield return 1;
	}
	
	public virtual void Activate(Camera oldCam, Component thingAttachedTo) {
		Component[] savedKeys = new Component[SavedAttachedInfo.Keys.Count];
		SavedAttachedInfo.Keys.CopyTo(savedKeys, 0);
		// Keys whose Unity objects were destroyed compare as false and are dropped. The keys are
		// copied first so the dictionary is not changed while it is being enumerated.
		for(int i = savedKeys.Length - 1; i >= 0; --i) {
			if(!savedKeys[i]) {
				SavedAttachedInfo.Remove(savedKeys[i]);
			}
		}
		ThingAttachedTo = thingAttachedTo;
		
		SavedAttachInfo info = null;
		if(SavedAttachedInfo.ContainsKey(thingAttachedTo)) {
			info = SavedAttachedInfo[thingAttachedTo];
		}
		
		//Store important state of the world
		CamBeforeActivation = oldCam;
		CursorLockBeforeActivation = Screen.lockCursor;
		PlayOneShotAudioAmbient(ActivateSound);
		
		StartCoroutine(EnterTurretCoroutine());
		
		//Enable everything controlling the camera
		if(CamBeforeActivation) {
			CamBeforeActivation.gameObject.SetActiveRecursively(false);
		}
		Cam = CameraBaseToMove.GetComponentInChildren<Camera>();
		Cam.enabled = true;
		if(CameraBaseToMove.GetComponentInChildren<AudioListener>()) {
			CameraBaseToMove.GetComponentInChildren<AudioListener>().enabled = true;
		}
		
		//Setup initial angle
		if(info != null) {
			CameraBaseToMove.transform.localRotation = Quaternion.Euler(info.rotation);
		}
		
		Screen.lockCursor = true;
	}
}
