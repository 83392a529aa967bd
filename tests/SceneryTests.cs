using LandaVel;
using UnityEngine;
using Xunit;

/// The scene components of Level1: constructors and their paths, colour correction, LandaVel lighting, cameras, LOD
/// switchers, movers and animation managers, and the helpers they rest on: gathering objects, moving them over time and
/// replacing prefabs with instances.
[Collection("Frames in process")]
public class SceneryTests
{
	const string ToLevel1 = "frames 3;click BuildPhaseButton;frames 5;";

	/// A path through the given points, its nodes as children.
	static Path PathThrough(params Vector3[] points)
	{
		Path path = new GameObject("TestPath", typeof(Path)).GetComponent<Path>();
		foreach (Vector3 p in points)
		{
			GameObject node = new GameObject("Node", typeof(PathNode));
			node.transform.position = p;
			node.transform.parent = path.transform;
			path.Nodes.Add(node.GetComponent<PathNode>());
		}
		return path;
	}

	[Fact]
	public void ConstructorsBendTheRoadAlongItsPathBuildTheWallsAndTheDynamicOneRebuildsOnALayoutChange()
	{
		string output = Host.Run(ToLevel1 + "mesh Road;mesh FoundationWalls;layout Foundation 0 0 0;mesh FoundationWalls;mesh Foundation;quit");
		// A section of the four-vertex road for each unit of the ground path the creeps walk: 32 and a sliver, so 33.
		Assert.Contains("mesh Road: Consted on Road, 132 vertices, 66 triangles in 1 submeshes, size (33.299, 0.099, 2.099)\n", output);
		// A wall on each of the 8 by 8 foundation's four sides, a unit high, and a column at each outer corner.
		Assert.Contains("mesh FoundationWalls: Consted on FoundationWalls, 64 vertices, 40 triangles in 2 submeshes, size (8.2, 1, 8.2)\n", output);
		// Emptying the corner cell gives the walls around it; the non-dynamic foundation keeps its tiles.
		Assert.Contains("mesh FoundationWalls: Consted on FoundationWalls, 88 vertices, 54 triangles in 2 submeshes, size (8.2, 1, 8.2)\n", output);
		Assert.Contains("mesh Foundation: Consted on Foundation, 256 vertices, 128 triangles in 1 submeshes, size (8, 0, 8)\n", output);
	}

	[Fact]
	public void WallFramesTileAlongTheirLengthAndOnceUpAFloor()
	{
		Host.Load("Level1");
		// The frame strips of the walls a floor high tile 8 times along the 8 long sides and once up.
		Vector2[] uv = GameObject.Find("FoundationWalls").GetComponent<MeshFilter>().sharedMesh.uv;
		Assert.Equal(8, System.Linq.Enumerable.Max(uv, u => u.x), 3);
		Assert.Equal(1, System.Linq.Enumerable.Max(uv, u => u.y), 3);
		Host.Unload();
	}

	[Fact]
	public void PathMeasuresItsWholeLengthAndAShortOrEmptyOneRebuildsAndDraws()
	{
		Path path = PathThrough(new Vector3(-16, 0, 0), new Vector3(-6, 0, 0), new Vector3(6, 0, 0), new Vector3(16, 0, 0));
		Path shortPath = PathThrough(new Vector3(0, 0, 0), new Vector3(0.5f, 0, 0));
		Path empty = PathThrough();
		// Straight along x, so half its length is at its middle.
		path.GetPositionAtTime(0);
		Assert.InRange(path.PathPhysicalLength, 31.95f, 32.1f);
		Assert.Equal(0, path.GetPositionAtTime(path.GetNormalizedTimeAtPhysicalLength(path.PathPhysicalLength / 2)).x, 1);
		// A path under a unit long, and one without nodes, rebuild and draw without an error.
		Assert.Equal(0, shortPath.GetNormalizedTimeAtPhysicalLength(0));
		Assert.InRange(shortPath.PathPhysicalLength, 0.5f, 1f);
		System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
		System.Action<string> output = Debug.Output;
		Debug.Output = log.Add;
		empty.SendMessage("OnDrawGizmos");
		Debug.Output = output;
		Assert.Empty(log);
		foreach (Path p in new[] { path, shortPath, empty }) Object.DestroyImmediate(p.gameObject);
	}

	[Fact]
	public void ManagerWritesItsMatrixToTheHandlersItManagesAndOthersWriteTheirOwn()
	{
		string output = Host.Run(ToLevel1 + "material Road _ColorCorrectionMatrix;material Rock _ColorCorrectionMatrix;quit");
		// The manager's saturation 0.5 and contrast shift 0.2 replace the road handler's identity.
		Assert.Contains("material Road (Instance) _ColorCorrectionMatrix: 0.743 0.275 0.083 -0.1 | 0.193 0.825 0.083 -0.1 | 0.193 0.275 0.633 -0.1 | 0 0 0 0\n", output);
		Assert.Contains("material Rock (Instance) _ColorCorrectionMatrix: 1 0 0 0.2 | 0 1 0 0.1 | 0 0 1 0 | 0 0 0 0\n", output);
	}

	[Fact]
	public void LightTargetSumsTheDynamicAndStaticLightsIntoItsMaterial()
	{
		string output = Host.Run(ToLevel1 + "material Monument _DynamicLight;material Monument _StaticLight;material Monument _AmbientLightColor;"
			+ "material Monument _OverallLightIntensity;frames 55;button GoIcon;frames 200;material CrawlerSmall on FN Node1 path GroundPath _DynamicLight;quit");
		// Two point lamps from either side sum to one direction; what their directions cancel goes to the ambient light.
		Assert.Contains(" _DynamicLight: (-0.316, 1.127, 0, 1.371)\n", output);
		Assert.Contains("_StaticLight: (0.287, 0.685, -0.498, 0.8)\n", output);
		Assert.Contains("_AmbientLightColor: (0.285, 0.266, 0.27, 1.129)\n", output);
		Assert.Contains("_OverallLightIntensity: 1.171\n", output);
		// A crawler on the road, in the skin it was given, is lit from the road lamp above and behind it.
		Assert.Matches(@"material CrawlerSmall(Rust|Moss)\(Clone\) _DynamicLight: \(-0\.\d+, 0\.\d+, -0\.\d+, [\d.]+\)\n", output);
	}

	[Fact]
	public void MainCameraSplitsGlowCameraFollowsAndHudCameraScalesToTheAspect()
	{
		string output = Host.Run(ToLevel1 + "camera Main Camera;camera InitialGeometryCamera;camera GlowCamera;camera HUDCamera;quit");
		Assert.Contains("camera Main Camera: enabled True, depth 0, mask 2048, clear Depth,", output);
		Assert.Contains("camera InitialGeometryCamera: enabled True, depth -1, mask -2049, clear SolidColor, fov 60, near 0.3, far 1000, aspect 1.333, scale (1, 1, 1), parent Main Camera\n", output);
		Assert.Contains("camera GlowCamera: enabled False, depth 0, mask 4096, clear SolidColor, fov 60, near 0.3, far 1000, aspect 1.333,", output);
		// A 4:3 screen on the 16:9 design.
		Assert.Contains("camera HUDCamera: enabled True, depth 5, mask 256, clear Depth, fov 60, near 0.3, far 1000, aspect 1.333, scale (0.75, 1, 1),", output);
	}

	[Fact]
	public void GlowCameraRendersTheGlowLayerOnceAFrameAfterTheEdgePass()
	{
		string output = Host.Run(ToLevel1 + "camera GlowCamera;frames 10;camera GlowCamera;quit");
		int first = int.Parse(System.Text.RegularExpressions.Regex.Match(output, @"rendered (\d+) times, last with mask 4096\n").Groups[1].Value);
		Assert.Contains("rendered " + (first + 10) + " times, last with mask 4096\n", output);
	}

	[Fact]
	public void MeshAndInstanceSwitchAsTheQualityFollowsTheFrameRate()
	{
		string output = Host.Run(ToLevel1 + "frames 100;mesh Monument;mesh TreeMedium(Clone);fps 60;frames 120;mesh Monument;mesh TreeHigh(Clone);mesh TreeMedium(Clone);"
			+ "fps 15;frames 120;mesh Monument;mesh TreeLow(Clone);fps 40;frames 120;mesh Monument;mesh TreeMedium(Clone);quit");
		string[] steps = output.Split("> fps");
		Assert.Contains("mesh Monument: MonumentMedium,", steps[0]);
		Assert.Contains("mesh TreeMedium(Clone): TreeMediumBody,", steps[0]);
		Assert.Contains("mesh Monument: MonumentHigh,", steps[1]);
		Assert.Contains("mesh TreeHigh(Clone): TreeHighBody,", steps[1]);
		Assert.Contains("no object TreeMedium(Clone)", steps[1]);
		Assert.Contains("mesh Monument: MonumentLow,", steps[2]);
		Assert.Contains("mesh TreeLow(Clone): TreeLowBody,", steps[2]);
		Assert.Contains("mesh Monument: MonumentMedium,", steps[3]);
		Assert.Contains("mesh TreeMedium(Clone): TreeMediumBody,", steps[3]);
	}

	[Fact]
	public void LodSwitchBetweenPrefabsWithoutClipsReplacesTheInstance()
	{
		Host.Load("Level1");
		Player.BuildingAssets = true;
		LODObjectSwitcher rock = new LODObjectSwitcher { Objects = new LODObjectSwitcher.LODObject[2] };
		for (int i = 0; i < 2; i++)
			rock.Objects[i] = new LODObjectSwitcher.LODObject { QualityLevel = 0.8f - 0.5f * i, Object = new GameObject("Rock" + i) };
		Player.BuildingAssets = false;
		GameObject first = rock.CurrentObjectInstance;
		// The switch to the other level replaces the instance, with no clips to carry over.
		rock.CurrentObjectPrefab = rock.Objects[1 - rock.CurrentObjectPrefab.Index];
		Player.Frame();
		Assert.False(first);
		Assert.True(rock.CurrentObjectInstance);
		Host.Unload();
	}

	static Matrix4x4 Matrix(System.Action<ColorCorrectionMatrixHandler> settings)
	{
		ColorCorrectionMatrixHandler handler = new GameObject("Handler").AddComponent<ColorCorrectionMatrixHandler>();
		settings(handler);
		return handler.Matrix;
	}

	static void Column(Matrix4x4 m, int column, float x, float y, float z)
	{
		Assert.Equal(x, m[0, column], 4);
		Assert.Equal(y, m[1, column], 4);
		Assert.Equal(z, m[2, column], 4);
	}

	[Fact]
	public void ColorMatrixTintsAndOverallColourBlendTheColumnsByTheirAlpha()
	{
		Matrix4x4 identity = Matrix(h => { });
		Column(identity, 0, 1, 0, 0);
		Column(identity, 1, 0, 1, 0);
		Column(identity, 2, 0, 0, 1);
		Column(identity, 3, 0, 0, 0);
		Matrix4x4 tinted = Matrix(h => { h.TintRed = new Color(0, 0, 1, 0.5f); h.TintBlue = new Color(0, 1, 0, 1); });
		Column(tinted, 0, 0.5f, 0, 0.5f);
		Column(tinted, 1, 0, 1, 0);
		Column(tinted, 2, 0, 1, 0);
		Matrix4x4 overall = Matrix(h => { h.TintRed = new Color(0, 0, 1, 1); h.OverallColor = new Color(0.2f, 0.4f, 0.6f, 0.5f); });
		Column(overall, 0, 0.1f, 0.2f, 0.8f);
		Column(overall, 1, 0.1f, 0.7f, 0.3f);
	}

	[Fact]
	public void ColorMatrixSaturationGreysContrastAndMultiplyScaleAndAddSubtractOffset()
	{
		Matrix4x4 grey = Matrix(h => h.Saturation = 0);
		Column(grey, 0, 0.35f, 0.35f, 0.35f);
		Column(grey, 1, 0.5f, 0.5f, 0.5f);
		Column(grey, 2, 0.15f, 0.15f, 0.15f);
		// Contrast 1 scales by 1.5 and offsets by -0.5, so white stays white; the added colour is not scaled.
		Matrix4x4 contrast = Matrix(h =>
		{
			h.ContrastShift = 1;
			h.AddColor = new Color(1, 0.5f, 0, 0.5f);
			h.SubtractColor = new Color(0, 0, 1, 1);
			h.AddSubtractColorMultiplier = 2;
		});
		Column(contrast, 0, 1.5f, 0, 0);
		Column(contrast, 3, 0.5f, 0, -2.5f);
		Column(Matrix(h => { h.Multiply = 2; h.Saturation = 2; }), 0, 2 * (2 - 0.35f), -0.7f, -0.7f);
	}

	[Fact]
	public void ColorMatrixIsRebuiltOnlyWhenASetterChangesAValue()
	{
		ColorCorrectionMatrixHandler handler = new GameObject("Handler").AddComponent<ColorCorrectionMatrixHandler>();
		Assert.Equal(1, handler.Matrix[0, 0], 4);
		handler._Multiply = 3;
		Assert.Equal(1, handler.Matrix[0, 0], 4);
		handler.Multiply = 2;
		Assert.Equal(2, handler.Matrix[0, 0], 4);
		// The reset flag sets every setting back, the subtracted colour and its multiplier too.
		handler.SubtractColor = new Color(0, 0, 1, 1);
		handler.AddSubtractColorMultiplier = 2;
		handler.ResetCorrectionSettings = true;
		Player.Frame();
		Column(handler.Matrix, 0, 1, 0, 0);
		Column(handler.Matrix, 3, 0, 0, 0);
	}

	[Fact]
	public void SpotLightGivesAUnitDirectionToATargetOffItsAxis()
	{
		GameObject lamp = new GameObject("Spot", typeof(Light));
		lamp.light.type = LightType.Spot;
		lamp.light.spotAngle = 90;
		LandaVelLight spot = lamp.AddComponent<LandaVelLight>();
		GameObject target = new GameObject("Target");
		target.transform.position = new Vector3(3, 0, 4);
		Vector4 d = spot.GetDirectionAndIntensityForShader(target.transform);
		Assert.Equal(1, new Vector3(d.x, d.y, d.z).magnitude, 4);
		spot.Enabled = false;
	}

	[Fact]
	public void LocalMoverOffsetsItsFirstPositionAndAPausedFrameLeavesItsSpringInPlace()
	{
		GameObject parent = new GameObject("MoverParent");
		LocalMover offset = new GameObject("Offset", typeof(LocalMover)).GetComponent<LocalMover>();
		offset.transform.parent = parent.transform;
		offset.transform.localPosition = new Vector3(0, 1, 0);
		offset.AddToCurrentLocalPosition = true;
		offset.PositionOffset = new Vector3(1, 0, 0);
		offset.PositionOffsetScale = 1;
		LocalMover spring = new GameObject("Spring", typeof(LocalMover)).GetComponent<LocalMover>();
		spring.transform.parent = parent.transform;
		spring.SpringTension = 2;
		spring.InheritVelocityChangeFactor = -0.05f;
		for (int i = 0; i < 3; i++) Player.Frame();
		float scale = Time.timeScale;
		Time.timeScale = 0;
		try { Player.Frame(); Player.Frame(); }
		finally { Time.timeScale = scale; }
		Player.Frame();
		// Offset from where it started, not from where the frame before left it; paused frames leave the spring at rest.
		Assert.Equal(1, offset.transform.localPosition.x, 3);
		Assert.Equal(1, offset.transform.localPosition.y, 3);
		Assert.Equal(0, spring.transform.localPosition.magnitude, 3);
		Object.DestroyImmediate(parent);
	}

	[Fact]
	public void PhysicsMoverDrivesTheBodyItIsGivenToItsTarget()
	{
		Rigidbody own = new GameObject("Mover", typeof(Rigidbody), typeof(PhysicsMover)).rigidbody;
		Rigidbody body = new GameObject("Body", typeof(Rigidbody)).rigidbody;
		own.useGravity = body.useGravity = false;
		PhysicsMover mover = own.GetComponent<PhysicsMover>();
		mover.BodyToMove = body;
		mover.DriveTarget = new GameObject("Target").transform;
		mover.DriveTarget.position = new Vector3(0, 0, 10);
		for (int i = 0; i < 150; i++) Player.Frame();
		// The body it was given closes on the target; its own body stays.
		Assert.InRange(body.transform.position.z, 5, 15);
		Assert.Equal(0, own.transform.position.z, 3);
		foreach (Component c in new Component[] { own, body, mover.DriveTarget }) Object.DestroyImmediate(c.gameObject);
	}

	[Fact]
	public void AClipNameWithoutAStateOnlyWarnsAndTheDefaultClipStillPlays()
	{
		GameObject go = new GameObject("Animated", typeof(Animation), typeof(AnimationManager));
		go.animation.AddClip(new AnimationClip { name = "Idle", length = 1, wrapMode = WrapMode.Loop }, "Idle");
		AnimationManager manager = go.GetComponent<AnimationManager>();
		manager.DefaultAnimationName = "Idle";
		// A clip it doesn't have only warns, and doesn't count as playing, so the default starts.
		manager.Wrapper.Play("Missing");
		Player.Frame();
		Player.Frame();
		Assert.True(go.animation.IsPlaying("Idle"));
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void SceneGatheringIncludesItsSourceOnce()
	{
		GameObject source = new GameObject("GatherSource");
		GameObjectGatherer gatherer = new GameObjectGatherer { GatherMethod = GameObjectGatherer.EGatherMethod.Scene, SourceGameObject = source };
		Assert.Single(gatherer.GatheredGameObjects, source);
		Object.DestroyImmediate(source);
	}

	[Fact]
	public void LocalMoveEndsAtTheDestinationUnderAMovedAndTurnedParent()
	{
		GameObject parent = new GameObject("MoveParent"), mover = new GameObject("Mover"), destination = new GameObject("MoveDestination");
		parent.transform.position = new Vector3(0, 0, 5);
		parent.transform.rotation = Quaternion.Euler(0, 90, 0);
		mover.transform.parent = parent.transform;
		mover.transform.localPosition = new Vector3(2, 0, 0);
		mover.transform.localRotation = Quaternion.identity;
		destination.transform.position = new Vector3(4, 1, 0);
		destination.transform.rotation = Quaternion.Euler(0, 135, 0);
		System.Collections.IEnumerator move = AdvancedMonoBehavior.MoveOverTimeLocalCoroutine(mover.transform, destination.transform, 1, AdvancedMonoBehavior.EMoveOverTimeFlags.Rotate);
		while (move.MoveNext()) Player.Frame();
		// The last step falls up to a frame (1/30 of the way) short.
		Assert.InRange((mover.transform.position - destination.transform.position).magnitude, 0, 0.3f);
		Assert.InRange(Quaternion.Angle(mover.transform.rotation, destination.transform.rotation), 0, 3);
		Object.DestroyImmediate(parent);
		Object.DestroyImmediate(destination);
	}

	class First : MonoBehaviour { }
	class Second : MonoBehaviour { }

	[Fact]
	public void ReplacingWithInstancesKeepsEachEntrysTypeAndSkipsNullsWhenParenting()
	{
		Player.BuildingAssets = true;
		Second prefab = new GameObject("TwoScripts", typeof(First), typeof(Second)).GetComponent<Second>();
		Player.BuildingAssets = false;
		GameObject parent = new GameObject("InstancesParent");
		Second[] entries = { null, prefab };
		AdvancedMonoBehavior.ReplaceWithInstances(ref entries, parent);
		Assert.Null(entries[0]);
		Assert.NotSame(prefab, entries[1]);
		Assert.Same(parent.transform, entries[1].transform.parent);
		Object.DestroyImmediate(parent);
	}
}
