/*
 * Feeds lighting values into this object's materials whose shader names mark them as single-pass
 * lighting shaders. On each visible LateUpdate it keeps two lists of lights that reach it, static
 * and dynamic. These lists are rebuilt when the shared change counter moves or a quality-scaled
 * timer passes one second, and every frame in the editor outside play mode. Each list is reduced
 * to a direction-and-strength vector plus a weighted colour, and whatever the lights cancel out is
 * added to ambient. All values are then written as shader properties on the collected materials.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using LandaVel;


[AddComponentMenu("LandaVel/LightTarget")]
[ExecuteInEditMode()]
public class LandaVelLightTarget : MonoBehaviour
{
	internal Transform _transform;
	public Transform transform
	{
		get
		{
			if( !_transform )
			{
				_transform = gameObject.transform;
			}
			return _transform;
		}
	}
	
	public GameObjectGatherer MaterialsGatherer = new GameObjectGatherer();
	
	Renderer PrimaryRenderer;
	
	private List<Material> _MaterialsToUpdate;
	
	private List<Material> MaterialsToUpdate
	{
		get
		{
			// Built lazily and kept until reset to null, which happens every frame only in the
			// editor outside play mode.
			if( _MaterialsToUpdate == null )
			{
				_MaterialsToUpdate = new List<Material>();
				foreach( GameObject go in MaterialsGatherer.GatheredGameObjects )
				{
					if( go )
					{
						Renderer r = go.renderer;
						if( r )
						{
							Material[] retVal;
							
							if( Application.isPlaying )
							{
								// In play mode, materials returns per-renderer instances, so
								// property writes affect only this object. In edit mode,
								// sharedMaterials avoids creating instances in the scene.
								retVal = r.materials;
							}
							else
							{
								retVal = r.sharedMaterials;
							}
							
							foreach( Material m in retVal )
							{
								if( m )
								{
									// A material shared by several gathered renderers is added
									// only once.
									if( !_MaterialsToUpdate.Contains( m ))
									{
										if( IsValidMaterial( m ) )
										{
											_MaterialsToUpdate.Add( m );	
										}
									}
								}
							}
							
							
						}
					}
				}
			}
			
			return _MaterialsToUpdate;
		}
	}
	
	bool IsValidMaterial( Material m )
	{
		// Both substrings must appear in the shader name.
		if( m.shader.name.Contains( "LandaVel" ) && m.shader.name.Contains( "Single Pass Lighting" ) )
		{
			return true;
		}
		
		return false;
	}

				
	void Awake()
	{
		// The light change counter starts at 0 and only grows, so -10 never matches it and the
		// first visible LateUpdate always rebuilds relevance.
		LastLightListCount = -10;
	}
	
	void Start () 
	{
		// Requires at least one Renderer on this object or its children, because First throws
		// otherwise. This renderer's visibility gates every update.
		PrimaryRenderer = base.gameObject.GetComponentsInChildren<Renderer>().First();	
	}
		
	internal float RadiusSize;
	
	List<LandaVelLight> RelevantStaticLights = new List<LandaVelLight>();
	List<LandaVelLight> RelevantDynamicLights = new List<LandaVelLight>();
	
	internal int LastLightListCount = -1;
	
	Vector4 DynamicLightShaderValue = new Vector4();
	Color DynamicLightShaderColor = new Color();
	
	Vector4 StaticLightShaderValue = new Vector4();
	Color StaticLightShaderColor = new Color();
	
	public float DynamicLightMultiplier = 1;
	public float StaticLightMultiplier = 1;
	
	Color AmbientLightColor = new Color();
	
	float OverallLightIntensity;
	
	float TimeSinceLastRelevantLightUpdate;
	
	bool IsReadyForRelevantLightUpdate
	{
		get
		{
			if( TimeSinceLastRelevantLightUpdate > 1 )
			{
				return true;
			}
			
			return false;
		}
	}
	
	void LateUpdate () 
	{
		if( !PrimaryRenderer )
		{
			return;
		}
		
		if( !PrimaryRenderer.isVisible )
		{
			return;
		}
		
		
		if( Application.isEditor )
		{
			MaterialsGatherer.SourceGameObject = gameObject;
			if( !Application.isPlaying )
			{
				_MaterialsToUpdate = null;
				LastLightListCount = -10;
			}
		}
		
		if( !MaterialsGatherer.SourceGameObject )
		{
			MaterialsGatherer.SourceGameObject = gameObject;
		}

		// Zero marks the radius as not yet computed. It is then set once, to the largest bounds
		// diagonal among the Renderers visited.
		if( RadiusSize == 0 )
		{
			gameObject.OnBranch<Renderer>( m =>
				{
					if( m.bounds.size.magnitude > RadiusSize )
					{
						RadiusSize = m.bounds.size.magnitude;
					}
				} 
			);
		}

		
		if( Application.isEditor && !Application.isPlaying )
		{
			UpdateRelevantLights();
		}
		else if( LandaVelLight.LightListChangeCount != LastLightListCount || IsReadyForRelevantLightUpdate )
		{
			LastLightListCount = LandaVelLight.LightListChangeCount;
			UpdateRelevantLights();
		}
		else
		{
			// The timer grows only on frames without a rebuild. A higher quality factor reaches
			// the one-second threshold sooner.
			TimeSinceLastRelevantLightUpdate += Time.deltaTime * GameManager.Singleton.GlobalQuality;
		}
		
		UpdateAllLightValues();

	}
		
	void AddRelevantLight( LandaVelLight light )
	{
		if( light.IsEmittingLight )
		{
			// Sphere overlap test. Target radius 2 and light radius 5 at 6 units apart give 7 > 6,
			// so the light moves on to the intensity check.
			if( RadiusSize + light.RadiusSize > (light.transform.position - transform.position).magnitude )
			{
				if( light.IsRelevant( this ) )
				{
					if( light.IsStatic )
					{
						// A zero multiplier would erase the group's contribution anyway, so its
						// lights are not collected at all.
						if( StaticLightMultiplier != 0 )
						{
							RelevantStaticLights.Add( light );
						}
					}
					else
					{
						if( DynamicLightMultiplier != 0 )
						{
							RelevantDynamicLights.Add( light );
						}
					}
				}
			}
		}
	}
		
	void UpdateLightValues( ref Vector4 target, ref Color targetColor, List<LandaVelLight> lights, float multiplier )
	{
		Transform t = transform;
		
		Vector4 lightSum = new Vector4();
		Vector4 thisLightValue;
		
		Color colorValuesSum = new Color();
		Color lightColor;
		float sumOfattenuationValues = 0;
		Vector3 xyzValuesSum = new Vector3();
		foreach( LandaVelLight ml in lights )
		{
			if( ml )
			{
				thisLightValue = ml.GetDirectionAndIntensityForShader( t );
		
				if( thisLightValue.w > 0 )
				{
					Vector3 lightVector = thisLightValue;
					lightVector *= thisLightValue.w;
					
					if( ml.RadiusSize < RadiusSize )
					{
						// Lights smaller than the target are weakened. A radius of 5 against 10
						// gives 0.5^1.9, about 0.27.
						float distanceRatio = Mathf.Pow(  ml.RadiusSize / RadiusSize, 1.9f );
						lightVector *= distanceRatio;
						thisLightValue.w *= distanceRatio;
					}
					
					// Sums direction vectors weighted by intensity. Opposing lights cancel here,
					// while the intensity sum below does not.
					xyzValuesSum += lightVector;
					
					
					sumOfattenuationValues += thisLightValue.w;
				
					lightSum += thisLightValue;
	
					lightColor = ml.Color;
					
					colorValuesSum += lightColor * thisLightValue.w;
				}
			}
		}
		
		if( sumOfattenuationValues <= 0 )
		{
			target = Vector4.zero;
			targetColor = Color.clear;
		}
		else
		{
			if( multiplier != 1 )
			{
				colorValuesSum *= multiplier;
				xyzValuesSum *= multiplier;
				sumOfattenuationValues *= multiplier;
			}
			
			
			float xyzValuesMagnitude = xyzValuesSum.magnitude;
			
			// The ratio is 1 when all lights point the same way and drops as they cancel. Two
			// equal, opposite lights give a zero vector sum and ratio 0, so their full colour
			// times 0.3 goes into ambient.
			float ratioXYZvsAttenuation = xyzValuesMagnitude / sumOfattenuationValues;
			
			float reflectedAmbientRatio = 1 - ratioXYZvsAttenuation;
			
			AmbientLightColor += colorValuesSum * reflectedAmbientRatio * 0.3f;
			
			// The vector's length becomes the square root of the summed magnitude, while w keeps
			// the magnitude itself. A magnitude of 4 yields length 2 and w 4.
			target = xyzValuesSum / Mathf.Pow( xyzValuesMagnitude, 0.5f );
			target.w = xyzValuesMagnitude;
			
			targetColor = colorValuesSum;
			
			
			// Holds the maximum over both groups, which is why it is reset before they run.
			OverallLightIntensity = Mathf.Max( OverallLightIntensity, Mathf.Pow(xyzValuesMagnitude,0.5f) );
		}
	}
	
	void UpdateShaderValues()
	{
		foreach( Material m in MaterialsToUpdate )
		{
			m.SetVector("_DynamicLight", DynamicLightShaderValue);
			m.SetColor("_DynamicLightColor", DynamicLightShaderColor );
			
			m.SetVector("_StaticLight", StaticLightShaderValue);
			m.SetColor("_StaticLightColor", StaticLightShaderColor );
			
			m.SetColor("_AmbientLightColor", AmbientLightColor );
			m.SetFloat("_OverallLightIntensity", OverallLightIntensity );
		}
	}
	
	void UpdateAllLightValues()
	{
		OverallLightIntensity = 0;
		
		// Ambient starts from the scene setting every frame because both group updates add to it.
		AmbientLightColor = RenderSettings.ambientLight;
		
		UpdateLightValues( ref DynamicLightShaderValue, ref DynamicLightShaderColor, RelevantDynamicLights, DynamicLightMultiplier );
		UpdateLightValues( ref StaticLightShaderValue, ref StaticLightShaderColor, RelevantStaticLights, StaticLightMultiplier );
		UpdateShaderValues();	
	}
	
	void UpdateRelevantLights()
	{
		// Resets the timer and rebuilds both lists from scratch against the current registry.
		TimeSinceLastRelevantLightUpdate = 0;
		RelevantStaticLights.Clear();
		RelevantDynamicLights.Clear();
		foreach( LandaVelLight mdl in LandaVelLight.All )
		{
			if( mdl )
			{
				{
					AddRelevantLight( mdl );
				}
			
			}
		}
	}
}
