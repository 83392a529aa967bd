using LandaVel;
using UnityEngine;
using Xunit;

/// The scene components of Level1: constructors, colour correction, LandaVel lighting, cameras and LOD switchers, and the
/// helpers they rest on: gathering objects, moving them over time and replacing prefabs with instances.
[Collection("Frames in process")]
public class SceneryTests
{
	const string ToLevel1 = "frames 3;click BuildPhaseButton;frames 5;";

	[Fact]
	public void ConstructorsBendTheRoadAlongItsPathBuildTheWallsAndTheDynamicOneRebuildsOnALayoutChange()
	{
		string output = Host.Run(ToLevel1 + "mesh Road;mesh FoundationWalls;layout Foundation 0 0 0;mesh FoundationWalls;mesh Foundation;quit");
		// 32 sections of the four-vertex road section over the 32 units of the ground path the creeps walk.
		Assert.Contains("mesh Road: Consted on Road, 128 vertices, 64 triangles in 1 submeshes, size (33.299, 0.098, 2.098)\n", output);
		// A wall on each of the 8 by 8 foundation's four sides, a unit high, and a column at each outer corner.
		Assert.Contains("mesh FoundationWalls: Consted on FoundationWalls, 64 vertices, 40 triangles in 2 submeshes, size (8.2, 1, 8.2)\n", output);
		// Emptying the corner cell gives the walls around it; the non-dynamic foundation keeps its tiles.
		Assert.Contains("mesh FoundationWalls: Consted on FoundationWalls, 88 vertices, 54 triangles in 2 submeshes, size (8.2, 1, 8.2)\n", output);
		Assert.Contains("mesh Foundation: Consted on Foundation, 256 vertices, 128 triangles in 1 submeshes, size (8, 0, 8)\n", output);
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
