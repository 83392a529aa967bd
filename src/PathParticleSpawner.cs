/*
 * Spreads NumParticles particles evenly along a path each frame, including in the editor, by
 * replacing the emitter's whole particle array. A phase that wraps at 1 scrolls them forward over
 * time, or when AdvanceByNormalizedDistanceBetweenParticles is called. Disabling the component
 * empties the emitter.
 */
using UnityEngine;

[AddComponentMenu("Construction/Path Particle Spawner")]
[ExecuteInEditMode]
public class PathParticleSpawner : LandaVel.AdvancedMonoBehavior {
	
	public Path PathToSpawnFrom;
	public ParticleEmitter EmitterToSpawnTo;
	
	public int NumParticles = 100;
	public float ParticleAnimationSpeed = 1f;
	
	public bool SetVelocity = false;
	
	public float OffsetY = 0f;
	
	float PathOffset = 0f;
	
	public void AdvanceByNormalizedDistanceBetweenParticles(float normalizedValue)
	{
		// Not wrapped here; the next Update brings the value back into the range 0..1.
		PathOffset += normalizedValue;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(PathToSpawnFrom && EmitterToSpawnTo)
		{
			PathOffset = Mathf.Repeat(PathOffset+Time.deltaTime*ParticleAnimationSpeed,1f);
			// Dividing by the count means a full phase cycle moves the particles by one spacing:
			// 100 particles at phase 0.5 gives t = 0.005.
			float t = PathOffset/NumParticles;
			
			Particle[] particles = new Particle[NumParticles];
			
			for(int i = 0; i < NumParticles; i++)
			{
				LandaVel.Global.SetupParticle(ref particles[i], EmitterToSpawnTo);
				
				particles[i].position = PathToSpawnFrom.GetPositionAtTime(t+(float)i/NumParticles);
				
				// The direction points toward a sample one tenth of a spacing ahead.
				if(SetVelocity) particles[i].velocity = Vector3.Normalize(PathToSpawnFrom.GetPositionAtTime(t+(i+0.1f)/NumParticles)-particles[i].position);
				
				particles[i].position+= new Vector3(0f,OffsetY,0f);
			}
				
			EmitterToSpawnTo.particles = particles;
			}
		}
		
	void OnDisable()
	{
		if(EmitterToSpawnTo)
		{
			// An empty array removes every particle the spawner placed.
			EmitterToSpawnTo.particles = new Particle[0];
		}
	}
}
