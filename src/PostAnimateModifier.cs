/*
 * Rescales the object after animation in each LateUpdate by multiplying either the scale captured
 * at Start or the current scale by Scale and UniformScale. When the current scale is used, any
 * factor other than 1 compounds every frame. Once the animation stops, it can freeze or destroy
 * the object.
 */
using UnityEngine;
using LandaVel;


[AddComponentMenu("GalleVia/Post Animate Modifier")]
public class PostAnimateModifier : AdvancedMonoBehavior
{
	public bool UseInitialValuesAsDefault;
	public bool DisableWhenAnimationComplete;
	public bool DestroyGameObjectWhenAnimationComplete;
	
	Vector3 InitialScale;

	
	public Vector3 Scale = new Vector3(1,1,1);
	public float UniformScale = 1;


	void Start() 
	{
		InitialScale = transform.localScale;
		
	}
	
	void LateUpdate() 
	{
		// Requires an Animation component on this object.
		if( DisableWhenAnimationComplete && !animation.isPlaying )
		{
			return;	
		}
		
		if( DestroyGameObjectWhenAnimationComplete && !animation.isPlaying )
		{
			DestroyObject( gameObject );
			return;
		}
		
		Vector3 vector;
		
		
		if( UseInitialValuesAsDefault )
		{
			vector = InitialScale;
		}
		else
		{
			vector = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z );
		}
		
		vector.Scale( Scale );
		vector.Scale( new Vector3(UniformScale,UniformScale,UniformScale) );
		
		transform.localScale = vector;
	}
}
