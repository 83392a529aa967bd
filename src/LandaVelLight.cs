/*
 * Keeps every enabled light in a shared static list and increments a change counter whenever that
 * list changes, so targets can tell when to recheck which lights affect them. For a given target
 * transform, each light also computes a world-space direction towards itself, with an attenuated
 * intensity packed into w. Targets use that value both to test relevance and to sum their shader
 * inputs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LandaVel;


[AddComponentMenu("LandaVel/Light")]
[ExecuteInEditMode()]
public class LandaVelLight : MonoBehaviour
{
	/// <summary>
	/// Registry read by LandaVelLightTarget. A light is added when Enabled turns true and removed
	/// when it turns false.
	/// </summary>
	static internal List<LandaVelLight> All = new List<LandaVelLight>();
	/// <summary>
	/// Counts changes rather than entries, so a remove followed by an add still reads as a change.
	/// </summary>
	static internal int LightListChangeCount = 0;
	
	public bool IsStatic;

	
	internal Transform _transform;
	public Transform transform
	{
		get
		{
			return _transform;
		}
	}
	
	internal Light _light;
	public Light light
	{
		get
		{
			return _light;
		}
	}
	
	
	[SerializeField()] internal float _Intensity = 1;
	public float Intensity
	{
		get
		{
			// The attached Light's value takes priority. The serialized field is used only when no
			// Light is present.
			if( light )
			{
				return light.intensity;
			}
			return _Intensity;
		}
	}
	
	[SerializeField()] internal Color _Color = Color.white;
	public Color Color
	{
		get
		{
			if( _light )
			{
				return _light.color;
			}
			return _Color;	
		}
	}
	
	internal float RadiusSize;
	int LastFrameUpdateIsEmittingLight = 0;
	bool _IsEmittingLight;
	
	internal bool IsEmittingLight
	{
		get
		{
			// Refreshed once per frame by comparing against Time.frameCount, so many targets
			// asking in one frame read the Light only once.
			if( LastFrameUpdateIsEmittingLight != Time.frameCount )
			{
				LastFrameUpdateIsEmittingLight = Time.frameCount;
				_IsEmittingLight = light.enabled && light.intensity > 0;
			}
	
			return _IsEmittingLight;
		}
	}

	
		
	[SerializeField()] internal bool _Enabled = true;
	public bool Enabled
	{
		get
		{
			return _Enabled;
		}
		set
		{
			if( _Enabled != value )
			{
				_Enabled = value;
				
				if( !_Enabled )
				{
					if( All.Contains( this ) )
					{
						All.Remove( this );
					}					
				}
				else
				{
					All.Add( this );
				}
				
				LightListChangeCount++;
			}
		}
	}
	
	void Awake()
	{
		// The setter acts only on a change, so flipping twice forces a remove-then-add (or
		// add-then-remove). An enabled light ends up listed exactly once, and the counter rises by
		// two.
		Enabled = !Enabled;
		Enabled = !Enabled;
		
		_light = gameObject.light;
		_transform = base.transform;
	}
	
	void Update()
	{		
		if( Application.isEditor && !Application.isPlaying )
		{
			// In the editor outside play mode this runs every frame, so the light is re-registered
			// and the counter changes every frame.
			_light = gameObject.light;
			
			Enabled = !Enabled;
			Enabled = !Enabled;
		}
		
		RadiusSize = light.range;
		
		if( light.type == LightType.Directional )
		{
			// Directional lights have no range. A huge radius lets the target's overlap test pass
			// at any ordinary distance.
			RadiusSize = 100000;
		}
	}
	
	internal bool IsRelevant( LandaVelLightTarget mt )
	{
		if( GetDirectionAndIntensityForShader( mt.transform ).w > 0 )
		{
			return true;
		}
		
		return false;
	}
	
	public Vector4 GetDirectionAndIntensityForShader( Transform t )
	{
		Vector4 directionVector = new Vector4();
		
		// Target position in the light's local space, where z is depth along the light's forward
		// axis.
		Vector3 relativePosition = transform.worldToLocalMatrix.MultiplyPoint3x4( t.position );
		
		float distance = relativePosition.z;

		float outIntensity = Intensity;
	
		if( light )
		{
			switch( light.type )
			{
			case LightType.Directional:
				break;
			case LightType.Spot:
				// Targets behind a spot light get a zero vector, so w is 0 and they count as
				// unlit.
				if( relativePosition.z < 0 )
				{
					return directionVector;
				}
				break;		
			default:
				distance = relativePosition.magnitude;
				break;
			}
			
			if( light.type != LightType.Directional && distance > light.range )
			{
				return directionVector;
			}
			
			// Example: range 10 and distance 4 give 1 - 0.4 = 0.6. Directional lights compute this
			// value but never apply it.
			float percentageRatioWithinLightRange = 1-distance / light.range;
			
			
			
			switch( light.type )
			{
			case LightType.Point:
			{
				// The negated local offset, turned into world space and divided by distance, gives
				// a unit vector from the target towards the light.
				directionVector = transform.TransformDirection(relativePosition * -1) / distance;

			
				outIntensity *= percentageRatioWithinLightRange;
			
				break;
			}
			case LightType.Directional:
			{
				directionVector = transform.TransformDirection(Vector3.forward * -1).normalized;
				break;
			}
			case LightType.Spot:
				{
					outIntensity *= percentageRatioWithinLightRange;
	
					float angle = Vector3.Angle( relativePosition, Vector3.forward );
					
					// 1 on the spot axis, falling to 0 at the cone edge. A 60-degree spot with the
					// target 15 degrees off-axis gives 0.5.
					float attenuation = Mathf.InverseLerp( light.spotAngle * 0.5f, 0, angle );
					
					if( attenuation > 0.0f )
					{
						directionVector = transform.TransformDirection(relativePosition * -1) / relativePosition.magnitude;
						outIntensity *= attenuation;
					}
					else
					{
						return directionVector;
					}

				}
				break;
			}
			
			
		}
		// Intensity goes in w. The early zero-vector returns above leave w at 0.
		directionVector.w = outIntensity;
		return directionVector;
	}
}
