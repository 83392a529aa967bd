using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using LandaVel;


/// <summary>
/// Represents the overal collection of waves.
/// This is the thing that sits in the level, and spawns all
/// the enemies for all ways in the level differently.
/// </summary>
[AddComponentMenu( "Sentinels/Path Waves Manager" )]
public class PathWavesManager
	: AdvancedMonoBehavior
{
	// Critters that you don't evolve into.
	public UnitSizeSpawnPack DefaultGroundEnemies = new UnitSizeSpawnPack();
	public UnitSizeSpawnPack DefaultAirEnemies = new UnitSizeSpawnPack();

	public float OverallSpeedMultiplier = 1.0f;
	public float OverallHealthMultiplier = 1.0f;

	public float ContinuoutModeTimeBetweenWaves = 30.0f;

	[Serializable]
	public class Wave
	{
		internal PathWavesManager Owner;
		public float PreviewDifficultyEstimate = 0;
		public int ExtraMoneyAtStartOfWave = 0;
		public float NormalizedPowerIncreaseForThisLevel = 1;
	}

	/// <summary>
	/// Class to lazily compute a cached version of something, with a callback if it changes.
	/// </summary>
	public class CachedCalculation<T>
	{
		T LastValue;
		int LastFrameUpdate = 0;

		public delegate T Get();
		public delegate void OnChange( T newValue );

		public Get DefaultGetDelegate = null;
		public OnChange DefaultOnChangeDelegate = null;

		public T GetAndUpdate( Get getDelegate, OnChange onChangeDelegate )
		{
			// Recomputes at most once per frame. Later calls in the same frame return the stored
			// value, even if the values it depends on have since changed.
			if ( LastFrameUpdate != Time.frameCount )
			{
				LastFrameUpdate = Time.frameCount;
				T t = getDelegate();
				// The change callback fires only when the value differs from the stored one. The
				// first read fires only if the value differs from default(T).
				if ( !EqualityComparer<T>.Default.Equals(t,LastValue))
				{
					LastValue = t;
					if ( onChangeDelegate != null )
					{
						onChangeDelegate( t );
					}
					else if ( DefaultOnChangeDelegate != null )
					{
						DefaultOnChangeDelegate( t );
					}
				}
			}
			return LastValue;
		}

		public T GetAndUpdate()
		{
			return GetAndUpdate( DefaultGetDelegate, DefaultOnChangeDelegate );
		}

		public void Set( T v )
		{
			// Pushing the frame stamp back one frame forces GetAndUpdate to run again this frame,
			// so the new value is stored even if the getter already ran this frame.
			LastFrameUpdate = Time.frameCount - 1;
			GetAndUpdate( () => v, null );
		}

		// Lets you implicitly convert to the type
		public static implicit operator T( CachedCalculation<T> t )
		{
			// Returns the stored value without refreshing it, so it can be a frame old, or
			// default(T) before the first update.
			return t.LastValue;
		}

	}

	GameObject _EnemyPowerLevelDisplay;

	/// <summary>
	/// For previewing.
	/// </summary>
	internal float CurrentPreviewNormalizedTime = 0;

	CachedCalculation<float> _CurrentEnemyPowerLevel = new CachedCalculation<float>();

	internal float BaseEnemyPowerLevel = 1; /// Cached for faster calcs.
	internal float CurrentEnemyPowerLevel
	{
		get
		{
			return _CurrentEnemyPowerLevel.GetAndUpdate();
		}
	}

	#region level internal data.
	internal SentinelsLevel Level;

	[SerializeField]
	List<Wave> Waves = new List<Wave>(); /// Description of all the different levels.

	internal int NumWaves { get { return Waves.Count; } }

	internal List<SpawnedObjectInfo> CurrentLevelSpawnedObjectInfo = new List<SpawnedObjectInfo>();
	List<Creep> Creeps = new List<Creep>();
	internal int NumCreepsKilledThisWave = 0;
	internal int NumCreepsEscapedThisWave = 0;

	// That's how many you've got on screen right now.
	internal int NumCreepsThisWave { get { return CurrentLevelSpawnedObjectInfo.Count; } }
	// That's how many are still alive either spawned or
	// unspawned.
	internal int NumCreepsStillAlive { get { return NumCreepsThisWave - NumCreepsKilledThisWave; } }
	// That's how many you're currently playing against.
	internal int NumCreepsInPlay { get { return Creeps.Count; } }
	internal List<Creep> CreepsInPlay { get { return Creeps; } }

	/// <summary>
	/// How long, in seconds, this wave has been running.  For when we want the spawner to behave differently in different parts of
	/// the wave (like while floaties are in the air).
	/// </summary>
	internal float TimePassedForWave = 0;


	int _CurrentWave = -1;
	internal float TimeSinceSpawningWavesComplete = 0;

	/// <summary>
	/// Description of which formations and which sizes from each spawner are going to be spawned.
	/// </summary>
	internal List<Spawner.Wave> SpawnerWavesRunning = new List<Spawner.Wave>();

	[SerializeField]
	List<Spawner> Spawners = new List<Spawner>();
	#endregion

	[Serializable]
	public class Spawner
	{
		internal float FinalSpawnAndTraverseTime = 0;

		internal PathWavesManager Manager;

		public Path PathToSpawnFormations;
		public float OffsetAbovePath;
		internal PathFollower LastPathFollowerSpawned;
		internal SpawnedObjectInfo LastSOI;

		public EUnitType SpawnClass = EUnitType.Ground;
		public UnitSizeSpawnPack DefaultSpawnOverrides = new UnitSizeSpawnPack();
		public bool MiddlePathColor = false;
		internal bool SharingPath = false;

		internal float CurrentSpeedMultiplier = 1.0f;
		public EUnitSpeed SpeedClass = EUnitSpeed.Normal;

		bool PathsColorized = false;

		[Serializable]
		public class Wave
		{
			[SerializeField]
			internal PathWave _PathWave;
			[SerializeField]
			internal PathWave _InternalPathWave;

			public void AssureInternalPathWave()
			{
				// Keeps an existing internal wave. Otherwise it either clones the shared asset, so
				// edits don't touch the original, or starts a blank one.
				if (!_InternalPathWave)
				{
					if ( _PathWave )
					{
                        _InternalPathWave = (PathWave) UnityEngine.Object.Instantiate(_PathWave);
                    }
					else
					{
                        _InternalPathWave = ScriptableObject.CreateInstance<PathWave>();
                    }
                }
                _InternalPathWave.name = "Internal wave for " + Spawner.Name;
                Edit.Changed(_InternalPathWave,false);
            }

			public PathWave PathWave
			{
				get
				{
					// The internal copy takes priority over the assigned asset.
					if ( _InternalPathWave )
					{
						return _InternalPathWave;
					}
					if ( _PathWave )
					{
						return _PathWave;
					}
					return null;
				}
			}

			public void OnGUI( bool isSelected, bool vertical )
			{
				if ( !isSelected || !_InternalPathWave)
				{
					GUILayout.Label(vertical?
						("Wave Description for "+Spawner.Name):
						"Wave Description"
						);
					if (_InternalPathWave)
					{
						GUILayout.Label("<Using Internal Wave>");
					}
					else
					{
						_PathWave = Edit.ObjectField(_PathWave);
					}
				}
				if (isSelected)
				{
					if ( !_InternalPathWave )
					{
						if ( _PathWave ? GUILayout.Button("Copy for Internal Wave" ) : GUILayout.Button("Create Internal Wave"))
						{
							Edit.Changed( Manager, true );
							AssureInternalPathWave();
						}
					}
					else
					{
						GUILayout.Label("Internal Formation Editor for "+Spawner.Name);
						_InternalPathWave.OnGUIEditorWindow();
						if ( GUILayout.Button("Destroy Internal Wave"))
						{
							Edit.Changed( Manager, true );
							// Only the reference is dropped. The shared _PathWave that stays
							// assigned is used again from here on.
							_InternalPathWave = null;
						}
					}
				}
			}


			internal PathWavesManager Manager { get { return Spawner.Manager; } }

			/// <summary>
			/// Which is the next formation to spawn.
			/// It's an index into FormationsInWave.
			/// </summary>
			internal int WaveFormationIndexToSpawnNext = 0;

			/// <summary>
			/// This is generated fresh when we go into the action phase.
			/// It's the list of all the formations and nodes
			/// and path followers to use.
			/// </summary>
			internal List<SpawnedObjectInfo> FormationsInWave;


			internal Spawner Spawner = null;


			/// <summary>
			/// Have we loaded any formations for this wave for the spawn state machine?
			/// </summary>
			internal bool IsSpawned
			{
				get { return FormationsInWave != null; }
			}

			/// <summary>
			/// Whether we actually have a wave description and a path
			/// to spawn anything.
			/// </summary>
			internal bool IsValid
			{
				get
				{
					if (!Spawner.PathToSpawnFormations)
					{
						return false;
					}
					return true;
				}
			}

			/// <summary>
			/// Called to make sure the necessary FormationsInWave etc are created.
			/// </summary>
			internal void Spawn( PathWavesManager owner, Spawner spawner, int waveIndex )
			{
				WaveFormationIndexToSpawnNext = 0;
				FormationsInWave = new List<SpawnedObjectInfo>();
				// The spawn list is gathered and timed before Spawner is assigned; a wave without a
				// PathWave spawns nothing.
				if ( this.PathWave )
					this.PathWave.GatherSpawnInfo(spawner, FormationsInWave, false);

				owner.PrepareForSpawning(FormationsInWave, spawner,false, waveIndex);

				this.Spawner = spawner;
				// A wave whose spawner has no path is still marked spawned but never runs. IsDone
				// then stays false while FormationsInWave is non-empty.
				if ( IsValid )
				{

					owner.SpawnerWavesRunning.Add( this );
				}
			}

			/// <summary>
			/// Called when it's time to spawn some formations.
			/// </summary>
			internal void Update()
			{
				if ( Manager.IsAction || Manager.IsPreview )
				{
					/// We're not done yet...
					if ( !IsDone )
					{

						// The element is read before the index is checked. This is only safe
						// because IsDone has already ruled out an index past the end.
						SpawnedObjectInfo spawnInfo = FormationsInWave[WaveFormationIndexToSpawnNext];
						if ( WaveFormationIndexToSpawnNext < FormationsInWave.Count && spawnInfo.FormationSpawnTime <= this.Spawner.SpawnTime)
						{
							// We can spawn this now.
							UnitFormation formation = ( ( (GameObject) UnityEngine.Object.Instantiate(spawnInfo.Formation.gameObject)).GetComponent<UnitFormation>());

							PathFollower pf = formation.GetComponent<PathFollower>();
							if ( pf )
							{
								pf.PathToFollow = Spawner.PathToSpawnFormations;
								// Multiplies rather than assigns, so the prefab's own speed is
								// scaled by the spawner's speed class. Slow gives 0.6 times, Fast
								// gives 1.8 times.
								pf.PathTraverseSpeed *= Spawner.Speed;
								pf.OffsetAbovePath = Spawner.OffsetAbovePath;
								pf.FollowerToShadow = Spawner.LastPathFollowerSpawned;
								// The gap a formation keeps behind the one before it is its own
								// length plus the previous formation's length, then divided by the
								// path length so it becomes a fraction of the path. Lengths of 4
								// and 6 on a 100-unit path give 0.1.
								pf.FollowerToShadowMinimumNormalizedPathDistance = spawnInfo.FormationLength;
								if ( Spawner.LastSOI != null)
								{
									pf.FollowerToShadowMinimumNormalizedPathDistance += Spawner.LastSOI.FormationLength;
								}
								pf.FollowerToShadowMinimumNormalizedPathDistance /= pf.PathToFollow.PathPhysicalLength;
								pf.UpdateFollow();
								// Every later formation on this spawner shadows the one spawned
								// here. This link is kept across waves.
								Spawner.LastPathFollowerSpawned = pf;
								Spawner.LastSOI = spawnInfo;
							}
							Manager.FormationSpawned( Spawner, formation, spawnInfo );

							// Move onto the next spawn formation
							WaveFormationIndexToSpawnNext++;
						}


					}

				}
			}

			/// <summary>
			/// Whether all the formations for this wave have been spawned.
			/// </summary>
			internal bool IsDone
			{
				get
				{
					if ( FormationsInWave == null ) { return false; }
					if ( WaveFormationIndexToSpawnNext < FormationsInWave.Count ) { return false; }
					return true;
				}
			}

		}

		#region info for serialization
		/// <summary>
		/// This is the description for every single spawner as you
		/// progress through levels.  So you tell it
		/// that spawner 0 in level 1 has certain enemies,
		/// spawner 0 in level 2 has certain enemies and so on.
		/// </summary>
		public List<Wave> Waves = new List<Wave>();
		#endregion

		/// <summary>
		/// Quick helper to fetch the spawner's name.
		/// </summary>
		public string Name
		{
			get
			{
				if ( PathToSpawnFormations )
				{
					return PathToSpawnFormations.name;
				}
				return "Unnamed";
			}
		}

		#region Spawn Code
		/// <summary>
		/// How quickly the path traverses for this particular path and speed it has.
		/// </summary>
		public float Speed
		{
			get
			{
				switch ( SpeedClass )
				{
					case EUnitSpeed.Normal: return ( 1.0f ) * CurrentSpeedMultiplier;
					case EUnitSpeed.Slow: return ( 0.6f ) * CurrentSpeedMultiplier;
					case EUnitSpeed.Fast: return ( 1.8f ) * CurrentSpeedMultiplier;
				}
				return 1.0f;
			}
		}


		/// <summary>
		/// How long it takes to traverse this whole path.
		/// </summary>
		public float TraversePathTime
		{
			get 
			{
				if ( PathToSpawnFormations )
				{
					return PathToSpawnFormations.PathPhysicalLength / Speed;
				}
				return 0;
			}
		}		

		/// <summary>
		/// We can only spawn for as much as the current wave has been running!
		/// Duh.
		/// </summary>
		internal float SpawnTime
		{
			get { return Manager.TimePassedForWave; }
		}

		#endregion




		#region Spawner Functions






		public GameObject GetPrefab( EUnitSize size )
		{
			GameObject go = null;
			go = DefaultSpawnOverrides.GetPrefab(size);
			if (!go)
			{
				if (SpawnClass == EUnitType.Ground)
				{
					go = Manager.DefaultGroundEnemies.GetPrefab(size);
				}
				else
				{
					go = Manager.DefaultAirEnemies.GetPrefab(size);
				}
			}
			return go;
		}

		private void AssureLevelIndex( int index )
		{
			while ( index >= Waves.Count )
			{
				Waves.Add(new Wave());
			}
		}


		/// <summary>
		/// Creates a column of all these for a given spawner index.
		/// And returns true if you clicked Delete.  
		/// Note that this does not actually delete anything because you're in the process
		/// of iterating the list.
		/// </summary>
		/// <returns></returns>
		public bool OnGUIColumn()
		{
			bool delete = false;

			GUILayout.BeginHorizontal();
			GUILayout.Label("Spawner ");
			delete = GUILayout.Button("Delete");
			GUILayout.EndHorizontal();

			GUILayout.Label( "Path to use" );
			PathToSpawnFormations = Edit.ObjectField( PathToSpawnFormations );
			SpawnClass = ( EUnitType ) Edit.ENumPopup( SpawnClass, "Spawn Class" );
			MiddlePathColor = GUILayout.Toggle( MiddlePathColor, "Middle Path Color" );
			SpeedClass = ( EUnitSpeed ) Edit.ENumPopup( SpeedClass, "Speed Class" );

			GUILayout.Label( "Default Spawn Overrides" );
			DefaultSpawnOverrides.OnGUIIconBarChoose();

			return delete;
		}

		public void OnGUILevel( int displayedIndex, bool verticalDisplay )
		{
			AssureLevelIndex( displayedIndex );

			if ( displayedIndex < Waves.Count )
			{
				Wave wave = Waves[displayedIndex];
				wave.OnGUI(Manager.WaveListHandler.IsIndexSelected(displayedIndex),verticalDisplay );
			}
		}

		#endregion


		internal bool IsDone
		{
			get
			{
				// We check if the current wave is done because it doesn't matter how message the next one has!
				if ( Waves[Manager.CurrentWaveIndex] != null && !Waves[Manager.CurrentWaveIndex].IsDone )
				{
					return false;
				}
				return true;
			}
		}

		public Color PathColor
		{
			get
			{
				Color particleColor = Color.yellow;
				if ( SpawnClass == EUnitType.Ground )
				{
					particleColor = Color.cyan;
				}
				if ( MiddlePathColor )
				{
					particleColor = Color.green;
				}
				return particleColor;
			}
		}

		/// <summary>
		/// Happens once per frame.
		/// </summary>
		internal void Update()
		{
			// The first time through, configure the path particles, colors and textures for this spawner.
			if ( !PathsColorized )
			{
				// Set first so the path setup runs only once per spawner. SharingPath must already
				// be correct by then; Update sets it before calling Spawner.Update.
				PathsColorized = true;

				Color particleColor = PathColor;
                Texture2D texture;
                if ( SpawnClass == EUnitType.Ground )
				{
					texture = SharedLevelData.Singleton.MiscTextures.GroundUnitParticlePathTexture;
				}
                else
				{
					texture = SharedLevelData.Singleton.MiscTextures.AirUnitParticlePathTexture;
				}

				if (PathToSpawnFormations)
				{
					PathToSpawnFormations.gameObject.OnBranch<PathConstructor>(p => p.PathWorldOffset.y = OffsetAbovePath);
					PathToSpawnFormations.gameObject.OnBranch<PathParticleSpawner>(p =>
					{
						// only deal with the unit particle (ignore UnitParticleLine)
						if (p.name.StartsWith("UnitParticle"))
						{

							// If instructed to share the path, then only draw half as many particles,
							// and then configure the other half to be mirrored by an extra spawner with the other
							// color.
							if (SharingPath)
							{

								// A shared path splits its particles between two lines. The child
								// spawner takes the other half and is given this spawner's offset,
								// speed and path.
								p.NumParticles /= 2;
                                PathParticleSpawner ps = p;
                                p = ps.gameObject.Children().Get<PathParticleSpawner>().First();
                                p.particleEmitter.enabled = true;
                                // numParticles was divided already by 2 since there are two lines
                                p.NumParticles = ps.NumParticles;
                                p.OffsetY += OffsetAbovePath;
                                p.ParticleAnimationSpeed = ps.ParticleAnimationSpeed;
                                p.PathToSpawnFrom = ps.PathToSpawnFrom;
                            }
							else
							{
								p.OffsetY += OffsetAbovePath;
								// One particle for every 3 units of path, plus one. A 30-unit path
								// gets 11.
								p.NumParticles = ( int ) ( PathToSpawnFormations.PathPhysicalLength / 3.0f ) + 1;
								p.AdvanceByNormalizedDistanceBetweenParticles( 0.5f );
                            }


							p.ParticleAnimationSpeed = Speed;

							p.gameObject.OnBranchMaterials(
								m =>
								{
									m.Colorize(particleColor);
									// same thing with the texture for the unit particle (but not unit particle line)
									if (m.name.StartsWith("UnitParticle"))
                                    {
                                        m.mainTexture = texture;
                                    }
                                }
                            );
						}
					});
				}
			}
		}
	};

	#region Wave List Manager
	private GUIInlineListSelectionHandler<Wave> WaveListHandler = new GUIInlineListSelectionHandler<Wave>();
	#endregion


	#region Editor GUI
	public void OnGUIEditorWindow()
	{
		FixReferences();

		int columnWidth = 200;

		// Add/remove spawners
		GUILayout.BeginHorizontal();
		if ( GUILayout.Button( "Add Spawner" ) )
		{
			Spawners.Add( new Spawner { Manager = this } );
		}
		GUILayout.EndHorizontal();


		// Individual spawner configuration
		GUILayout.BeginHorizontal();
		Spawner selectedSpawner = null;
		// Works for vertical or horizontal mode
		int spawnerIndex = 1;
		foreach ( Spawner spawner in Spawners )
		{
			GUILayout.BeginVertical( GUILayout.Width( columnWidth ) );
			if ( spawner.OnGUIColumn() )
			{
				selectedSpawner = spawner;
			}
			spawnerIndex++;
			GUILayout.EndVertical();
		}
		GUILayout.EndHorizontal();
		if ( selectedSpawner != null )
		{
			// Removed after the loop so the list isn't changed while it is being iterated.
			Spawners.Remove( selectedSpawner );
		}


		// Ok, see horizontal view.  Actually we could make this a simple list thing
		// if you always called SimpleListHandler.SingleColumnTopToBottom
		// and if you made this the column you'd get a fairly nice simple list.
		// Wave selection
		WaveListHandler.ObjectList = Waves;
		WaveListHandler.ElementsPerLine = 1;
		WaveListHandler.DelegateListHandler = delegate( Wave wave )
		{
			bool isSelected = this.WaveListHandler.SelectedList.Contains( wave );
			bool verticalWaveDisplay = false;
			int index = WaveListHandler.ObjectList.IndexOf( wave );
			if ( isSelected )
			{
				foreach ( Spawner spawner in Spawners )
				{
					// Throws if a spawner has fewer wave entries than the list; entries are only
					// added as each column is drawn.
					if ( spawner.Waves[index] != null )
					{
						if ( spawner.Waves[index]._InternalPathWave )
						{
							verticalWaveDisplay = true;
						}
					}
				}
			}

			GUILayout.BeginVertical( GUILayout.Width( columnWidth ) );
			int levelIndex = Waves.IndexOf( wave );




			GUILayout.BeginHorizontal();
			GUILayout.Label("Wave "+(levelIndex+1)+", Difficulty "+((int)wave.PreviewDifficultyEstimate));
			GUILayout.EndHorizontal();




			//
			// Actual per-spawner configuration per level
			//
			if ( verticalWaveDisplay )
			{
				GUILayout.BeginVertical();
			}
			else
			{
				GUILayout.BeginHorizontal();
			}
			foreach ( Spawner spawner in Spawners )
			{
				if ( !verticalWaveDisplay )
				{
					GUILayout.BeginVertical( GUILayout.Width( columnWidth ) );
				}
				else
				{
					GUILayout.BeginVertical();
				}

				spawner.OnGUILevel( levelIndex, verticalWaveDisplay );
				// We're kind of done here.

				if ( !verticalWaveDisplay )
				{
					GUILayout.EndVertical();
				}
				else
				{
					GUILayout.EndVertical();
				}

				Global.GUIColorize(spawner.PathColor, () =>
				{
					GUI.Box(GUILayoutUtility.GetLastRect(),string.Empty);
				});
			}

			if ( verticalWaveDisplay )
			{
				GUILayout.EndVertical();
			}
			else
			{
				GUILayout.EndHorizontal();
			}


			if ( isSelected )
			{
				OnGUIWavePreview( index );
			}

			GUILayout.EndVertical();

		};

		GUIInlineListSelectionHandler<Wave>.OnModifySingleObjectDelegate modDelegate = ( w, modification ) =>
			{
				int index = Waves.IndexOf( w );

				switch ( modification )
				{
					case GUIInlineListSelectionHandler<Wave>.EModifications.MoveUp:
						foreach ( Spawner spawner in Spawners )
						{
							// Moving a wave also swaps each spawner's entry at the same index, so
							// the columns stay matched to their wave.
							var saveme = spawner.Waves[index - 1];
							spawner.Waves[index - 1] = spawner.Waves[index];
							spawner.Waves[index] = saveme;
						}
						break;

					case GUIInlineListSelectionHandler<Wave>.EModifications.MoveDown:
						foreach ( Spawner spawner in Spawners )
						{
							var saveme = spawner.Waves[index + 1];
							spawner.Waves[index + 1] = spawner.Waves[index];
							spawner.Waves[index] = saveme;
						}
						break;

				}
				return true;
			};

		// Add and remove levels
		GUILayout.BeginHorizontal();
		WaveListHandler.OnGUIListManagement( "Wave", modDelegate, this );
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		// Configure level list
		WaveListHandler.OnGUI();




		// Now configure default enemies for spawners that do not set certain
		// sizes.
		GUILayout.Label("Default Ground Enemies");
		DefaultGroundEnemies.OnGUIIconBarChoose();
		GUILayout.Label("Default Air Enemies");
		DefaultAirEnemies.OnGUIIconBarChoose();
	}

	private void OnGUIWavePreview( int index )
	{
		GUILayout.BeginVertical();

		Waves[index].PreviewDifficultyEstimate = 0;

		foreach ( Spawner spawner in Spawners )
		{
			PathWave wave = spawner.Waves[index].PathWave;

			bool isInternal = false;
			if (spawner.Waves[index]._InternalPathWave)
			{
				isInternal = true;
			}

			//
			// Generate a preview to show.
			List<SpawnedObjectInfo> list = new List<SpawnedObjectInfo>();

			// Hacky way of making the control be tall and show its area.
			GUILayout.BeginHorizontal( GUILayout.MinHeight( 25 ), GUILayout.ExpandWidth( true ) );
			GUILayout.Label( "" );
			GUILayout.EndHorizontal();

			Rect area = GUILayoutUtility.GetLastRect();

			Rect spawnerDisplayPos = new Rect(area);

			spawnerDisplayPos.x += 42;
			spawnerDisplayPos.width = 25;

			Global.GUIColorize( spawner.PathColor, () =>
			{
				GUI.Box( area, "" );
			} );

			int lastBlockIndex = -1;
			Rect formationPos = new Rect( spawnerDisplayPos );
			if ( wave )
			{
				wave.GatherSpawnInfo(spawner, list, false );
				PrepareForSpawning( list, spawner, true, index );
				foreach ( SpawnedObjectInfo soi in list )
				{
					if ( soi.BlockIndex != lastBlockIndex )
					{
						lastBlockIndex = soi.BlockIndex;
						// new block.  Show the increase/decrease buttons
						Rect wplusrect = new Rect(formationPos);
						if (lastBlockIndex > 0)
						{
							wplusrect.x += (21);
						}
						else
						{
							wplusrect.x -= 42;
						}
						wplusrect.width = 21;

						if (isInternal)
						{
							if (GUI.Button(wplusrect, "<"))
							{
								Edit.Changed(wave, true);
								// Delay is kept at zero or above. Only internal waves can be
								// edited, so shared assets are left unchanged.
								wave.FormationBlocksInWave[lastBlockIndex].DelayBeforeSpawn = Math.Max(wave.FormationBlocksInWave[lastBlockIndex].DelayBeforeSpawn - 1, 0);
							}
							wplusrect.x += 21;
							if (GUI.Button(wplusrect, ">"))
							{
								Edit.Changed(wave, true);
								wave.FormationBlocksInWave[lastBlockIndex].DelayBeforeSpawn++;
							}
						}

					}


					formationPos = new Rect( spawnerDisplayPos );
					// The preview puts one spawn second at 15 pixels.
					formationPos.x += ( 15 * soi.FormationSpawnTime );




					ObjectInfo fi = AdvancedMonoBehavior.Get<ObjectInfo>(soi.Formation);
					if (fi)
					{
						Global.GUIColorize(PathWave.GetColor(soi.Size), () =>
						{
							GUI.Label(formationPos, fi.Icon);
						});
					}
				}
			}
			else
			{
				GUILayout.Label( "No PathWave for " + spawner.Name );
			}
		}
		GUILayout.EndVertical();
	}
	#endregion

	/// <summary>
	/// Spawn any waves that are ready to spawn.
	/// This sets the spawn level for this wave to the current level.
	/// This function does not spawn the actually UnitFormations, it just calls
	/// the init in-waves so that nodes for creeps are created.
	/// </summary>
	private void SpawnCurrentWave()
	{
		if ( IsAllWavesSpawned ) 
		{
			return; 
		}
		
		foreach ( Spawner spawner in Spawners )
		{
			spawner.CurrentSpeedMultiplier = 1.0f;
			if ( !spawner.Waves[CurrentWaveIndex].IsSpawned )
			{
				spawner.Waves[CurrentWaveIndex].Spawn(this, spawner, CurrentWaveIndex);
			}
		}

		// Recalculate the traverse time for this wave.
		float timeToEnd = AverageSpawnerTraverseTime;
		foreach ( Spawner spawner in Spawners )
		{
			spawner.CurrentSpeedMultiplier = 1.0f;
		}

	}

	/// <summary>
	/// If TimePassedForWave is 50, and A way will get to its end in 80, while B will get to its end in 100, then A should take
	/// 150, while B should take 200.
	/// </summary>
	private float AverageSpawnerTraverseTime
	{
		get 
		{
			float sum = 0;
			int count = 0;
			foreach ( Spawner spawner in Spawners )
			{
				sum += spawner.FinalSpawnAndTraverseTime;
				count++;
			}
			// Divides by the number of spawners. With no spawners it is 0/0, which gives NaN.
			return sum / count;
		}
	}

	private float CurrentWaveTotalDurration
	{
		get
		{
			float max = 0;
			foreach ( Spawner spawner in Spawners )
			{
				max = Mathf.Max( max, spawner.FinalSpawnAndTraverseTime );
			}
			// The wave lasts until its slowest spawner's last formation has crossed its path, plus
			// the continuous-mode pause.
			return max + TimeBetweenEndOfWaveAndNext;
		}
	}

	/// <summary>
	/// Whether or not everything has been spawned for the spawn state machine.
	/// This means that there might still be some unit formations moving.
	/// When this is true, a new wave can begin.  When this is false, the waves
	/// are still spawning.
	/// </summary>
	internal bool IsWaveDone
	{
		get
		{
			foreach ( Spawner spawner in Spawners )
			{
				if ( !spawner.IsDone )
				{
					return false;
				}
			}
			foreach ( Spawner.Wave spawnWave in SpawnerWavesRunning )
			{
				if ( !spawnWave.IsDone )
				{
					return false;
				}
			}

			// If we're in continuous mode, we're done if it's been long enough that the spawner-spawned units can go onto the next
			// wave, and there's still another wave left to spawn (the last wave is a special case used to actually generate the difficulty scaling
			// boss).
			if ( SentinelsLevel.IsContinuousMode && TimeSinceSpawningWavesComplete > TimeBetweenEndOfWaveAndNext && !IsAllWavesSpawned )
			{
				return true;
			}

			if ( NumCreepsInPlay > 0 )
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Have all the waves spawned for a level?
	/// </summary>
	public bool IsAllWavesSpawned
	{
		get
		{
			if ( CurrentWaveIndex >= Waves.Count ) { return true; }

			// Now, our phony loop level at the end is not really spawned, we still
			// need to timeout after a while.
			if ( CurrentWaveIndex == Waves.Count - 1 )
			{
				if ( TimeSinceSpawningWavesComplete > 0 )
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Resets the wave to zero.
	/// </summary>
	internal void ResetCurrentWave()
	{
		TimePassedForWave = 0;
		// Tell all spawners to reset, this is necessary when you're dying and reverting
		// in a level.
		foreach ( Spawner spawner in Spawners )
		{
			foreach ( Spawner.Wave spawnerwave in spawner.Waves )
			{
				spawnerwave.WaveFormationIndexToSpawnNext = 0;
				spawnerwave.FormationsInWave = null;
			}
		}
		SpawnerWavesRunning.Clear();
	}


	internal int CurrentWave
	{
		get { return _CurrentWave; }
		set
		{
			if ( _CurrentWave != value )
			{
				_CurrentWave = value;
				// Setting a new wave rebuilds the whole spawn list, so NumCreepsThisWave and
				// CurrentWaveTotalDifficulty describe the new wave. Killed count and wave time
				// restart from zero, but NumCreepsEscapedThisWave is not reset here. Setting the
				// same value again does nothing, so money is never granted twice for one wave.
				CurrentLevelSpawnedObjectInfo = new List<SpawnedObjectInfo>();
				GatherSpawnInfo( CurrentLevelSpawnedObjectInfo, true );
				NumCreepsKilledThisWave = 0;
				TimePassedForWave = 0;
				// Uses CurrentWaveIndex, which reads _CurrentWave, so the field must be assigned
				// before this line.
				if ( Waves[CurrentWaveIndex].ExtraMoneyAtStartOfWave > 0 )
				{
					SentinelsLevel.Running.IncrementMoney( Waves[CurrentWaveIndex].ExtraMoneyAtStartOfWave );
				}
				Debug.Log( "Calculated spawned object info, num this wave=" + CurrentLevelSpawnedObjectInfo.Count );

				// Enemy power grows by 18% per wave, compounding on the unwrapped wave number.
				// Wave 0 gives 1.0, wave 5 gives about 2.29 and wave 10 about 5.23. It keeps
				// growing after CurrentWaveIndex wraps back to the first wave.
				BaseEnemyPowerLevel = Mathf.Pow( 1.18f, _CurrentWave );
				TimeSinceSpawningWavesComplete = 0;
			}
		}
	}

	/// <summary>
	/// Once you wrap past end of actual waves, start back with the targets from the beginning.
	/// </summary>
	internal int CurrentWaveIndex { get { return CurrentWave - ( CurrentWave / Waves.Count ) * Waves.Count; } }



	/// <summary>
	/// Get info out of the pathWaves.  Since a wave is spawning across multiple 
	/// locations for a spawner, we'll use the current wave to pick the PathWave object
	/// to use for each spawner, then we'll use the spawner's attributes to override a 
	/// few things in the spawned objects.
	/// </summary>
	/// <param name="list">Collection to store the SpawnedObjectInfo's in.</param>
	/// <param name="includeFormationNodes"></param>

	public void GatherSpawnInfo( List<SpawnedObjectInfo> list, bool includeFormationNodes )
	{
		foreach ( Spawner spawner in Spawners )
		{
			Spawner.Wave w = spawner.Waves[CurrentWaveIndex];
			if ( w != null && w.PathWave != null )
			{
				w.PathWave.GatherSpawnInfo(
					spawner,
					list, includeFormationNodes );
			}

		}
	}


	/// <summary>
	/// Calculate the length of time
	/// it will take a spawner to place the last unit formation on the path.
	/// 
	/// This (theoretically) assumes the spawners have been reset.
	/// This is useful to calculate how much to speed up a spawner so that
	/// it fits the desired spawn time.
	/// </summary>
	/// <param name="list">Not shared for all spawners
	/// because it might modify the FormationSpawnTime    
	/// MOAR THOUGHTS:  This function really has to be supplied to the Spawner class,
	/// as in it should be from the definition of Waves list, not this spawn function.
	/// We should only call this during editor time.</param>
	internal void PrepareForSpawning( List<SpawnedObjectInfo> list, Spawner spawner, bool forPreview, int waveIndex )
	{
		spawner.FinalSpawnAndTraverseTime = 0;
		foreach ( SpawnedObjectInfo soi in list )
		{
			// Latest spawn time plus the time to cross the whole path, taking the slowest
			// formation. Spawn times of 2 and 10 on a 50-second traverse give 60.
			spawner.FinalSpawnAndTraverseTime =
				Math.Max
				( spawner.FinalSpawnAndTraverseTime, spawner.TraversePathTime + soi.FormationSpawnTime );
		}

		if ( forPreview )
		{
			foreach ( SpawnedObjectInfo soi in list )
			{
				// This only adds. Callers must zero the estimate first, as OnGUIWavePreview does.
				Waves[waveIndex].PreviewDifficultyEstimate += soi.EstimatedDifficulty;
			}
		}
	}


	/// <summary>
	/// Information about new a spawned creep/unit.
	/// One for each node.
	/// </summary>
	public class SpawnedObjectInfo
	{
		public PathWave PathWave;
		public GameObject FormationNode;
		public UnitFormation Formation;
		public EUnitSize Size;
		public int BlockIndex;
		public float FormationSpawnTime;
		public float FormationLength;
		// estimated difficulty of this one unit.  Note that there can be
		// multiple units per node.
		public float EstimatedDifficulty
		{
			get
			{
				float difficulty = 1.0f;
				switch ( Size )
				{
					case EUnitSize.Small: difficulty = 0.4f; break;
					case EUnitSize.Medium: difficulty = 1.0f; break;
					case EUnitSize.Large: difficulty = 3.0f; break;
					case EUnitSize.Boss: difficulty = 6.0f; break;
				}
				// Applies the formation multiplier only to entries with no node, so per-node
				// entries aren't multiplied twice.
				if ( !FormationNode && Formation )
				{
					difficulty *= Formation.EstimatedDifficultyMultiplier;
				}
				return difficulty;
			}
		}
	}

	public List<UnityEngine.Object> ObjectsToSetDirty
	{
		get
		{
			List<UnityEngine.Object> outList = new List<UnityEngine.Object>();
			foreach ( Spawner spawner in Spawners )
			{
				foreach ( Spawner.Wave wave in spawner.Waves )
				{
					if ( wave.PathWave )
					{
						outList.Add( wave.PathWave );
					}
				}
			}
			return outList;
		}
	}


	internal void FormationSpawned( Spawner spawner, UnitFormation formation, SpawnedObjectInfo spawnInfo )
	{
		GameObject prefab = spawner.GetPrefab( spawnInfo.Size );
		float scale = prefab.GetComponent<Creep>().FormationScale;

		formation.gameObject.transform.localScale = new Vector3( scale, scale, scale );

		PathFollower pathFollower = formation.Get<PathFollower>();
		float verticalOffset = prefab.GetComponent<Creep>().OffsetAboveFollowNode;
		// Raises the follower by the creep's offset, and the creep body is also raised by the same
		// amount below.
		pathFollower.OffsetAbovePath += prefab.GetComponent<Creep>().OffsetAboveFollowNode;

		foreach ( GameObject node in formation.Nodes )
		{
			GameObject newCritter = ( GameObject ) Instantiate( prefab );
			newCritter.Get<UnitFormationFollower>().Setup( formation, node );
			newCritter.name = prefab.name + " on FN " + node.name + " path " + spawner.PathToSpawnFormations.name;
			Creep Creep = newCritter.Get<Creep>();
			if ( pathFollower )
			{
				Creep.StartingVelocityToApply = Creep.transform.forward * pathFollower.PathTraverseSpeed;
			}
			Creep.Power = CurrentEnemyPowerLevel;
			// Kill energy is this creep's share of the wave's difficulty, out of 50 in total. A
			// 0.4 creep in a wave of 8 gives 2.5.
			Creep.EnergyFromKill = ( spawnInfo.EstimatedDifficulty / CurrentWaveTotalDifficulty() ) * 50.0f;
			Creep.transform.position += Vector3.up * verticalOffset;
			Creeps.Add( Creep );
		}
	}

	/// <summary>
	/// Total difficulty for all creeps ni the current wave.
	/// </summary>
	/// <returns></returns>
	public float CurrentWaveTotalDifficulty()
	{
		float sum = 0;
		foreach ( SpawnedObjectInfo so in CurrentLevelSpawnedObjectInfo )
		{
			sum += so.EstimatedDifficulty;
		}
		return sum;
	}

	#region MonoBehavior Implementation

	private void FixReferences()
	{
		foreach ( Spawner spawner in Spawners )
		{
			spawner.Manager = this;
			foreach ( Spawner.Wave wave in spawner.Waves )
			{
				wave.Spawner = spawner;
			}
		}
	}

	private void Start()
	{
		FixReferences();
		// Arbitrary.  Assumed to be based on player strenght.
		BaseEnemyPowerLevel = 1.0f;
		// FixReferences must run before this, since the setter reads spawner waves through their
		// Manager links.
		CurrentWave = 0;

		_CurrentEnemyPowerLevel.DefaultGetDelegate = delegate
		{
			return BaseEnemyPowerLevel * SentinelsLevel.Running.CreepPowerMultiplierFromBait;
		};

		_CurrentEnemyPowerLevel.DefaultOnChangeDelegate = delegate( float v )
		{
			if ( !_EnemyPowerLevelDisplay )
			{
				_EnemyPowerLevelDisplay = this.Find( "CreepPowerTextDisplay" );
			}
			if ( _EnemyPowerLevelDisplay )
			{
				_EnemyPowerLevelDisplay.OnBranch<TextMesh>( t =>
				{
					t.text = Global.MultiplierToIntPercentage((float)_CurrentEnemyPowerLevel).FormatForScore()+"%";
				} );
			}
		};
	}

	/// <summary>
	/// Normalized between zero and one.  One if the wave is done, otherwise, how long we have been in this wave
	/// versus how long the current wave is expected to spawn and run.
	/// </summary>
	internal float CurrentWaveTimeNormalized
	{
		get
		{
			if ( IsWaveDone ) { return 1.0f; }
			if ( CurrentWaveTotalDurration == 0 ) { return 0;
			}
			return ( Mathf.Clamp01( TimePassedForWave/CurrentWaveTotalDurration ) );
		}
	}


	internal float TimeBetweenEndOfWaveAndNext
	{
		get
		{
			if ( SentinelsLevel.IsContinuousMode )
			{
				return ContinuoutModeTimeBetweenWaves;
			}
			return 0;
		}
	}

	bool IsAction
	{
		get
		{
			if ( Level && Level.Phase == SentinelsLevel.EPhase.Action ) { return true; }
			return false;
		}
	}

	bool IsPreview
	{
		get
		{
			if ( Level && Level.PreviewingEnemies ) { return true; }
			return false;
		}
	}

	private void Update()
	{

		BaseGameManager.DebugInfoForThisFrame.Add("CurrentWaveTimeNormalized="+CurrentWaveTimeNormalized);
		// If we're in action mode or we're trying to preview, then we're running.
		if (IsAction || IsPreview || SentinelsLevel.Running.IsGameOver)
		{
			TimePassedForWave += Time.deltaTime;
			SpawnCurrentWave();

			// Update Spawner waves.  Do this before updating spawners because this
			// is what causes the spawners to spawn new things.
			bool allWavesDone = true;
			foreach ( Spawner.Wave wave in SpawnerWavesRunning )
			{
				wave.Update();
				if ( !wave.IsDone )
				{
					allWavesDone = false;
				}
			}

			if ( allWavesDone )
			{
				TimeSinceSpawningWavesComplete += Time.deltaTime;
			}

			// After spawn waves, before spawners, update CreepInformaiton
			// List and check the delete queue.
			for ( int i = Creeps.Count - 1; i >= 0; i-- )
			{
				Creep Creepinfo = Creeps[i];
				if ( Creepinfo != null )
				{
					// Deleting a particle that the player ran into should have a serious
					// effect on the game...
					if ( !Creepinfo.IsAlive )
					{
						Creeps.Remove( Creepinfo );
						NumCreepsKilledThisWave++;
					}
					else if (Creepinfo.IsAbleToEscape)
					{
						Creeps.Remove(Creepinfo);
						Creepinfo.Escape();
						NumCreepsEscapedThisWave++;
					}
				}
				else
				{
					Creeps.RemoveAt( i );
				}
			}
		}
		else
		{
			// Reading the property keeps the cached power level and its on-screen display updated
			// while not running.
			float force =  CurrentEnemyPowerLevel;
		}


		// Setting up the sharing part of the spawners is crude from
		// O(n^2).
		List<Path> alreadySet = new List<Path>();
		foreach( Spawner s1 in Spawners )
		{
			// Every spawner after the first on the same path is marked as sharing it. Spawners
			// with no path are treated as sharing a null path.
			if ( alreadySet.Contains( s1.PathToSpawnFormations ) )
			{
				s1.SharingPath = true;
			}
			else
			{
				alreadySet.Add( s1.PathToSpawnFormations );
			}
		}

		// Update spawners.
		foreach ( Spawner spawner in Spawners )
		{
			spawner.Update();
		}
	}

	#endregion
}
