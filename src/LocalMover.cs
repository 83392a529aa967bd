using UnityEngine;
using System;
using LandaVel;

//moves the gameobject on which this resides to the parent's local position,
//rotating if specified, performing rumble, tethering, etc.
//Applied automatically each frame unless Apply is called manually

[AddComponentMenu("Studio Scripts/Local Mover")]
public class LocalMover : AdvancedMonoBehavior {


	//if true, we use the objects' initial position and use it as an offset
	public bool		AddToCurrentLocalPosition = false;

	//if above zero, it will rotate around a random axis by this angle each apply
	public float	RotateAroundRandomAxis = 0;
	public float	UniformLocalScale = 1f;

	public bool		RotateToFaceCamera = false;

	public float	RumbleSpeed = 0;
	public float	RumbleIntensity = 1f;
	public float	PositionRumbleOffset = 0;

	public float	Drag = 0.5f;
	public Vector3 PositionOffset;
	public float PositionOffsetScale = 0;

	private Vector3 RotationAxis = new Vector3(0,0,0);
	private	float RumbleTimePassed = 0;						//to back when rumbling using a sin function
	public float TetherDistance {
		get {
			return _TetherDistance;
		}
	set {
			// Only TetherDistance re-evaluates the active flag. Changes to SpringTension or
			// InheritVelocityChangeFactor are seen only at Start or when TetherDistance changes.
			if (_TetherDistance != value) {
				_TetherDistance = value;
				UpdateSpringAndTetherValues();
			}
		}
	}
	public float	_TetherDistance;
	public float	SpringTension = 0;
	public float InheritVelocityChangeFactor = 0;
	
	private bool	IsTetherOrSpringActive = false;
	//used to compute tether distance
	private Vector3	PositionOfFirstApply;
	private Vector3	InitialLocalPosition;

	[NonSerialized]
	public bool	IsAutoApplyDisabled = false;
	private bool	HasBeenApplied=false;

private float PositionRumble {
	get{
			return PositionRumbleOffset*RumbleIntensity;
		}
	} 

private void UpdateSpringAndTetherValues() {
	IsTetherOrSpringActive = false;
	if (_TetherDistance != 0)
		IsTetherOrSpringActive = true;
	if (SpringTension != 0)
		IsTetherOrSpringActive = true;
	if (InheritVelocityChangeFactor != 0)
		IsTetherOrSpringActive = true;
}
void LateUpdate() {
	// Phase advances by five times RumbleSpeed per second; a speed of 1 gives 5 radians per second
	// on x.
	RumbleTimePassed += Time.deltaTime*RumbleSpeed*5f;
	
	if (IsAutoApplyDisabled == false) 
		ApplyTo(gameObject);
}

void Start() {
		RotationAxis = new Vector3(UnityEngine.Random.Range(-1f,1f),UnityEngine.Random.Range(-1f,1f),UnityEngine.Random.Range(-1f,1f));
		HasBeenApplied = false;
		UpdateSpringAndTetherValues();
}

public void Apply() {
	//this gameobject is appled to manually, so no automatic apply
	IsAutoApplyDisabled = true;
	ApplyTo(gameObject);
}

//apply the current settings to the game object
private void ApplyTo(GameObject go) {
	Transform t = go.transform;

	Vector3	p;
	// The position before the first apply is the base, so the offsets do not pile up on
	// the last apply's result.
	if (HasBeenApplied == false)
		InitialLocalPosition = t.localPosition;
if (AddToCurrentLocalPosition) 
	p = InitialLocalPosition;
else 
	p = new Vector3(0,0,0);


	if (RotateAroundRandomAxis > 0) {
		t.localRotation *= Quaternion.AngleAxis(RotateAroundRandomAxis,RotationAxis);
	}
	float SpringVelocityScaleWhenTetherIsReached = 1;


	if (IsTetherOrSpringActive && HasBeenApplied) {
		
		// Displacement is measured from the position recorded on the first apply.
		Vector3	s = t.localPosition - PositionOfFirstApply;			//displacement from start
		if (SpringTension != 0)
			s = Vector3.Lerp(s,new Vector3(0,0,0),SpringTension*Time.deltaTime);
		if (InheritVelocityChangeFactor != 0) {
			// Inherited world velocity is turned into local directions before it is added.
			s += t.worldToLocalMatrix.MultiplyVector(WorldVelocity);
			WorldVelocity = Vector3.Lerp(WorldVelocity, new Vector3(0,0,0), Drag*Time.deltaTime);
		}
		if (TetherDistance != 0) {
			float d = s.magnitude;
			if (d > TetherDistance) {
				// Beyond the tether, the offset is clamped to its length and no parent velocity is
				// inherited this apply.
				s = Vector3.ClampMagnitude(s,TetherDistance);
				SpringVelocityScaleWhenTetherIsReached = 0;
			} else {
				// Inside the tether, inheritance fades with distance: d of 1 with a tether of 4
				// gives 0.75.
				SpringVelocityScaleWhenTetherIsReached *= (1f-(d/TetherDistance)); 
				//apply springiness
			}	
		}		
		
		p += s;						//local offset from start
		
	} 	
	// Rumble needs both a positive speed and a positive PositionRumbleOffset*RumbleIntensity.
	if (RumbleSpeed > 0 && PositionRumble > 0) {
		Vector3	rumbleOffset = new Vector3();

		rumbleOffset.x = Mathf.Sin(RumbleTimePassed);
		// Different frequency multipliers keep the axes out of step. Each axis sums two sines, so
		// the offset spans -2 to 2 times PositionRumble.
		rumbleOffset.y = Mathf.Sin(RumbleTimePassed*1.72f);
		rumbleOffset.z = Mathf.Sin(RumbleTimePassed*.87f);

		rumbleOffset.x += Mathf.Sin(RumbleTimePassed*.23f);
		rumbleOffset.y += Mathf.Sin(RumbleTimePassed*.52f);
		rumbleOffset.z += Mathf.Sin(RumbleTimePassed*1.17f);
		
		rumbleOffset *= PositionRumble;
			p += rumbleOffset;
		
	}
	
	
	// Scale is written only when it is not 1, so setting it back to 1 leaves the last scale in
	// place.
	if (UniformLocalScale != 1)
		t.localScale = new Vector3 (UniformLocalScale,UniformLocalScale,UniformLocalScale);
		

	
	if (PositionOffsetScale > 0)
		p +=  PositionOffset*PositionOffsetScale;
	 
	// The base position is recorded after every offset is applied; later displacements are
	// measured from it.
	if (HasBeenApplied == false)
		PositionOfFirstApply = p;
	t.localPosition = p;

	
	if (RotateToFaceCamera == true) {
		Global.PointAtCamera(go);
	}

	
	// A paused frame (no time passed) gives no velocity to measure.
	if (IsTetherOrSpringActive && HasBeenApplied && Time.deltaTime > 0) {
		currentVelocity = (t.parent.position - LastApplyParentWorldPosition)/Time.deltaTime;
		// Only the change in parent velocity feeds WorldVelocity, scaled by the factor and by the
		// tether fade.
		WorldVelocity += (currentVelocity - LastApplyParentVelocity)*InheritVelocityChangeFactor*SpringVelocityScaleWhenTetherIsReached;
		LastApplyParentVelocity = currentVelocity;
	}
		// Recorded on every apply, so turning the tether or spring on later starts from a recent
		// parent position.
		LastApplyParentWorldPosition = t.parent.position;
		HasBeenApplied = true;
}

private	Vector3		LastApplyParentWorldPosition;


private Vector3	WorldVelocity;
private Vector3	LastApplyParentVelocity;
private Vector3 currentVelocity;
}
