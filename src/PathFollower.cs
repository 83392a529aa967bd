/*
 * Moves its GameObject along a Path by advancing a normalized position from 0 to 1 at
 * PathTraverseSpeed physical units per second, called from Update. When FollowerToShadow is set,
 * the position is held at least a set normalized distance behind that other follower. The pose
 * comes from the path at that normalized time, and it is then raised by OffsetAbovePath.
 */
using UnityEngine;


[AddComponentMenu("Construction/PathFollower")]
public class PathFollower : LandaVel.AdvancedMonoBehavior 
{
	internal PathFollower FollowerToShadow;
	internal float FollowerToShadowMinimumNormalizedPathDistance;
	
	public Path PathToFollow;
	public float PathTraverseSpeed = 1f;
	public float PhysicalLength = 1f;
	public bool OrientAlongPath = true;
	public float OffsetAbovePath;
	
	float _NormalizedPathPosition;
	
	internal float NormalizedPathProgressPerSecond
	{
		get
		{
			// This is the progress at speed 1; a path 50 units long gives 0.02 per second.
			return 1f/PathToFollow.PathPhysicalLength;
		}
	}
	
	internal float NormalizedPathPosition
	{
		get
		{
			return _NormalizedPathPosition;
		}
		
		set
		{
			if(_NormalizedPathPosition != value)
			{
				_NormalizedPathPosition = value;
			}
		}
	}
	
	internal void UpdateFollow()
	{
		// Movement stops once the position reaches 1, but the final step can leave it slightly
		// above 1, and that value is still used for the pose.
		if(PathToFollow && NormalizedPathPosition < 1f)
		{
			// With speed 2, a length of 100 and a frame time of 0.02, this adds 0.0004.
			_NormalizedPathPosition+=Time.deltaTime*PathTraverseSpeed/PathToFollow.PathPhysicalLength;
			
			//This ensure you never catch up
			if(FollowerToShadow)
				_NormalizedPathPosition = Mathf.Max(0f, Mathf.Min(FollowerToShadow.NormalizedPathPosition-FollowerToShadowMinimumNormalizedPathDistance, _NormalizedPathPosition));
			
			Vector3 pos;
			Quaternion rotation;
			
			PositionAndRotationAtNormalizedPosition(NormalizedPathPosition, out pos, out rotation);
			transform.position = pos;
			transform.rotation = rotation;
		}
	}
	
	internal void PositionAndRotationAtNormalizedPosition(float pos, out Vector3 position, out Quaternion rotation)
	{
		float t = pos;
		
		// OrientAlongPath picks the banked rotation, which needs the position, and otherwise uses
		// the path's plain rotation.
		if(OrientAlongPath)
		{
			position = PathToFollow.GetPositionAtTime(t);
			rotation = PathToFollow.GetBankRotationAtNormalizedTime(t, position);
		}
		else
		{
			position = PathToFollow.GetPositionAtTime(t);
			rotation = PathToFollow.GetRotationAtTime(t);
		}
		
		// The lift is along world Y and does not follow the path's up direction.
		position+= new Vector3(0f, OffsetAbovePath, 0f);
	}
	
	public static PathFollower Get(GameObject o)
	{
		// Returns null when the object has no PathFollower.
		return o.GetComponent<PathFollower>();
	}
	
	void Update () 
	{
		UpdateFollow();
	}
}
