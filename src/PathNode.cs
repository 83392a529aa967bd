/*
 * Holds the data for one point on a Path: normalized positions, links to its neighbouring nodes,
 * and a relative speed whose effect on the path's shape is weighted separately.
 */
using UnityEngine;
using LandaVel;
using LandaVel.Campus;

[AddComponentMenu("Construction/PathNode")]
public class PathNode : LandaVel.AdvancedMonoBehavior
{
	internal float NormalizedPositionOnPath;
	internal float NormalizedPositionOnPathForShape;
	
	internal PathNode NextNodeOnPath;
	internal PathNode PreviousNodeOnPath;

	public float RelativeSpeed = 1f;
	public float InfluenceOfSpeedOnPathShape = 1f;
	
	public float RelativeSpeedForPathShape
	{
		get
		{
			// An influence of 0 gives 1, and an influence of 1 gives RelativeSpeed; speed 2 with
			// influence 0.5 gives 1.5. Mathf.Lerp clamps the weight to the range 0..1.
			return Mathf.Lerp(1f, RelativeSpeed, InfluenceOfSpeedOnPathShape);
		}
	}
	
	public void OnGUIList()
	{
		Global.GUILayoutCenterHorizontal(delegate { GUILayout.Label("Name: "+name); });
	}
}
