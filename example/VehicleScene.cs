// The host's part: the Vehicle scene, a vehicle as the game's prefab would hold it: its physical body (rigidbody,
// collider, physics mover) with the chassis it tilts, its standard locomotion driven by the "Vertical" and "Horizontal"
// axes, the turret that looks with the "Mouse X" and "Mouse Y" axes and carries the camera on its tether, the sounds
// and clips of losing and regaining control; the arena with a wall ahead to run into is loaded into it on its first frame.
using System.Collections.Generic;
using UnityEngine;

static partial class Scenes
{
	static AudioClip Clip(string name, float length) { return new AudioClip { name = name, length = length }; }

	/// A direction of travel: its top speed (a share of the vehicle's speed) and acceleration.
	static VehicleLocomotion.DirectionSpeedInfo Direction(float maxSpeed, float acceleration)
	{
		return new VehicleLocomotion.DirectionSpeedInfo { MaxSpeed = maxSpeed, Acceleration = acceleration };
	}

	static void VehicleArena()
	{
		GameObject wall = Make("Wall", null, typeof(Collider));
		wall.transform.position = new Vector3(0, 0.5f, 30);
		wall.transform.localScale = new Vector3(20, 4, 1);
	}

	static void VehicleScene()
	{
		Common();
		Make("ArenaLoader", null, typeof(AutoInstantiateToAnchor)).GetComponent<AutoInstantiateToAnchor>().SceneToInstantiate = "VehicleArena";

		GameObject go = Make("Vehicle", null, typeof(Vehicle));
		Clips(go, "BaseConstant", "ImpactScaleTimeByEnergy", "ControlLost", "ControlRegained");
		Vehicle vehicle = go.GetComponent<Vehicle>();

		GameObject body = Make("VehicleBody", go.transform, typeof(Rigidbody), typeof(Collider), typeof(PhysicsMover));
		body.transform.position = new Vector3(0, 0.5f, 0);
		body.rigidbody.useGravity = false;
		body.rigidbody.mass = 0.5f;
		GameObject chassis = Make("Chassis", body.transform);

		GameObject turret = Make("Turret", null, typeof(TurretController));
		TurretController controller = turret.GetComponent<TurretController>();
		controller.CameraBaseToMove = turret;
		controller.LeftMouseWeapon.SpawnNodes = new GameObject[0];
		GameObject mount = Make("CameraMount", turret.transform);
		mount.transform.localPosition = new Vector3(0, 2, -6);
		GameObject cam = Make("VehicleCamera", mount.transform, typeof(Camera), typeof(LocalMover));
		LocalMover tether = cam.GetComponent<LocalMover>();
		tether.InheritVelocityChangeFactor = -0.05f;
		tether.SpringTension = 2;

		VehicleLocomotion locomotion = ScriptableObject.CreateInstance<VehicleLocomotion>();
		locomotion.Archetype = VehicleLocomotion.EArchetype.StandardFPS;
		// Without input the default only brakes.
		locomotion.Default = Direction(1, 0);
		locomotion.Forward = Direction(1, 100);
		locomotion.Backward = Direction(0.5f, 60);
		locomotion.Sideways = Direction(0.5f, 60);
		vehicle._CurrentLocomotion = locomotion;
		vehicle.LocomotionAnimations = new List<AnimationClip>();
		foreach (string n in new[] { "HorizontalAxisNeg", "HorizontalAxisPos", "VerticalAxisNeg", "VerticalAxisPos" })
			vehicle.LocomotionAnimations.Add(new AnimationClip { name = n, length = 1 });

		vehicle.Mover = body.GetComponent<PhysicsMover>();
		vehicle.Turret = controller;
		vehicle.DriveTargetAnimatable = chassis.transform;
		vehicle.DriveTargetAnimatableRotationAdjustmentMax = new Vector3(10, 0, 10);
		vehicle.CameraLocalMover = tether;
		// The faster the vehicle goes, the farther its camera may drift.
		vehicle.CameraDriftFactorBasedOnMaxVelocity = new AnimationCurve(new Keyframe(0, 0.2f), new Keyframe(1, 2));
		vehicle.MoveToPhysicalVehicle = new List<Transform> { turret.transform };
		vehicle.OrientToPhysicalVehicle = new List<Transform>();
		vehicle.OrientToPhysicalVehicleByLocomotionRequest = new List<Transform> { body.transform };
		vehicle.ControlLostGravityMultiplier = 0;
		vehicle.ControlLostPopback = 200;
		vehicle.ControlLostAudio = new InternalAudioEmitter
		{
			BeginClip = Clip("ControlLostBegin", 0.3f), PrimaryClips = new List<AudioClip> { Clip("ControlLostLoop", 1) }, EndClip = Clip("ControlLostEnd", 0.5f),
			PlayMode = InternalAudioEmitter.EPlayMode.BeginLoopEnd,
		};
		vehicle.InControlAudio = new InternalAudioEmitter { PrimaryClips = new List<AudioClip> { Clip("EngineHum", 2) }, PlayMode = InternalAudioEmitter.EPlayMode.BeginLoopEnd };
	}
}
