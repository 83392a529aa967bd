/*
 * Each LateUpdate, turns this object so its forward Z axis points at the main camera, and does
 * nothing when there is no main camera.
 */
using UnityEngine;
using LandaVel;


[AddComponentMenu("GalleVia/Orientation Modifier")]
public class OrientationModifier : AdvancedMonoBehavior
{
	public enum EOrientationMethod
	{
		ZTowardsCamera
		
	};
	
	public EOrientationMethod Method;


	void Start() 
	{
		
	}
	
	void LateUpdate() 
	{
		switch( Method )
		{
		case EOrientationMethod.ZTowardsCamera:
			if( Camera.main )
			{
				transform.LookAt( Camera.main.transform );
			}
			break;
		}
	}
}
