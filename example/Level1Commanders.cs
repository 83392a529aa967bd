// The host's part: what Level1's commanders bring, as the game's prefabs would hold them: each commander's HUD panel with
// its ammo and energy bars and picture, the anchors the panels go to, the energy specials and the buff effects, the
// personal weapon platform (CommanderTurret) with its camera, gun and aiming aids, and Beta's special structures: a mortar
// and a bombard with manually activated weapons, a repeater with a particle physics gun, and a harvester whose trigger
// pulses its weapon reactions and pulse handlers.
using System;
using System.Collections.Generic;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	static void CommanderParts(GameManager gm, GameObject hud, SentinelsLevel level, SharedLevelData shared)
	{
		gm.DefaultPopupTextPrefab = DamagePopupPrefab("PopupText");
		shared.TemporaryBuffs.StructureMoraleBoost = Prefab("MoraleBoostEffect");
		shared.TemporaryBuffs.StructureHaste = Prefab("HasteEffect");
		shared.TemporaryBuffs.PriorityTarget = Prefab("PriorityTargetEffect");
		foreach (GameObject effect in new[] { shared.TemporaryBuffs.StructureMoraleBoost, shared.TemporaryBuffs.StructureHaste, shared.TemporaryBuffs.PriorityTarget })
			Clips(effect, "Active");
		GameObject panel = CommanderPanelPrefab();
		TurretController turret = CommanderTurretPrefab();
		for (int i = 0; i < level.Commanders.Count; i++)
		{
			Make("CommanderPanelAnchor" + (i + 1), hud.transform).transform.localPosition = new Vector3(-5 + 4 * i, -4, 10);
			Commander commander = level.Commanders[i];
			commander.HUDPanelPrefab = panel;
			commander.CommanderTurret = turret;
			Commander.EnergySpecial special = commander.EnergySpecialAbility;
			special.DurrationPerEnergy = 0.2f;
			special.AllStructureBuff = new TemporaryBuff.Application
				{ BuffType = TemporaryBuff.EType.MoraleBoost, AdditionalBuffTypes = new List<TemporaryBuff.EType>(), ChooseMethod = TemporaryBuff.Application.EMethod.This };
		}
		// Alpha's special boosts the morale of every structure; Beta's, cheaper, boosts its own turrets and drops a strike on the
		// first target of each.
		Commander.EnergySpecial beta = level.Commanders[1].EnergySpecialAbility;
		beta.AllStructureBuffLimitToCommanderTowers = true;
		beta.EnergyCost = 25;
		beta.AllStructureProjectile = ShellPrefab("EnergyStrike", 30, 40, 2);
		beta.AllStructureProjectile.transform.localPosition = new Vector3(0, 0.5f, 0);
		GameObject range = level.Commanders[0].BuildableTurrets[0].GetComponent<TargetAquire>().TargetingRangeVisualizerPrefab;
		level.Commanders[1].BuildableStructures.AddRange(new[] { MortarPrefab(range, "Mortar", 6, ManuallyActivatedWeapon.EActivationMethod.DragDropLocation),
			MortarPrefab(range, "Bombard", 6.5f, ManuallyActivatedWeapon.EActivationMethod.RightClick), RepeaterPrefab(range), HarvesterPrefab(range) });
	}

	/// A commander's panel: a quad with a UIElement to hover and right-click, the ammo and energy bars and the picture.
	static GameObject CommanderPanelPrefab()
	{
		GameObject panel = Prefab("CommanderPanel", typeof(MeshFilter), typeof(MeshRenderer), typeof(Collider), typeof(UIElement));
		panel.GetComponent<MeshFilter>().sharedMesh = Quad("CommanderPanelQuad");
		panel.renderer.sharedMaterial = Mat("CommanderPanel");
		panel.transform.localScale = new Vector3(3.5f, 1.5f, 1);
		string[] parts = { "AmmoStatusBar", "EnergyStatusBar", "CommanderPic" };
		for (int i = 0; i < parts.Length; i++)
		{
			GameObject part = Make(parts[i], panel.transform, typeof(MeshFilter), typeof(MeshRenderer));
			part.GetComponent<MeshFilter>().sharedMesh = Quad(parts[i] + "Quad");
			part.renderer.sharedMaterial = Mat(parts[i]);
			part.transform.localPosition = i < 2 ? new Vector3(0.2f, 0.25f - 0.5f * i, -0.01f) : new Vector3(-0.3f, 0, -0.01f);
			part.transform.localScale = i < 2 ? new Vector3(0.55f, 0.3f, 1) : new Vector3(0.35f, 0.9f, 1);
			if (i < 2) part.AddComponent<GUINormalizedStatusBar>();
		}
		return panel;
	}

	/// A particle physics gun: magazine bullets a cycle, spread over its firing time, flying as particles whose world
	/// collisions (swept 0.4 wide) hit what they meet for 3 to 5 piercing damage.
	static ParticlePhysicsProjectileGun ParticleGun(GameObject go, int magazine)
	{
		ParticlePhysicsProjectileGun gun = go.GetComponent<ParticlePhysicsProjectileGun>() ?? go.AddComponent<ParticlePhysicsProjectileGun>();
		gun.WarmupTime = 0.1f;
		gun.FiringTime = 1;
		gun.CooldownTime = 0.5f;
		gun.BulletVelocityMultiplier = 3;
		gun.BulletAngleVariation = 0.5f;
		gun.ProjectilesAvailablePerCycle.ValueMax = magazine;
		gun.FiringEmitters = new ParticleEmitter[0];
		gun.BulletEmitter = Make("Bullets", go.transform, typeof(ParticleEmitter), typeof(RobsParticleAnimator)).GetComponent<ParticleEmitter>();
		gun.BulletHitSpawner = Make("BulletHits", go.transform, typeof(ParticleEmitter)).GetComponent<ParticleEmitter>();
		gun.BulletEmitter.emit = gun.BulletHitSpawner.emit = false;
		gun.BulletEmitter.transform.localPosition = new Vector3(0, 0, 0.5f);
		gun.BulletEmitter.GetComponent<RobsParticleAnimator>().CastSphereSize = 0.4f;
		Damage(go, 0, 0, 3, 5);
		WeaponClips(gun);
		return gun;
	}

	/// A shell that blasts the creeps within radius for impact damage.
	static WeaponProjectile ShellPrefab(string name, float impactMin, float impactMax, float radius)
	{
		GameObject shell = Prefab(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(Rigidbody), typeof(WeaponProjectile));
		shell.GetComponent<MeshFilter>().sharedMesh = Box(name + "Body", new Vector3(0.3f, 0.3f, 0.3f));
		shell.renderer.sharedMaterial = Mat(name);
		shell.rigidbody.useGravity = false;
		Damage(shell, impactMin, impactMax, 0, 0);
		WeaponProjectile p = shell.GetComponent<WeaponProjectile>();
		p.MinimumVelocity = 8;
		p.MaximumVelocity = 15;
		p.Acceleration = 20;
		p.LaunchVelocityMultiplierOfMaximimum = 1;
		p.MaxLifespan = 4;
		p.BlastRadius = radius;
		p.DetonationObjects = new[] { Prefab(name + "Blast", typeof(DetonatorComponent)) };
		return p;
	}

	/// The personal weapon platform: a camera on a base that the mouse axes turn, a particle gun beside it fired by the
	/// left button, a laser sight that locks onto the creep in the view's centre and a whack-a-mole meter on each creep in
	/// range.
	static TurretController CommanderTurretPrefab()
	{
		GameObject go = Prefab("CommanderTurret", typeof(TurretController), typeof(TargetAquireLaserSight), typeof(ObjectInfo));
		go.GetComponent<ObjectInfo>().Name = new Translator.Translation("Weapon Platform");
		GameObject pivot = Make("TurretCameraBase", go.transform, typeof(TargetAquireWhackAMoleStyle));
		GameObject cam = Make("TurretCamera", pivot.transform, typeof(Camera), typeof(AudioListener));
		cam.tag = "MainCamera";
		cam.camera.enabled = false;
		cam.GetComponent<AudioListener>().enabled = false;
		Clips(cam, "MainCameraReportAnimation");
		// The entry clip holds its end, which ends the slow motion of entering the turret.
		cam.animation.AddClip(new AnimationClip { name = "MainCameraEnterCommanderTurret", length = 0.5f, wrapMode = WrapMode.ClampForever }, "MainCameraEnterCommanderTurret");
		GameObject node = Make("TurretGunNode", pivot.transform);
		node.transform.localPosition = new Vector3(0, -0.3f, 0.5f);
		TurretController turret = go.GetComponent<TurretController>();
		turret.CameraBaseToMove = pivot;
		turret.ActivateSound = new AudioClip { name = "TurretActivate", length = 1 };
		turret.LeftMouseWeapon.SpawnNodes = new[] { node };
		ParticlePhysicsProjectileGun gun = ParticleGun(Prefab("CommanderGun"), 20);
		gun.ProjectileResourceCost = 1;
		gun.AutoPointZToTargetSpeed = 0;
		turret.LeftMouseWeapon.Wepon = gun;

		GameObject meter = Prefab("TargetLockQualityMeter", typeof(MeshFilter), typeof(MeshRenderer));
		meter.GetComponent<MeshFilter>().sharedMesh = Quad("TargetLockQualityQuad");
		meter.renderer.sharedMaterial = Mat("TargetLockQuality");
		Clips(meter, "TargetLockQualityAnimation");
		TargetAquireLaserSight sight = go.GetComponent<TargetAquireLaserSight>();
		sight.TargetQualityHUDPrefab = meter;
		sight.StretchedLaserSightPrefab = Prefab("LaserSight", typeof(MeshFilter), typeof(MeshRenderer));
		sight.StretchedLaserSightPrefab.GetComponent<MeshFilter>().sharedMesh = Box("LaserSightBeam", new Vector3(0.02f, 0.02f, 1));
		sight.StretchedLaserSightPrefab.renderer.sharedMaterial = LitMat("LaserSight");
		sight.TargetLockQualitySpeedMultiplier = 0.5f;
		sight.TargetRayRadius = 0.5f;
		pivot.GetComponent<TargetAquireWhackAMoleStyle>().TargetQualityHUDPrefab = meter;
		go.transform.localPosition = new Vector3(0, 2.5f, 0);
		return turret;
	}

	/// A mortar: its weapon charges for three seconds, then a left-button drag from the mortar sets where its shell flies
	/// and blasts; the bombard's fires where it faces on a right click over it.
	static Structure MortarPrefab(GameObject range, string name, float sortValue, ManuallyActivatedWeapon.EActivationMethod method)
	{
		Structure mortar = StructurePrefab(name, name, 80, sortValue, 1, 1, range, typeof(ManuallyActivatedWeapon));
		ManuallyActivatedWeapon gun = (ManuallyActivatedWeapon)mortar.GetComponent<Sentry>().Weapons[0];
		gun.ChargeTime.ValueMax = 3;
		gun.FiringTime = gun.CooldownTime = 0;
		gun.ActivationMethod = method;
		gun.ChargedEffect = new InternalAnimatedActivationEffect { EffectPrefab = Prefab(name + "Charged") };
		gun.ChargingEffect = new InternalAnimatedActivationEffect { EffectPrefab = Prefab(name + "Charging") };
		Clips(gun.ChargedEffect.EffectPrefab, "Active");
		Clips(gun.ChargingEffect.EffectPrefab, "Normalized");
		gun.DragDropTargetPrefab = Prefab(name + "Target");
		gun.ProjectilePrefab = ShellPrefab(name + "Shell", 40, 50, 3);
		Damage(gun.gameObject, 0, 0, 0, 0);
		WeaponClips(gun);
		return mortar;
	}

	/// A repeater: a sentry whose particle gun fires ten bullets a cycle at its target.
	static Structure RepeaterPrefab(GameObject range)
	{
		Structure repeater = StructurePrefab("Repeater", "Repeater", 90, 7, 1, 1, range, typeof(ParticlePhysicsProjectileGun));
		ParticleGun(repeater.GetComponent<Sentry>().Weapons[0].gameObject, 10);
		return repeater;
	}

	/// A harvester: a light gatling whose weapon trigger pulses three reactions: the first fires a five-bullet particle gun
	/// at the end of each rapid fire cycle and at each kill, pulsing nothing; the second pulses GatherMoneyFromTarget at
	/// the end of each cycle whose target stands, the third GatherShieldPowerFromTarget at each kill; the pulse handlers on
	/// the harvester take them.
	static Structure HarvesterPrefab(GameObject range)
	{
		Structure harvester = StructurePrefab("Harvester", "Harvester", 110, 8, 1, 1, range, typeof(RapidFireGun));
		RapidFireGun gatling = (RapidFireGun)harvester.GetComponent<Sentry>().Weapons[0];
		gatling.FiringTime = gatling.CooldownTime = 0.5f;
		gatling.ReloadAtStartup = true;
		gatling.ProjectilesAvailablePerCycle.ValueMax = 5;
		gatling.BulletEmitter = Make("Bullets", gatling.transform, typeof(ParticleEmitter)).GetComponent<ParticleEmitter>();
		Damage(gatling.gameObject, 0, 0, 0.1f, 0.2f);
		WeaponClips(gatling);
		GameObject go = harvester.gameObject;
		GameObject extra = Make("ReactionGun", go.transform);
		extra.transform.localPosition = new Vector3(0, 1.2f, 0);
		ParticlePhysicsProjectileGun reactionGun = ParticleGun(extra, 5);
		List<Component> pulsed = new List<Component>();
		foreach (string pulse in new[] { null, "GatherMoneyFromTarget", "GatherShieldPowerFromTarget" })
		{
			WeaponReaction reaction = go.AddComponent<WeaponReaction>();
			reaction.PulseOnActivation.PulseName = pulse;
			reaction.TargetRequirementForActivation = WeaponReaction.ETargetRequirementForActivation.RequireTarget;
			Field(reaction.PulseOnActivation.ToPulse, "_Gatherer", pulse == null ? new GameObjectGatherer { GatherMethod = GameObjectGatherer.EGatherMethod.None, IncludeSelf = false } : new GameObjectGatherer());
			reaction.ActivateOnWeaponRapidFireCycleComplete = pulse != "GatherShieldPowerFromTarget";
			reaction.ActivateOnWeaponKill = pulse != "GatherMoneyFromTarget";
			if (pulse == null) reaction.WeaponsToFire.Add(reactionGun);
			pulsed.Add(reaction);
		}
		Field(go.AddComponent<WeaponTrigger>(), "_PulseObjects", pulsed);
		go.AddComponent<SpecialtyPulseHandlers>().NormalizedEffectRadom = 0;
		return harvester;
	}
}
