// The host's part: what the Level1 waves spawn: a ground path and an air path with their nodes, the unit formation
// prefab, ground and air creep prefabs of each size with their health indicator, and each spawner's PathWave.
using System;
using System.Collections.Generic;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	/// A path through the given points, its nodes as children; its length is measured as the editor saved it.
	static Path PathThrough(string name, params Vector3[] points)
	{
		Path path = Make(name, null, typeof(Path)).GetComponent<Path>();
		for (int i = 0; i < points.Length; i++)
		{
			GameObject node = Make("PathNode" + (i + 1), path.transform, typeof(PathNode));
			node.transform.position = points[i];
			path.Nodes.Add(node.GetComponent<PathNode>());
		}
		path.GetPositionAtTime(0);
		return path;
	}

	/// A formation of three nodes in a wedge, moved along its path by a PathFollower.
	static UnitFormation FormationPrefab()
	{
		GameObject go = Prefab("WedgeFormation", typeof(UnitFormation), typeof(PathFollower), typeof(ObjectInfo));
		PathFollower follower = go.GetComponent<PathFollower>();
		follower.PathTraverseSpeed = 4;
		follower.PhysicalLength = 4;
		Vector3[] offsets = { new Vector3(0, 0, 1.5f), new Vector3(-1.5f, 0, -1), new Vector3(1.5f, 0, -1) };
		for (int i = 0; i < offsets.Length; i++)
			Make("Node" + (i + 1), go.transform).transform.localPosition = offsets[i];
		go.GetComponent<ObjectInfo>().Name = new Translator.Translation("Wedge");
		go.GetComponent<ObjectInfo>()._Icon = Blank("WedgeIcon");
		return go.GetComponent<UnitFormation>();
	}

	/// The health bar shown over each creep: a bar named Health under an indicator whose clip plays when the creep dies.
	static GameObject HealthIndicatorPrefab()
	{
		GameObject indicator = Prefab("CreepHealthIndicator");
		Clips(indicator, "Die");
		indicator.animation.clip = indicator.animation.GetClip("Die");
		GameObject bar = Make("HealthBar", indicator.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(GUINormalizedStatusBar));
		bar.transform.localPosition = new Vector3(0, 1.5f, 0);
		bar.GetComponent<MeshFilter>().sharedMesh = Quad("HealthBarQuad");
		bar.renderer.sharedMaterial = Mat("HealthBar");
		return indicator;
	}

	/// The number that pops up over a hit creep, with the clip that shows it.
	static GameObject DamagePopupPrefab(string name)
	{
		GameObject popup = PopupTextPrefab(name);
		Clips(popup, "PopupTextShow");
		return popup;
	}

	/// The impact damage popup: its text on a child of its own, so impact damage (a blast, a body's crash) reads apart from the rest.
	static GameObject ImpactPopupPrefab()
	{
		GameObject popup = Prefab("PopupTextImpactDamage");
		Clips(popup, "PopupTextShow");
		PopupTextPrefab("ImpactDamageText").transform.parent = popup.transform;
		return popup;
	}

	/// A creep prefab of one size and type: body, collider, rigidbody driven by a physics mover to its formation node.
	static ObjectInfo CreepPrefab(string name, EUnitType type, EUnitSize size, EUnitSpeed speed, float health)
	{
		GameObject go = Prefab(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(Collider), typeof(Rigidbody), typeof(Creep), typeof(Target),
			typeof(PhysicsMover), typeof(UnitFormationFollower), typeof(DamageModelComponent), typeof(ObjectInfo));
		float s = Creep.GenericScale(size);
		go.transform.localScale = new Vector3(s, s, s);
		go.GetComponent<MeshFilter>().sharedMesh = Box(name + "Body", new Vector3(0.8f, 0.6f, 1));
		go.renderer.sharedMaterial = LitMat(name);
		go.rigidbody.useGravity = false;
		go.rigidbody.drag = 0.5f;
		Creep creep = go.GetComponent<Creep>();
		creep.Type = type;
		creep.Size = size;
		creep.Speed = speed;
		creep.OffsetAboveFollowNode = 0.3f;
		Field(go.GetComponent<DamageModelComponent>(), "Model", new DamageModel { MaximumCumulativeDamage = health });
		ObjectInfo info = go.GetComponent<ObjectInfo>();
		info._Icon = Blank(name + "Icon");
		info.Name = new Translator.Translation(name);
		return info;
	}

	static UnitSizeSpawnPack CreepPack(string kind, EUnitType type, EUnitSpeed speed)
	{
		return new UnitSizeSpawnPack
		{
			Small = CreepPrefab(kind + "Small", type, EUnitSize.Small, speed, 40),
			Medium = CreepPrefab(kind + "Medium", type, EUnitSize.Medium, speed, 40),
			Large = CreepPrefab(kind + "Large", type, EUnitSize.Large, speed, 40),
			Boss = CreepPrefab(kind + "Boss", type, EUnitSize.Boss, speed, 40),
		};
	}

	/// A wave of one block that starts at once, one formation of each size given.
	static PathWave PathWaveOf(UnitFormation formation, params EUnitSize[] sizes)
	{
		PathWave wave = ScriptableObject.CreateInstance<PathWave>();
		wave.name = formation.name + " " + string.Join(" ", sizes);
		PathWave.FormationsBlock block = new PathWave.FormationsBlock { DelayBeforeSpawn = 0 };
		foreach (EUnitSize size in sizes)
			block.Formations.Add(new PathWave.FormationsBlock.FormationInfo { Formation = formation, Size = size });
		wave.FormationBlocksInWave.Add(block);
		return wave;
	}

	/// A spawner on a path, with one spawner wave per manager wave holding the PathWave for it.
	static PathWavesManager.Spawner SpawnerOf(Path path, EUnitType type, EUnitSpeed speed, float offset, params PathWave[] waves)
	{
		List<PathWavesManager.Spawner.Wave> spawnerWaves = new List<PathWavesManager.Spawner.Wave>();
		foreach (PathWave pathWave in waves)
		{
			PathWavesManager.Spawner.Wave wave = new PathWavesManager.Spawner.Wave();
			Field(wave, "_PathWave", pathWave);
			spawnerWaves.Add(wave);
		}
		PathWavesManager.Spawner spawner = new PathWavesManager.Spawner { PathToSpawnFormations = path, SpawnClass = type, SpeedClass = speed, OffsetAbovePath = offset };
		spawner.Waves = spawnerWaves;
		return spawner;
	}

	/// The creeps of the three waves: ground creeps at normal speed along the near side of the foundation, air creeps
	/// fast along the far side; each wave brings bigger ones.
	static List<PathWavesManager.Spawner> WaveSpawners(PathWavesManager manager, SharedLevelData shared)
	{
		shared.HUDElements.BasicCreepHealthIndicator = HealthIndicatorPrefab();
		shared.CreepStuff.StandardAnimations = new AnimationClip[0];
		shared.PopupText.PopupTextStandardDamge = DamagePopupPrefab("PopupTextDamage");
		shared.PopupText.PopupTextImpactDamge = ImpactPopupPrefab();
		manager.DefaultGroundEnemies = CreepPack("Crawler", EUnitType.Ground, EUnitSpeed.Normal);
		manager.DefaultAirEnemies = CreepPack("Flyer", EUnitType.Air, EUnitSpeed.Fast);
		UnitFormation wedge = FormationPrefab();
		Path ground = PathThrough("GroundPath", new Vector3(-16, 0, -6), new Vector3(-6, 0, -6), new Vector3(6, 0, -6), new Vector3(16, 0, -6));
		// A node placed beside the ground path, not on it: the path's editor adds it.
		Make("GroundPathDetour", null, typeof(PathNode)).transform.position = new Vector3(11, 0, -10);
		Path air = PathThrough("AirPath", new Vector3(-16, 0, 7), new Vector3(-5, 0, 7), new Vector3(5, 0, 7), new Vector3(16, 0, 7));
		return new List<PathWavesManager.Spawner>
		{
			SpawnerOf(ground, EUnitType.Ground, EUnitSpeed.Normal, 0,
				PathWaveOf(wedge, EUnitSize.Small, EUnitSize.Small), PathWaveOf(wedge, EUnitSize.Medium, EUnitSize.Medium), PathWaveOf(wedge, EUnitSize.Large, EUnitSize.Boss)),
			SpawnerOf(air, EUnitType.Air, EUnitSpeed.Fast, 3,
				PathWaveOf(wedge, EUnitSize.Small), PathWaveOf(wedge, EUnitSize.Medium), PathWaveOf(wedge, EUnitSize.Large)),
		};
	}
}
