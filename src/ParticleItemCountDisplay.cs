/*
 * Shows an item count as particles laid out in a bar, circle, pyramid or grid. Filled slots go on
 * one emitter, the remaining empty slots on another, and a third emits a one-off burst when slots
 * become filled. Property setters only raise dirty flags. Rebuild, run from Update or lazily from
 * GetPosition, recalculates sizes when flagged and then replaces both emitters' particle arrays.
 * CalculateSizes sets ParticleSize plus either Radius or precomputed positions, which GetPosition
 * reads by slot index.
 */
using System;
using UnityEngine;
using LandaVel;

[AddComponentMenu("GalleVia/Particle Item Count Display")] [ExecuteInEditMode]
public class ParticleItemCountDisplay : AdvancedMonoBehavior
{
	public enum EType
	{
		HorizontalBar,
		VerticalBar,
		Circle,
		Pyramid,
		Grid,
	}
	
	public ParticleEmitter ItemSlotFilledEmitter;
	public ParticleEmitter ItemSlotEmptyEmitter;
	public ParticleEmitter ItemSlotNewlyFilledEmitter;

	public EType Type;

	float ParticleSize;
	float Radius;
	bool CalculateSizeNeeded = true;

	internal int MaxItemCount
	{
		get { return _MaxItemCount; }
		set 
		{
			if( _MaxItemCount != value )
			{
				_MaxItemCount = value;
				RebuildNeeded = true;
				CalculateSizeNeeded = true;
			}
		}
	}
	public int _MaxItemCount = 10;


	internal int ItemCount
	{
		get { return _ItemCount; }
		set 
		{
			if( _ItemCount != value )
			{
				// need some new particles
				//
				if( ItemSlotNewlyFilledEmitter )
				{
					// Bursts only for slots that gain an item and are within capacity. Going from
					// 3 to 6 with a maximum of 10 emits at slots 3, 4 and 5, and a decrease emits
					// nothing.
					for( int i = _ItemCount; i < Mathf.Min( value, MaxItemCount ); ++i )
					{
						ItemSlotNewlyFilledEmitter.Emit( GetPosition(i), Vector3.zero, ParticleSize * ItemSlotNewlyFilledEmitter.maxSize, ItemSlotNewlyFilledEmitter.maxEnergy, Color.white );
					}					
				}
				
				_ItemCount = value;
				RebuildNeeded = true;
			}
		}
	}
	public int _ItemCount = 5;

	internal bool IsFull
	{
		get { return ItemCount >= MaxItemCount; }
	}


	
	public float ParticleSpacing = 1.0f;
	public float ItemSizeMultiplier = 1.0f;

	internal float Size
	{
		get { return _Size; }
		set 
		{
			if( _Size != value )
			{
				_Size = value;
				RebuildNeeded = true;
				CalculateSizeNeeded = true;
			}
		}
	}
	public float _Size = 10.0f;




	bool RebuildNeeded = true;
	public bool RebuildEachFrame;


	
	void CalculateSizes()
	{
		CalculateSizeNeeded = false;		
		
		switch( Type )
		{
		case EType.HorizontalBar:
		case EType.VerticalBar:
			// Size is split evenly across slots, so size 10 with 10 slots gives 1 per particle.
			ParticleSize = Size / MaxItemCount;
			break;
		case EType.Circle:
			ParticleSize = Size / MaxItemCount;
			ParticleSize *= 2.5f;
			Radius = Size * 0.5f;
			break;
		case EType.Pyramid:
			{
			ParticlePosiitons = new Vector3[MaxItemCount];
			int rows = 0;
			int curCol = 0;
			int rowDifferenceCheckCount = 0;
			for( int i= 0; i < MaxItemCount; ++i )
			{
				// Row r holds r items. Once a row is full, the next one starts and its first index
				// is recorded.
				if( curCol == rows )
				{
					curCol = 0;
					rows++;
					rowDifferenceCheckCount = i;
				}
				
				curCol++;
				
				ParticlePosiitons[i] = new Vector3(         curCol - rows * 0.5f, rows, 0 );				
			}
			
			// Centres the last, possibly partial row. For 4 items the x offsets are 0.5 | 0, 1 |
			// -0.5, and the last becomes 0.5 after adding (3 - 1) * 0.5, so the lone item sits
			// centred.
			for( int i = rowDifferenceCheckCount; i < MaxItemCount; ++i )
			{
				ParticlePosiitons[i].x += (rows - curCol) * 0.5f;
			}
			
			
			// One extra row in the divisor leaves a cell of margin, and the offset then centres
			// the shape on the object.
			rows++;
			float cellSize = Size/rows;
			Vector3 offset = new Vector3( 0.5f * cellSize, 0.5f * Size, 0 );

			for( int i = 0; i < MaxItemCount; ++i )
			{
				ParticlePosiitons[i].x *= cellSize;
				ParticlePosiitons[i].y *= cellSize;
				ParticlePosiitons[i] -= offset;
				// MultiplyVector applies the object's rotation and scale but not its position.
				ParticlePosiitons[i] = transform.localToWorldMatrix.MultiplyVector( ParticlePosiitons[i] );
				
			}
			
			ParticleSize = cellSize * 0.95f;
			}
			break;

		case EType.Grid:
			{
				ParticlePosiitons = new Vector3[MaxItemCount];
				// Columns are the rounded square root, and rows cover the rest. Ten items give 3
				// across and (10 + 2) / 3 = 4 down.
				int across = (int)( Mathf.Sqrt( MaxItemCount ) + 0.5f );
				int down = (MaxItemCount + across - 1) / across;

				int i = 0;
				
				Vector3 offset = new Vector3( (0.5f - 0.5f/across) * Size, (0.5f - 0.5f/down) * Size, 0 );

				Vector3 scaleFactor;
				
				if( transform.parent )
				{
					scaleFactor = transform.parent.lossyScale;
					
				}
				else
				{
					scaleFactor = Vector3.one;
				}

				scaleFactor = VectorMultiply( transform.localScale, scaleFactor );

				for( int x = 0; x < across; ++x )
				{
					for( int y = 0; y < down; ++y )
					{
						// Fills column by column. This break leaves only the inner loop, so the
						// remaining columns add nothing.
						if( i >= MaxItemCount )
						{
							break;
						}
						
						ParticlePosiitons[i] = new Vector3( x * Size / across, y * Size / down, 0 ) - offset;
						ParticlePosiitons[i] = VectorMultiply( ParticlePosiitons[i], scaleFactor );
						i++;
					}
				}
			
				ParticleSize = Size * transform.lossyScale.magnitude / down;
			}
			// Sits inside the Grid case only, so other shapes keep their unhalved size and ignore
			// ItemSizeMultiplier.
			ParticleSize *= 0.5f * ItemSizeMultiplier;
			break;

			
		}
	}
	
	void Update()
	{
		if( Application.isEditor || RebuildEachFrame )
		{
			RebuildNeeded = true;
			// In the editor, or with RebuildEachFrame, everything is recalculated every frame.
			// Otherwise the 50-second timer below forces a periodic rebuild.
			CalculateSizeNeeded = true;
		}
		
		if( RebuildNeeded )
		{
			Rebuild();
		}

		TimeSinceRebuild += Time.deltaTime;
		
		if( TimeSinceRebuild > 50 )
		{
			RebuildNeeded = true;
		}
	}
	
	float TimeSinceRebuild;

	
	Vector3 GetPosition( int index )
	{
		// Positions can be stale after a setter change, so they are refreshed before use.
		if( RebuildNeeded )
		{
			Rebuild();
		}

		Vector3 retVal = new Vector3();
		
		// Only warns. Pyramid and Grid then still index the position array.
		if( index >= MaxItemCount )
		{
			Log.Warning( "Accessing index out of range, index=" + index );
		}
		switch( Type )
		{
		case EType.HorizontalBar:
			retVal.x = ParticleSpacing * ParticleSize * index;
			break;
		case EType.VerticalBar:
			retVal.y = ParticleSpacing * ParticleSize * index;
			break;
		case EType.Circle:
			retVal.x = Radius;
			// Spreads slots evenly by angle, so with 4 slots, slot 1 sits at 90 degrees.
			retVal = VectorRotateZ( retVal, index/(float)MaxItemCount * 360 * Mathf.Deg2Rad );
			break;
		case EType.Pyramid:
		case EType.Grid:
			return ParticlePosiitons[index];
		}
		
		return retVal;
	}
	
	void SetupParticle( ref Particle particle, int index )
	{
		particle.color = Color.white;
		particle.position = GetPosition( index );
		particle.energy = 100;
		particle.size = ParticleSize;
	}
	
	Vector3[] ParticlePosiitons;


	void Rebuild()
	{
		// Cleared first because GetPosition calls Rebuild whenever the flag is set, which would
		// otherwise recurse.
		RebuildNeeded = false;
		TimeSinceRebuild = 0;
		if( CalculateSizeNeeded )
		{
			CalculateSizes();
		}
		
		if( ItemSlotFilledEmitter )
		{
			// Filled slots take indices 0 to ItemCount - 1. The empty emitter takes the rest up to
			// MaxItemCount, shifted to start at array index 0.
			Particle[] particles = new Particle[ItemCount];
			
			for( int i = 0; i < ItemCount; ++i )
			{
				SetupParticle( ref particles[i], i );
			}
			
			ItemSlotFilledEmitter.particles = particles;
		}
		
		
		if( ItemSlotEmptyEmitter )
		{
			Particle[] particles = new Particle[MaxItemCount - ItemCount];
			
			for( int i = ItemCount; i < MaxItemCount; ++i )
			{
				SetupParticle( ref particles[i-ItemCount], i );
			}
			
			ItemSlotEmptyEmitter.particles = particles;
		}
	}
	
}
