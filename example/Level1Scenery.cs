// The host's part: the scenery of the Level1 scene: the road bent along its path, the foundation's walls, colour
// correction, the lights and a lit monument, the main camera's transparency and glow cameras, the HUD camera's aspect
// scaling, and the meshes and instances that switch with the global quality.
using System.Collections.Generic;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	/// A mesh from its vertices, uvs and the triangles of each submesh, with normals, tangents along x and bounds.
	static Mesh Shape(string name, Vector3[] vertices, Vector2[] uv, params int[][] submeshes)
	{
		Mesh m = new Mesh { name = name };
		m.vertices = vertices;
		m.uv = uv;
		m.subMeshCount = submeshes.Length;
		for (int i = 0; i < submeshes.Length; i++) m.SetTriangles(submeshes[i], i);
		m.RecalculateNormals();
		Vector4[] tangents = new Vector4[vertices.Length];
		for (int i = 0; i < tangents.Length; i++) tangents[i] = new Vector4(1, 0, 0, 1);
		m.tangents = tangents;
		m.RecalculateBounds();
		return m;
	}

	/// The style the scenery's constructors build from: a road section two units wide spanning z -0.5 to 0.5; a wall
	/// frame and inner panel laid out in the 0..3 bands the wall stretches (submesh 0 the frame, 1 the panel, uv2.x above
	/// 1.5 marking the panel); a corner span column in the 0..3 bands along z.
	static ConstructionStyle SceneryStyle()
	{
		ConstructionStyle style = ScriptableObject.CreateInstance<ConstructionStyle>();
		style.name = "SceneryStyle";
		style.SkywayPath.Mesh = Shape("RoadSection", new[] { new Vector3(-1, 0, -0.5f), new Vector3(1, 0, -0.5f), new Vector3(1, 0, 0.5f), new Vector3(-1, 0, 0.5f) },
			new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) }, new[] { 0, 3, 2, 0, 2, 1 });
		style.SkywayPath.Materials = new[] { Mat("Road") };
		Mesh wall = Shape("WallFrame", new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 3, 0), new Vector3(0, 3, 0),
			new Vector3(1, 1, -0.05f), new Vector3(2, 1, -0.05f), new Vector3(2, 2, -0.05f), new Vector3(1, 2, -0.05f) },
			new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
			new[] { 0, 2, 1, 0, 3, 2 }, new[] { 4, 6, 5, 4, 7, 6 });
		wall.uv2 = new[] { new Vector2(0.1f, 0.1f), new Vector2(0.1f, 0.1f), new Vector2(0.1f, 0.1f), new Vector2(0.1f, 0.1f), new Vector2(2, 0), new Vector2(2, 0), new Vector2(2, 0), new Vector2(2, 0) };
		style.LargeWallSurface.Mesh = wall;
		style.LargeWallSurface.FrameOuterMaterial = Mat("WallFrame");
		style.LargeWallSurface.FrameInnerMaterial = Mat("WallPanel");
		style.WallSurfaceMesh = Quad("WallTile");
		List<Vector3> column = new List<Vector3>();
		List<Vector2> columnUV = new List<Vector2>();
		for (int z = 0; z <= 3; z++)
		{
			column.Add(new Vector3(-0.5f, 0, z)); column.Add(new Vector3(0.5f, 0, z));
			columnUV.Add(new Vector2(0, z / 3f)); columnUV.Add(new Vector2(1, z / 3f));
		}
		style.OuterWallCornerSpan.Mesh = Shape("CornerColumn", column.ToArray(), columnUV.ToArray(), new[] { 0, 2, 3, 0, 3, 1, 2, 4, 5, 2, 5, 3, 4, 6, 7, 4, 7, 5 });
		style.OuterWallCornerSpan.XYScale = 0.2f;
		style.CustomSpans = new List<ConstructionStyle.CustomSpan>();
		return style;
	}

	static ColorCorrectionMatrixHandler Correction(GameObject go, string componentName)
	{
		ColorCorrectionMatrixHandler handler = go.AddComponent<ColorCorrectionMatrixHandler>();
		handler._ComponentName = componentName;
		return handler;
	}

	/// A light with the LandaVel light that registers it for the light targets.
	static void LandaVelLamp(string name, LightType type, Vector3 position, Quaternion rotation, Color color, float intensity, bool isStatic)
	{
		GameObject go = Make(name, null, typeof(Light));
		go.transform.position = position;
		go.transform.rotation = rotation;
		go.light.type = type;
		go.light.color = color;
		go.light.intensity = intensity;
		go.AddComponent<LandaVelLight>().IsStatic = isStatic;
	}

	static void Level1Scenery()
	{
		ConstructionStyle style = SceneryStyle();
		GameObject scenery = Make("Scenery", null, typeof(ColorCorrectionManager));
		ColorCorrectionManager manager = scenery.GetComponent<ColorCorrectionManager>();
		manager.ManagedComponentName = "Scenery";
		manager._Saturation = 0.5f;
		manager._ContrastShift = 0.2f;

		// The road the ground creeps walk, bent along their path by its constructor, built here as the editor's Rebuild would
		// have saved it with the scene.
		Path path = GameObject.Find("GroundPath").GetComponent<Path>();
		GameObject road = Make("Road", scenery.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(PathConstructor));
		road.renderer.sharedMaterial = style.SkywayPath.Materials[0];
		PathConstructor roadConstructor = road.GetComponent<PathConstructor>();
		roadConstructor.ConstructionPath = path;
		roadConstructor.Style = style;
		roadConstructor.MeshToBuildTo = road.GetComponent<MeshFilter>();
		roadConstructor.Rebuild();
		Correction(road, "Scenery");

		// The ground the foundation's walls stand on, a floor below its top and the road: its collider takes the mouse ray
		// off the foundation, and the bodies of creeps fall on it.
		GameObject ground = Make("Ground", scenery.transform, typeof(MeshCollider));
		ground.transform.position = new Vector3(0, -2, 0);
		ground.GetComponent<MeshCollider>().sharedMesh = Box("GroundBody", new Vector3(40, 1, 40));

		// A rock under the scenery with a handler of its own name: not managed, it writes its own matrix.
		GameObject rock = Make("Rock", scenery.transform, typeof(MeshFilter), typeof(MeshRenderer));
		rock.transform.position = new Vector3(8, 0, 6);
		rock.GetComponent<MeshFilter>().sharedMesh = Box("RockBody", new Vector3(1.5f, 1, 1.5f));
		rock.renderer.sharedMaterial = Mat("Rock");
		Correction(rock, "Rock")._AddColor = new Color(0.2f, 0.1f, 0, 1);

		// The foundation's walls: a dynamic stack constructor on the foundation's layout, one floor below its top; it builds on
		// its first frame and again when the layout changes.
		GameObject foundation = GameObject.Find("Foundation");
		GameObject walls = Make("FoundationWalls", foundation.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(StackConstructor));
		walls.transform.localPosition = Vector3.zero;
		StackConstructor stack = walls.GetComponent<StackConstructor>();
		stack.Floors = 1;
		stack.Style = style;
		stack._TopSurface = foundation.GetComponent<LayoutSurface>();
		stack.MeshToBuildTo = walls.GetComponent<MeshFilter>();
		stack.IsDynamic = true;

		LandaVelLamp("Sun", LightType.Directional, new Vector3(0, 30, 0), Quaternion.Euler(50, -30, 0), new Color(1, 0.95f, 0.8f), 0.8f, true);
		LandaVelLamp("StreetLamp", LightType.Point, new Vector3(-6, 3, 6), Quaternion.identity, new Color(1, 0.6f, 0.2f), 1.5f, false);
		LandaVelLamp("BeaconLamp", LightType.Point, new Vector3(-9, 1, 6), Quaternion.identity, new Color(0.2f, 0.4f, 1), 1, false);
		LandaVelLamp("RoadLamp", LightType.Point, new Vector3(0, 2, -8), Quaternion.identity, new Color(1, 0.9f, 0.6f), 1, false);

		// A monument lit by the lamps through its single pass lighting material, switching its mesh with the quality.
		GameObject monument = Make("Monument", null, typeof(SkinnedMeshRenderer), typeof(LODMeshSwitcher), typeof(LandaVelLightTarget));
		monument.transform.position = new Vector3(-7, 0, 6);
		monument.renderer.sharedMaterial = new Material(Shader.Find("LandaVel/Statue Single Pass Lighting")) { name = "Monument" };
		LODMeshSwitcher.LODMesh[] lods = new LODMeshSwitcher.LODMesh[3];
		string[] levels = { "High", "Medium", "Low" };
		float[] qualities = { 0.9f, 0.5f, 0.2f };
		for (int i = 0; i < 3; i++)
			lods[i] = new LODMeshSwitcher.LODMesh { QualityLevel = qualities[i], Mesh = Box("Monument" + levels[i], new Vector3(1, 3 - i, 1)) };
		monument.GetComponent<LODMeshSwitcher>().Objects = lods;
		monument.GetComponent<SkinnedMeshRenderer>().sharedMesh = lods[0].Mesh;

		// A swaying tree whose instance switches with the quality, carrying the playing clip over; the scene holds the
		// switcher and asks for its first instance.
		LODObjectSwitcher tree = new LODObjectSwitcher { Objects = new LODObjectSwitcher.LODObject[3] };
		for (int i = 0; i < 3; i++)
		{
			GameObject prefab = Prefab("Tree" + levels[i], typeof(MeshFilter), typeof(MeshRenderer));
			prefab.transform.position = new Vector3(9, 0, -3);
			prefab.GetComponent<MeshFilter>().sharedMesh = Box("Tree" + levels[i] + "Body", new Vector3(1, 4 - i, 1));
			Clips(prefab, "Sway");
			tree.Objects[i] = new LODObjectSwitcher.LODObject { QualityLevel = qualities[i], Object = prefab };
		}
		Debug.Log("Tree instance " + tree.CurrentObjectInstance.name);

		// The main camera splits into a geometry and a transparency camera; its glow camera follows it and renders after each
		// edge pass.
		Camera.main.gameObject.AddComponent<RobsEdgeDetectEffectNormals>();
		LandavelCamera landavel = Camera.main.gameObject.AddComponent<LandavelCamera>();
		landavel.SetupForwardRendererTransparencyHack = true;
		GameObject glow = Make("GlowCamera", Camera.main.transform, typeof(Camera), typeof(GlowCamera));
		glow.transform.localPosition = Vector3.zero;
		glow.transform.localRotation = Quaternion.identity;
		glow.camera.cullingMask = 1 << LayerMask.NameToLayer("Glow");
		glow.camera.clearFlags = CameraClearFlags.SolidColor;
		glow.camera.fieldOfView = 30;
		glow.camera.enabled = false;

		GameObject.Find("HUDCamera").AddComponent<GUICamera>();
	}
}
