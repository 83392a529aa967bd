// The host's part: prefabs and objects of the Level1 scene: the foundation, structures, commanders and radial menu blades.
using System;
using System.Collections.Generic;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	/// A unit quad in the XY plane, centred on the origin, facing -Z (the top-surface tile and the blade face).
	static Mesh Quad(string name)
	{
		Mesh m = new Mesh { name = name };
		m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
		m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
		m.RecalculateNormals();
		m.RecalculateBounds();
		return m;
	}

	/// A box standing on the origin: size.x by size.z on the ground, size.y high (a structure's body and collider).
	static Mesh Box(string name, Vector3 size)
	{
		Mesh m = new Mesh { name = name };
		List<Vector3> v = new List<Vector3>();
		for (int i = 0; i < 8; i++) v.Add(new Vector3(((i & 1) - 0.5f) * size.x, (i >> 1 & 1) * size.y, ((i >> 2 & 1) - 0.5f) * size.z));
		m.vertices = v.ToArray();
		m.uv = new Vector2[8];
		m.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
		m.RecalculateNormals();
		m.RecalculateBounds();
		return m;
	}

	static Material Mat(string name, Texture texture = null)
	{
		Material m = new Material(Shader.Find("Diffuse")) { name = name };
		if (texture) m.mainTexture = texture;
		return m;
	}

	/// A material the LandaVel light targets write the lights around its object into.
	static Material LitMat(string name)
	{
		Material m = Mat(name);
		m.shader = Shader.Find("LandaVel/Single Pass Lighting");
		return m;
	}

	/// A layout grid as the scene data holds it: sizeX by sizeY cells, every cell the solid base block (index 1).
	static LayoutSurfaceDataContainer Grid(int sizeX, int sizeY)
	{
		Byte2DArray blocks = new Byte2DArray();
		Field(blocks, "_SizeX", sizeX);
		Field(blocks, "_SizeY", sizeY);
		blocks._Items = new byte[sizeX * sizeY];
		for (int i = 0; i < blocks._Items.Length; i++) blocks._Items[i] = 1;
		LayoutSurfaceDataContainer grid = new LayoutSurfaceDataContainer();
		Field(grid, "BlockIndiciesArray", blocks);
		return grid;
	}

	/// A blade of the radial menu: a UIElement with a collider on its face, a quad standing out above the blade's pivot,
	/// so the rotation each blade gets fans the blades around the menu centre; the face's texture named "_IconToReplace_"
	/// takes the icon of the object the blade offers.
	static GameObject RadialBladePrefab()
	{
		GameObject blade = Prefab("RadialMenuBlade", typeof(MeshFilter), typeof(MeshRenderer), typeof(Collider), typeof(UIElement));
		Mesh face = Quad("RadialMenuBladeFace");
		Vector3[] v = face.vertices;
		for (int i = 0; i < v.Length; i++) v[i] = new Vector3(v[i].x * 1.5f, v[i].y * 1.5f + 2.5f, 0);
		face.vertices = v;
		face.RecalculateBounds();
		blade.GetComponent<MeshFilter>().sharedMesh = face;
		blade.renderer.sharedMaterial = Mat("RadialMenuBlade", Blank("_IconToReplace_Blade"));
		Clips(blade, "MouseInside");
		return blade;
	}

	/// A build tool of the build bar (the handler tells Upgrade and Sell apart by the name's start).
	static ObjectInfo ToolPrefab(string name, string title)
	{
		ObjectInfo info = Prefab(name, typeof(ObjectInfo)).GetComponent<ObjectInfo>();
		info._Icon = Blank(name + "Icon");
		info.Name = new Translator.Translation(title);
		info.Description = new Translator.Translation(title + " the structures you click on.");
		return info;
	}

	/// The range ring a sentry shows while placed or hovered: clips Build, Hover and GoIdle.
	static GameObject RangeVisualizerPrefab()
	{
		GameObject ring = Prefab("TargetingRange", typeof(MeshFilter), typeof(MeshRenderer));
		ring.GetComponent<MeshFilter>().sharedMesh = Quad("RangeQuad");
		ring.renderer.sharedMaterial = Mat("TargetingRange");
		Clips(ring, "Build", "Hover", "GoIdle");
		return ring;
	}

	/// A structure prefab: its layout of sizeX by sizeY solid cells, price, icon and name, a body with a collider, and a
	/// sentry with a targeting range and one weapon (a plain Weapon unless another type is given) on a child.
	static Structure StructurePrefab(string name, string title, int price, float sortValue, int sizeX, int sizeY, GameObject range, Type weapon = null)
	{
		GameObject go = Prefab(name, typeof(Structure), typeof(LayoutSurface), typeof(ObjectInfo), typeof(Sentry), typeof(TargetAquire),
			typeof(MeshFilter), typeof(MeshRenderer), typeof(Collider));
		Structure structure = go.GetComponent<Structure>();
		Field(structure.CurrentUpgradeInfo, "_InitialPurchasePrice", price);
		structure.CurrentUpgradeInfo.BaseUpgradeCost = price;
		Field(go.GetComponent<LayoutSurface>(), "_LayoutData", Grid(sizeX, sizeY));
		ObjectInfo info = go.GetComponent<ObjectInfo>();
		info._Icon = Blank(name + "Icon");
		info.Name = new Translator.Translation(title);
		info.Description = new Translator.Translation("A " + title.ToLowerInvariant() + ".");
		info.SortValue = sortValue;
		go.GetComponent<MeshFilter>().sharedMesh = Box(name + "Body", new Vector3(sizeX * 0.8f, 1, sizeY * 0.8f));
		go.renderer.sharedMaterial = Mat(name);
		go.GetComponent<TargetAquire>().TargetingRangeVisualizerPrefab = range;
		GameObject gun = Make("Gun", go.transform, weapon ?? typeof(Weapon));
		gun.transform.localPosition = new Vector3(0, 1, 0);
		go.GetComponent<Sentry>().Weapons = new[] { gun.GetComponent<Weapon>() };
		return structure;
	}

	static Commander CommanderPrefab(string name, string title, List<Structure> turrets, List<Structure> structures, List<Structure> microStructures)
	{
		GameObject go = Prefab(name, typeof(Commander), typeof(ObjectInfo));
		Commander commander = go.GetComponent<Commander>();
		commander.Photo = Blank(name + "Photo");
		commander.Photo2x1Small = Blank(name + "PhotoSmall");
		commander.BuildableTurrets = turrets;
		commander.BuildableStructures = structures;
		commander.BuildableMicroStructures = microStructures;
		// Arrives with the first wave; the personal weapon platform (CommanderTurret) comes a wave later.
		commander.Availability.BaseWave = 1;
		commander.Availability.CommanderTurretWaveOffset = 1;
		ObjectInfo info = go.GetComponent<ObjectInfo>();
		info._Icon = commander.Photo;
		info.Name = new Translator.Translation(title);
		info.Description = new Translator.Translation("Commander " + title + ".");
		return commander;
	}

	/// The two commanders and the structures they bring: Alpha a turret, a wall block too dear for the starting money
	/// and a meteor mine (a micro structure); Beta a turret and a micro beacon.
	static List<Commander> CommanderPrefabs()
	{
		GameObject range = RangeVisualizerPrefab();
		Structure gatling = StructurePrefab("GatlingTurret", "Gatling Turret", 100, 1, 1, 1, range, typeof(RapidFireGun));
		GatlingGun(gatling);
		Structure bastion = StructurePrefab("Bastion", "Bastion", 300, 3, 2, 1, range);
		Structure mine = StructurePrefab("MeteorMine", "Meteor Mine", 25, 4, 1, 1, range);
		Structure cannon = StructurePrefab("CannonTurret", "Cannon Turret", 150, 2, 1, 1, range, typeof(ProjectileLauncherWeapon));
		CannonLauncher(cannon);
		Structure beacon = StructurePrefab("MicroBeacon", "Micro Beacon", 40, 5, 1, 1, range);
		return new List<Commander>
		{
			CommanderPrefab("CommanderAlpha", "Alpha", new List<Structure> { gatling }, new List<Structure> { bastion }, new List<Structure> { mine }),
			CommanderPrefab("CommanderBeta", "Beta", new List<Structure> { cannon }, new List<Structure>(), new List<Structure> { beacon }),
		};
	}

	/// A foundation of sizeX by sizeY solid cells centred on position: its layout, the constructor that lays one top-surface
	/// tile per cell into its mesh, and a mesh collider on that mesh. The mesh is built here as the editor's Rebuild would
	/// have saved it with the scene.
	static void Foundation(string name, Vector3 position, int sizeX, int sizeY)
	{
		GameObject go = Make(name, null, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider), typeof(LayoutSurface), typeof(LayoutSurfaceConstructor), typeof(Foundation));
		go.transform.position = position;
		LayoutSurface surface = go.GetComponent<LayoutSurface>();
		Field(surface, "_LayoutData", Grid(sizeX, sizeY));
		ConstructionStyle style = ScriptableObject.CreateInstance<ConstructionStyle>();
		style.name = name + "Style";
		style.TopSurfaceMesh = Quad("FoundationTile");
		style.WallSurfaceMesh = Quad("FoundationWall");
		style.TopSurfaceMaterial = Mat("FoundationTop");
		style.LargeWallSurface.Mesh = style.WallSurfaceMesh;
		style.CustomSpans = new List<ConstructionStyle.CustomSpan>();
		LayoutSurfaceConstructor constructor = go.GetComponent<LayoutSurfaceConstructor>();
		constructor.Style = style;
		constructor._TopSurface = surface;
		constructor.MeshToBuildTo = go.GetComponent<MeshFilter>();
		constructor.Rebuild();
	}
}
