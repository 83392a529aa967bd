using UnityEngine;
using Xunit;

/// The rules the commander turret's aiming aids rest on, run in this process frame by frame.
[Collection("Frames in process")]
public class CommanderRuleTests
{
	[Fact]
	public void WhackAMoleShowsAMeterOnEachTargetInRangeAfterItsDelayAndOrdersTheBestAimedFirstAndDropsTheMeterOutOfRange()
	{
		GameObject cam = new GameObject("View", typeof(Camera));
		cam.tag = "MainCamera";
		Player.BuildingAssets = true;
		GameObject meter = new GameObject("Meter", typeof(Animation));
		meter.animation.AddClip(new AnimationClip { name = "TargetLockQualityAnimation", length = 1 }, "TargetLockQualityAnimation");
		Player.BuildingAssets = false;
		TargetAquireWhackAMoleStyle aquire = new GameObject("Aquire", typeof(TargetAquireWhackAMoleStyle)).GetComponent<TargetAquireWhackAMoleStyle>();
		aquire.TargetQualityHUDPrefab = meter;
		Target Creep(string name, float x)
		{
			GameObject go = new GameObject(name, typeof(Target));
			go.transform.position = new Vector3(x, 0, 10);
			go.GetComponent<Target>().IsOnGround = true;
			return go.GetComponent<Target>();
		}
		Target aside = Creep("Aside", 3), centred = Creep("Centred", 0), far = Creep("Far", 0);
		far.transform.position = new Vector3(0, 0, 30);

		// No meter shows before five seconds; within 25 each target in range has shown one, the one out of range none.
		bool early = false, asideShown = false, centredShown = false;
		for (int i = 0; i < 25 * 30; i++)
		{
			Player.Frame();
			bool a = aside.transform.childCount > 0, c = centred.transform.childCount > 0;
			early |= i < 4 * 30 && (a || c);
			asideShown |= a;
			centredShown |= c;
			Assert.Equal(0, far.transform.childCount);
			// The centred target leads, its meter or not; the one aside trails even with a full meter.
			Assert.Equal(new[] { centred, aside }, aquire.GatheredTargets);
		}
		Assert.False(early);
		Assert.True(asideShown && centredShown);

		// A target that leaves range while its meter shows loses the meter.
		for (int i = 0; i < 25 * 30 && aside.transform.childCount == 0; i++) Player.Frame();
		aside.transform.position = new Vector3(3, 0, 30);
		Player.Frame();
		Assert.Equal(0, aside.transform.childCount);
		foreach (Component c in new Component[] { aquire, aside, centred, far, cam.transform }) Object.DestroyImmediate(c.gameObject);
	}
}
