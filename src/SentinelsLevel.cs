/*
 * Runs one level of a tower-defense game. It owns the Building, Action and Report phase cycle, the
 * city shield, score, money and wave counters with their on-screen text, and the level's
 * immediate-mode GUI. Start sets up commanders, adjustments and starting values, then registers
 * this component as the static manager that structures and temporary buffs call back for kill
 * events, buff scaling and effect prefabs. Update drives phase transitions each frame, pays bounty
 * in continuous mode, handles clicks for turret control and priority targets, and sets time scale
 * and music energy. Phase changes start coroutines that show stacked report text and then advance
 * the phase; Report plus one is a value outside the enum, and Update's default branch turns it
 * into the next wave's Building phase.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LandaVel;

/// <summary>
/// Level controller that acts as Structure.IManagement and TemporaryBuff.IManagement once Start has
/// assigned it to their ManagerStatic fields.
/// </summary>
[AddComponentMenu("Sentinels/Level")]
public class SentinelsLevel : AdvancedMonoBehavior, Structure.IManagement, TemporaryBuff.IManagement
    {
        /// <summary>
        /// Holder for the running level, read through the Running property by static code such as
        /// IsActionInProgress and the buff DamageScale.
        /// </summary>
        internal static Singleton<SentinelsLevel> _Running = new Singleton<SentinelsLevel>();

        /// <summary>
        /// Static, so the value is shared by all code that reads SentinelsLevel.IsContinuousMode.
        /// When true, waves run without stopping: action is always in progress, bounty is paid
        /// every frame, and the report phase advances at once.
        /// </summary>
        public static bool IsContinuousMode = false;
        /// <summary>
        /// The editor-only fields below are read only when Application.isEditor is true; Update and
        /// Start apply them.
        /// </summary>
        public int MinimumWaveInEditor;
        public bool ContinuousModeInEditor;
        public bool AlwaysRichInEditor;
        public bool AlwaysMaxShieldInEditor;

        /// <summary>
        /// Phases advance in declaration order through Phase = Phase + 1, so the order of these
        /// members matters.
        /// </summary>
        public enum EPhase
        {
            Building,
            Action,
            Report,
        }

        bool Structure.IManagement.IsBuilding
        {
            get
            {
                 // Structures count as being built whenever placement is not disabled; Update sets
                 // that flag per phase.
                 return !StructurePlacementHandler.IsBuildingDisabled; 
            }
        }
        void Structure.IManagement.OnOwnerlessEvent(Structure.EEvent e, object param)
        {
            // Kill events carry the dead object as param; only objects with a Creep component are
            // handled.
            GameObject o = param as GameObject;
            switch (e)
            {
                case Structure.EEvent.Kill:
                    {
                        if (o.GetComponent<Creep>())
                        {
                            Creep creep = o.GetComponent<Creep>();
                            if (creep)
                            {
                                // A killer that maps to no structure gives no buff.
                                Structure killStructure = Structure.Get(creep.ThingThatKilledMe);
                                // Structure.Get maps the creep's killer to its Structure, so a
                                // kill only feeds the buff of the structure responsible.
                                if (killStructure && killStructure.BuffOnKill.IsActive)
                                {
                                    // The buff amount scales with the creep's maximum cumulative
                                    // damage and shrinks with its power: 200 damage on a creep of
                                    // power 4 gives 50 times DurrationToDamageScale.
                                    killStructure.BuffOnKill.Apply(killStructure, creep.Damage.CurrentModel.MaximumCumulativeDamage * TemporaryBuff.DurrationToDamageScale / creep.Power);

                                }

                            }
                        }
                    }
                    break;
            }
        }

        float TemporaryBuff.IManagement.DamageScale
        {
            get
            {
                // Buff strength follows the current wave's enemy power level, so buffs applied in
                // later waves scale up with the enemies.
                return Running.EnemyPowerLevel;
            }
        }
        void TemporaryBuff.IManagement.SetEnabled(TemporaryBuff buff, bool isEnabled)
        {
            // Only PriorityTarget buffs have side effects here; other buff types pass through
            // unchanged.
            if (buff.type == TemporaryBuff.EType.PriorityTarget)
            {
                if (buff.GetComponent<Target>())
                {
                    // Disabling the buff clears the Target flag as well, so toggling the buff off
                    // removes priority targeting.
                    buff.GetComponent<Target>().IsPriorityTarget = isEnabled;
                }
                if (isEnabled && buff.GetComponent<Creep>())
                {
                    Creep creep = buff.GetComponent<Creep>();
                    // On enable, the buff's visual effect copies the creep's EffectScale so the
                    // marker matches the creep's size.
                    buff.EffectScale = creep.EffectScale;
                }
            }
        }
        GameObject TemporaryBuff.IManagement.EffectPrefab(TemporaryBuff.EType type)
        {
            // MoraleBoost, Haste and PriorityTarget have prefabs from the shared level data; any
            // other type gets null.
            switch (type)
            {
                case TemporaryBuff.EType.MoraleBoost:
                    return SharedLevelData.Singleton.TemporaryBuffs.StructureMoraleBoost;
                case TemporaryBuff.EType.Haste:
                    return SharedLevelData.Singleton.TemporaryBuffs.StructureHaste;
                case TemporaryBuff.EType.PriorityTarget:
                    return SharedLevelData.Singleton.TemporaryBuffs.PriorityTarget;
                default:
                    return null;
            }
        }

//---------------------------------------------------------------------------------------------
//	MARK: Singleton
//---------------------------------------------------------------------------------------------

        internal static SentinelsLevel Running
        {
            get
            {
                // Converts the singleton holder to the level instance; every static accessor in
                // this class goes through here.
                return (SentinelsLevel)_Running;
            }
        }

//---------------------------------------------------------------------------------------------
//	MARK: General
//---------------------------------------------------------------------------------------------

        public List<Commander> Commanders = new List<Commander>();
        /// <summary>
        /// Start replaces these prefab references with child instances, and Update later copies
        /// them once into the placement handler.
        /// </summary>
        public List<SentinelsAdjustment> AvailableAdjustments = new List<SentinelsAdjustment>();
        public bool IsReadyForAction
        {
            get
            {
                // Action can only start after at least one structure is built; continuous mode and
                // ReportUntilStructureBuilt both poll this.
                if (StructurePlacementHandler.Singleton.BuiltStructures.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }
        public static bool IsActionInProgress
        {
            get
            {
                // In continuous mode action counts as always running, whatever the current phase
                // value is.
                if (IsContinuousMode)
                {
                    return true;
                }
                if (Running.Phase == EPhase.Action)
                {
                    return true;
                }
                return false;
            }
        }
        private GameObject _CityHealthDisplay;
        private int _CityHealth = 0;
        /// <summary>
        /// Snapshot taken when the Action phase starts; PhaseReportCoroutine compares it with
        /// CityHealth to report shield damage.
        /// </summary>
        private int CityHealthAtWaveStart = 0;
        public int CityHealth
        {
            get { return _CityHealth; }
            set
            {
                // Capped at 100 from above only, so negative values pass through; a value below
                // zero is what IsFailed treats as the city falling. Setting 120 stores 100.
                _CityHealth = Math.Min(value, 100);
                // The display object is looked up by name once and cached; if it is missing, the
                // setter still stores the value.
                if (!_CityHealthDisplay)
                    _CityHealthDisplay = this.Find("CityHealthDisplay");
                if (_CityHealthDisplay)
                {
                    string text = Global.FormatForScore(_CityHealth) + "%";
                    if (_CityHealth < 0)
                    {
                        // Below zero the display shows a fixed word instead of a negative
                        // percentage.
                        text = "DESTROYED";
                    }
                    _CityHealthDisplay.OnBranch<TextMesh>((TextMesh t) =>
                      {
                          t.text = text;
                      });
                }
            }
        }
        public float NormalizedCityHealth
        {
            get
            {
                // Maps the 0 to 100 shield to 0.0 to 1.0: 75 gives 0.75. Update uses this for
                // music mood.
                return _CityHealth / 100.0f;
            }
        }
        private GameObject _ScoreDisplay;
        /// <summary>
        /// Starts at -1 so that Start's assignment of 0 differs and refreshes the display.
        /// </summary>
        private int _Score = -1;
        public int Score
        {
            get { return _Score; }
            set
            {
                _Score = value;
                if (!_ScoreDisplay)
                    _ScoreDisplay = this.Find("ScoreTextDisplay");
                if (_ScoreDisplay)
                {
                    _ScoreDisplay.OnBranch<TextMesh>((TextMesh t) =>
                    {
                        t.text = Global.FormatForScore(_Score);
                    });
                }
            }
        }
        private GameObject _WaveDisplay;
        private int _Wave = -1;
        public int Wave
        {
            get { return _Wave; }
            set
            {
                // Update assigns Wave every frame, so this early return keeps the structure-list
                // rebuild and score submission to once per actual change.
                if (_Wave == value)
                {
                    return;
                }
                _Wave = value;
                if (WaveManager)
                {
                    // Wave is 1-based for display while the wave manager counts from 0: Wave 3
                    // sets CurrentWave 2.
                    WaveManager.CurrentWave = Wave - 1;
                }
                if (!_WaveDisplay)
                    _WaveDisplay = this.Find("WaveTextDisplay");
                if (_WaveDisplay)
                {
                    _WaveDisplay.OnBranch<TextMesh>((TextMesh t) =>
                    {
                        // Shows e.g. "3 of 10" using the wave manager's total wave count.
                        t.text = Global.FormatForScore(_Wave) + " of " + WaveManager.NumWaves;
                    });
                }
                StructurePlacementHandler.Singleton.RebuildBuildableStructuresList();
                SubmitScore();
            }
        }

    public  int StartingPlayerMoney = 250;

    public void IncrementScore(int score)
        {
            // Points are ignored once the city has fallen, and are multiplied otherwise: 50 with
            // multiplier 2 adds 100.
            if (!Running.IsFailed)
                Score += score * ScoreMultiplier;            
        }
        public void IncrementMoney(int money)
        {
            PlayerMoney += money;            
        }
        LandaVel.AdvancedInt _ScoreMultiplier = new LandaVel.AdvancedInt();
        public int ScoreMultiplier
        {
            get
            {
                return _ScoreMultiplier.Value;
            }
            set
            {
                _ScoreMultiplier.Value = value;
            }
        }
        LandaVel.AdvancedFloat _CreepPowerMultiplierFromBait = new LandaVel.AdvancedFloat();
        public float CreepPowerMultiplierFromBait
        {
            get
            {
                return _CreepPowerMultiplierFromBait.Value;
            }
            set
            {
                _CreepPowerMultiplierFromBait.Value = value;
            }
        }

//---------------------------------------------------------------------------------------------
        public	 float CreepBaseHealthMultiplier = 1.0f;
		/// <summary>
		/// Extra bounty factor applied last in EnemyBountyMultiplier; Start resets it to 1.
		/// </summary>
		LandaVel.AdvancedFloat _BountyMultiplier = new LandaVel.AdvancedFloat();
		public float BountyMultiplier 
		{
			get
			{
				return _BountyMultiplier.Value;		
			}
			set
			{
				_BountyMultiplier.Value = value;
			}
		}
		public float CurrentCreepPower
		{
			get
			{
				return WaveManager.CurrentEnemyPowerLevel;
			}
		}
        /// <summary>
        /// Bounty accumulates here as a float; continuous mode pays whole units each frame in
        /// Update, otherwise PhaseReportCoroutine pays it at the wave report.
        /// </summary>
        internal float BountyToAward;
        internal float EnergyToAward;
        private int _PlayerMoney = -1;
        public int PlayerMoney
        {
            get { return _PlayerMoney; }
            set
            {
                _PlayerMoney = value;
                if (!_PlayerMoneyDisplay)
                    _PlayerMoneyDisplay = this.Find("MoneyTextDisplay");

                if (_PlayerMoneyDisplay)
                {
                    _PlayerMoneyDisplay.OnBranch<TextMesh>((TextMesh t) =>
                    {
                        t.text = Global.FormatForScore(_PlayerMoney);
                    });
                }
            }
        }
        internal List<Creep> CreepsSelectedForTargeting = new List<Creep>();
        private GameObject _PlayerMoneyDisplay;
        /// <summary>
        /// Turning preview on or off resets the current wave and destroys all preview creeps, so
        /// stale preview units never carry into the next state.
        /// </summary>
        private bool _PreviewingEnemies = false;
        public bool PreviewingEnemies
        {
            get { return _PreviewingEnemies; }
            set
            {
                if (_PreviewingEnemies != value)
                {
                    _PreviewingEnemies = value;
                    // The reset happens before the preview creeps are destroyed, on both enabling
                    // and disabling.
                    WaveManager.ResetCurrentWave();
                    foreach (Creep c in Creep.ForPreview)
                    {
                        // Entries may already be destroyed, so each is checked before Destroy; the
                        // list is then emptied regardless.
                        if (c)
                        {
                            Destroy(c.gameObject);
                        }
                    }
                    Creep.ForPreview.Clear();
                }
            }
        }
        /// <summary>
        /// Index chosen by the time-management radio buttons, forced by Update during Report, and
        /// reset to 0 on most phase changes.
        /// </summary>
        private int TimeProgressSetting = 0;
		public float CurrentSpeedMultiplier
		{
			get 
			{
				// Setting 0 runs at normal speed, 1 at double speed and 2 at six times; any other
				// value falls back to 1.
				if(TimeProgressSetting == 1)
				{
					return 2.0f;
				}	
				else if(TimeProgressSetting == 2)
				{
					return 6.0f;
				}	
				return 1;
			}
		}

//---------------------------------------------------------------------------------------------
//	MARK: Report Phase
//---------------------------------------------------------------------------------------------
        private SentinelsLevel.EPhase _Phase = SentinelsLevel.EPhase.Building;
        /// <summary>
        /// Set at the end of GameOverCoroutine; OnGUIDelegate shows the level-select button only
        /// after that.
        /// </summary>
        private bool IsReadyToReturnToMainMenu = false;

        private void SubmitScore()
        {
            if (LevelInfo)
            {
                // Keeps the best score ever reached for this level and saves it immediately; it
                // runs on every wave change and every Report phase.
                LevelInfo.CurrentPlayerProgress.HighestScore = Mathf.Max(LevelInfo.CurrentPlayerProgress.HighestScore, Score);
                LevelInfo.SaveProgress();
            }
        }

        internal SentinelsLevel.EPhase Phase
        {
            get
            {
                return _Phase;
            }
            set
            {
                // Side effects run only on a real change, so assigning the current phase again
                // does nothing.
                if (_Phase != value)
                {
                    _Phase = value;
                    switch (value)
                    {
                        case EPhase.Action:
                            // The shield value is recorded at wave start for the damage line in
                            // the report.
                            CityHealthAtWaveStart = CityHealth;
                            PreviewingEnemies = false;
                            if (!IsContinuousMode)
                            {
                                this.TimeProgressSetting = 0;
                            }
                            // Preview is turned off first, which resets the wave itself, and then
                            // the wave is reset again for the real run.
                            WaveManager.ResetCurrentWave();
                            break;
                        case EPhase.Building:
                            if (!IsContinuousMode)
                            {
                                this.TimeProgressSetting = 0;
                            }
                            break;
                        case EPhase.Report:
                            SubmitScore();
                            if (IsGameOver)
                            {
                                // On game over the regular report is skipped entirely and the
                                // phase stays at Report, which keeps the return button reachable.
                                StartCoroutine(GameOverCoroutine());
                            }
                            else
                            {
                                if (!IsContinuousMode)
                                {
                                    this.TimeProgressSetting = 0;
                                }

                                if (IsContinuousMode)
                                {
                                    Report("Commander Ammo Received", Color.white, 0.6f, 2.0f);
                                    foreach(Commander commander in Commanders)
                                    {
                                        commander.ResupplyAmmo(100);
                                    }
                                    // Moves to the value after Report, which has no enum member;
                                    // the nested setter call finishes before the lines below run,
                                    // and Update's default branch then starts the next wave.
                                    Phase = Phase + 1;
                                }
                                else
                                {
                                    // The coroutine advances the phase itself when its report
                                    // sequence ends.
                                    StartCoroutine(PhaseReportCoroutine());
                                }
                            }
                            break;

                    }
                    // Any structure selection is dropped on every phase change.
                    StructurePlacementHandler.Singleton.SelectedStructures.Clear();
                    bool activate = Phase == EPhase.Building || Phase == EPhase.Action;
                    if (IsContinuousMode)
                    {
                        // In continuous mode listeners always receive false, whatever the phase.
                        activate = false;
                    }
                    // Every object receives OnLevelPhaseChange with true only in Building or
                    // Action outside continuous mode; after a nested Report advance this reads the
                    // new phase and sends false.
                    Global.BroadcastMessageToAll("OnLevelPhaseChange", activate);
                }
            }
        }

//---------------------------------------------------------------------------------------------
//	MARK: Level Management
//---------------------------------------------------------------------------------------------

		public bool IsFailed 
		{
			get 
			{
				// A shield of exactly 0 still counts as standing; only values below zero fail the
				// level.
				if(CityHealth < 0)
				{
					return true;
				}
				
				return false;
			}
		}
		public bool IsGameOver
		{
			get 
			{
				// The game ends once every wave has been spawned and the current one is finished,
				// or when the city has fallen.
				if(WaveManager.IsAllWavesSpawned && WaveManager.IsWaveDone)
				{
					return true;	
				}
				if(IsFailed)
				{
					return true;	
				}
				return false;
			}
		}

		public float EnemyBountyMultiplier
		{
			get
			{
				// Power from bait is divided out first, so bait raises creep power without raising
				// the bounty base: power 16 with bait 2 gives base 8, and 8 to the 0.75 is about
				// 4.76.
				float value = EnemyPowerLevel;
				value /= CreepPowerMultiplierFromBait;
				// The 0.75 exponent makes bounty grow slower than enemy power; the bait's own
				// BountyMultiplier then raises it.
				return Mathf.Pow(value, 0.75f) * BountyMultiplier;
			}
		}
		public float EnemyPowerLevel
		{
			get 
			{
				return WaveManager.CurrentEnemyPowerLevel;
			}
		}
		public int CurrentWave
		{
			get
			{
				return WaveManager.CurrentWave;	
			}
		}
		public PathWavesManager WaveManager;
		
		private bool _PathDisplayEnabled = false;
		internal bool PathDisplayEnabled
		{
			get
			{
				return _PathDisplayEnabled;
			}
			set
			{
				// Update assigns this every frame, so the tag search runs only when the value
				// actually changes.
				if(value != _PathDisplayEnabled)
				{
					_PathDisplayEnabled = value;
					
					// Objects tagged as build-phase-only, such as path markers, are shown or
					// hidden by switching their renderers.
					GameObject[] units = GameObject.FindGameObjectsWithTag(GameManager.TagBuildPhaseOnly);
					
	                foreach (GameObject turret in units)
	                {
	                    if (turret.renderer)
						{
	                        turret.renderer.enabled = _PathDisplayEnabled;
						}
	                }
				}
			}
		}
		internal static bool IsTacticalView
		{
			// Uses Unity's overloaded equality, so a destroyed controller also counts as no turret
			// and returns to tactical view.
			get { return CurrentTurretBeingControlled == null; }
		}
        internal static TurretController CurrentTurretBeingControlled = null;
		

		
//---------------------------------------------------------------------------------------------
//	MARK: Init
//---------------------------------------------------------------------------------------------

		SentinelsLevelInfo LevelInfo;
        void FillInternalHeavyweightGameObjectReference(InternalHeavyweightGameObjectReference reference, List<GameObject> objectList)
        {
            // Registered as a global fill delegate in Start; for references asking for neighbors
            // it appends the owner structure's neighbor game objects to the list.
            if (reference.SpecialtyInfo.Contains(Sentinels.GatherPropertyNeighbors))
            {					
				Debug.Log ("Adding neighbors");
				Structure s = Structure.Get(reference.Owner);
				if(s)
				{
                	objectList.AddRange(s.Neighbors.GetGameObjects<Structure>());
				}
				else
				{
					Debug.LogWarning("Structure not found, cannot add neighbors.");
				}
            }
        }
        void OnDisable()
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // instance Start added.
            InternalHeavyweightGameObjectReference.GlobalFillDelegates.Remove(new InternalHeavyweightGameObjectReference.DFill(FillInternalHeavyweightGameObjectReference));
        }
        void Start()
        {
			LevelInfo = (SentinelsLevelInfo)FindObjectOfType(typeof(SentinelsLevelInfo));
			if(LevelInfo)            
			{
				// Parenting the level info under this object ties it to the level's hierarchy.
				LevelInfo.transform.parent = this.transform; // For singleton
			}

			if(Application.isEditor)
			{
				// The editor can force continuous mode before anything below reads
				// IsContinuousMode.
				if(ContinuousModeInEditor)
				{
	                IsContinuousMode = true;
				}

			}

			InternalHeavyweightGameObjectReference.GlobalFillDelegates.Add(new InternalHeavyweightGameObjectReference.DFill(FillInternalHeavyweightGameObjectReference));
			GameManager.Singleton.DelegatesOnGUI.Add(new BaseGameManager.DelegateOnGUI(OnGUIDelegate));
			// The wave manager gets a back-reference to this level before any wave logic runs.
			WaveManager.Level = this;
			List<Commander> commanderCopies = new List<Commander>();
			int CommanderIndex = 0;
			foreach(Commander c in Commanders)
			{
				// Null entries are skipped and the index only counts created copies, so commander
				// indices stay contiguous from 0.
				if(c)
				{
					// Each commander prefab is instantiated as a child, and the list is replaced
					// by these copies so later ammo changes touch instances, not prefabs.
					Commander myComander = AdvancedMonoBehavior.InstantiateAsChild(gameObject, c.gameObject).Get<Commander>();
					commanderCopies.Add(myComander);
					myComander.Index = CommanderIndex;
					CommanderIndex++;
				}
			}
            this.ReplaceWithInstancesAsChildren<SentinelsAdjustment>(AvailableAdjustments);
			Commanders = commanderCopies;

            // Tutorial setup runs after Commanders holds the instances, so it configures the
            // copies.
            if (this.Get<SentinelsLevelTutorial>())
                this.Get<SentinelsLevelTutorial>().SetupCommanders();
			// Values go through the setters so every display is refreshed; the multipliers start
			// neutral at 1.
			PlayerMoney = StartingPlayerMoney;
			CityHealth = 100;
			Score = 0;
			ScoreMultiplier = 1;
			CreepPowerMultiplierFromBait = 1.0f;
			BountyMultiplier = 1.0f;

			if (IsContinuousMode)
			{
                // In continuous mode nothing prompts the player to start, so a repeating message
                // is shown until a structure exists.
                StartCoroutine(ReportUntilStructureBuilt());
			}

			// Registered last, after all state is initialized, so structure and buff callbacks
			// find a ready level.
			Structure.ManagerStatic = this;
			TemporaryBuff.ManagerStatic = this;
        }
//---------------------------------------------------------------------------------------------
//	MARK: Coroutine
//--------------------------------------------------------------------------------------------- 

        private float currentReportScreenOffset = 0.0f;
        /// <summary>
        /// Each report line is placed one unit below the previous one; callers reset the offset to
        /// 6, so lines fall at 6, 5, 4.
        /// </summary>
        private const float currentReportScreenOffsetAdd = -1.0f;
        /// <summary>
        /// Each regular wave report adds this to every commander's normalized ammo.
        /// </summary>
        private const float NormalizedAmmoSupplyPerWave = 0.1f;
        List<GameObject> ReportObjects = new List<GameObject>();
        GameObject CreateReportObject(Color color, string text, float scale)
        {

            Vector3 pos = new Vector3(0, 0, 10);
            pos.y = currentReportScreenOffset;
            GameObject prefab = SharedLevelData.Singleton.PopupText.PopupTextStandardReportEntry;
            GameObject go = GameManager.Singleton.DisplayPopupText(pos,
                                                               color,
                                                               text,
                                                               prefab);
            // The position is set again as local position after the popup is created.
            go.transform.localPosition = pos;
            go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f).VectorMultiply(go.transform.localScale);
            // Advancing the offset here stacks the next report line beneath this one.
            this.currentReportScreenOffset += currentReportScreenOffsetAdd;
            // Kept so the report coroutines can fade and destroy the lines together.
            ReportObjects.Add(go);
            return go;
        }
		IEnumerator PhaseReportCoroutine()
		{
			AnimationState camState = Camera.main.animation["MainCameraReportAnimation"];
			camState.normalizedSpeed = 1.0f;			
			// ClampForever holds the camera on the report pose until it is played backwards at the
			// end.
			camState.wrapMode = WrapMode.ClampForever;
			Camera.main.animation.CrossFade(camState.name);
            this.currentReportScreenOffset = 6.0f;
			
            // Bounty is truncated to whole money and the accumulator is cleared: 37.8 pays 37 and
            // the fraction is dropped.
            int moneyAwarded = (int)BountyToAward;
            BountyToAward = 0;
            this.PlayerMoney += moneyAwarded;
            CreateReportObject(Color.white, "Bounty Awarded " + Global.FormatForScore(moneyAwarded), 1.0f);
            yield return new WaitForSeconds(3.0f);

			// The damage line appears only if the shield changed during the wave: 100 at start and
			// 88 now shows 12.
			if(CityHealth != CityHealthAtWaveStart)
			{
				int cityHealthLost = (CityHealthAtWaveStart - CityHealth);
				CreateReportObject(Color.white, "Damage to Shield " + Global.FormatForScore(cityHealthLost), 1.0f);
            	yield return new WaitForSeconds(3.0f);
			}

            CreateReportObject(Color.white, "Commander Ammo Received", 1.0f);
            foreach(Commander c in Commanders)
            {
                c.Ammo.Normalized += NormalizedAmmoSupplyPerWave;
            }
            yield return new WaitForSeconds(3.0f);

			Global.PlayBackwardsFadedThenDisable(camState);
			// Advancing from Report produces the out-of-range phase value that Update's default
			// branch turns into the next Building phase.
			Phase = Phase + 1;

            foreach (GameObject obj in this.ReportObjects)
            {
                // Lines fade out and are destroyed ten seconds later, leaving time for the fade to
                // finish.
                Global.PlayBackwardsFadedThenDisableAll(obj);
                Destroy(obj, 10.0f);
            }
            this.ReportObjects.Clear();
			yield return 1;
		}
		IEnumerator GameOverCoroutine()
		{
			AnimationState camState = Camera.main.animation["MainCameraReportAnimation"];
			camState.normalizedSpeed = 1.0f;			
			camState.wrapMode = WrapMode.ClampForever;
			Camera.main.animation.CrossFade(camState.name);
			
			this.currentReportScreenOffset = 6.0f;
			// Music stops before the win or loss sound so the clip plays alone.
			MusicManager.Stop();

			if(IsFailed)
			{				
				CreateReportObject(Color.red, "The City Has Fallen", 1.2f);
				PlayOneShotAudioAmbient(SharedLevelData.Singleton.MiscAudio.LoseAudioClip);
				
				yield return new WaitForSeconds(3.0f);
				
				CreateReportObject(Color.red, "Game Over", 1.2f);
			}
			else
			{
				// The win bonus is 1000 per wave: 10 waves give 10000.
				float bonusScore = (1000 * WaveManager.NumWaves);
				CreateReportObject(Color.white, "The City is Saved", 1.2f);
				PlayOneShotAudioAmbient(SharedLevelData.Singleton.MiscAudio.WinAudioClip);

				yield return new WaitForSeconds(3.0f);
				
				if(ScoreMultiplier > 1)
				{
					// Shows the multiplied total: 10000 with multiplier 3 reads 30000.
					CreateReportObject(Color.white, "Score Bonus " + Global.FormatForScore(bonusScore) + "*" + ScoreMultiplier + "=" + (int)(bonusScore * ScoreMultiplier), 1.2f);
				}
				else
				{
					CreateReportObject(Color.white, "Score Bonus " + Global.FormatForScore(bonusScore), 1.2f);
				}
				yield return new WaitForSeconds(1.0f);
				// The base bonus is passed in because IncrementScore applies ScoreMultiplier
				// itself, giving the 30000 shown.
				IncrementScore((int)bonusScore);
			}
			
			yield return new WaitForSeconds(3.0f);
            this.ReportObjects.Clear();
			// Enables the return-to-level-select button drawn by OnGUIDelegate in the Report
			// phase.
			IsReadyToReturnToMainMenu = true;
			
			yield return 1;
		}

        IEnumerator ReportUntilStructureBuilt()
        {
            yield return new WaitForSeconds(0.5f);
            // Repeats the prompt every cycle until a structure is built.
            while (!IsReadyForAction)
            {
                this.currentReportScreenOffset = 6.0f;
                CreateReportObject(Color.white, "BUILD STRUCTURE TO BEGIN", 1.0f);
                float t = 0;
                while (t < 3.5f)
                {
                    if (IsReadyForAction)
                    {
                        // Jumping t past the limit ends the inner wait early as soon as a
                        // structure exists.
                        t = 100.0f;
                    }
                    t += Time.deltaTime;
                    yield return 1;
                }
                // The prompt is faded out and destroyed ten seconds later, then a five-second
                // pause precedes the next check.
                Global.PlayBackwardsFadedThenDisableAll(this.ReportObjects[0]);
                Destroy(this.ReportObjects[0], 10.0f);
                this.ReportObjects.Clear();
                yield return new WaitForSeconds(5.0f);
            }
        }
		
		IEnumerator ReportCoroutine(string text, Color color, float scale, float time)
		{
			// The short initial delay lets the phase change that triggered the report finish
			// first.
			yield return new WaitForSeconds(0.1f);
			
			// Each report starts at the top line, so overlapping reports are drawn at the same
			// height.
			this.currentReportScreenOffset = 6.0f;
	        GameObject textObject = CreateReportObject(color, text, 1.0f);
			
            yield return new WaitForSeconds(time);
			
			Global.PlayBackwardsFadedThenDisableAll(textObject);
			// Only this message is faded and destroyed; the shared ReportObjects list is left as
			// it is.
			Destroy(textObject, 10.0f);
		}
		void Report(string text, Color color, float scale, float time)
		{
			StartCoroutine(ReportCoroutine(text, color, scale, time));
		}

		
        internal float CurrentWaveBountyValue(EUnitSize size)
        {
            // Bounty per creep is the wave's bounty multiplier times a size factor: with
            // multiplier 8 a Large creep is worth 120 and a Boss 400. Unknown sizes give 0.
            switch (size)
            {
                case EUnitSize.Small:
					return EnemyBountyMultiplier * 3.0f;
                case EUnitSize.Medium:
					return EnemyBountyMultiplier * 5.0f;
                case EUnitSize.Large:
					return EnemyBountyMultiplier * 15.0f;
                case EUnitSize.Boss:
					return EnemyBountyMultiplier * 50.0f;
                default:
                    return 0;

            }
        }

		internal int DamageOnEscape(EUnitSize size)
		{
            // Fixed shield damage by size, regardless of wave. Since failure needs the shield
            // below zero, four escaped Bosses take a full shield of 100 to exactly 0, which still
            // stands.
            switch (size)
            {
                case EUnitSize.Small:
                    return 2;

                case EUnitSize.Medium:
                    return 5;

                case EUnitSize.Large:
                    return 10;

                case EUnitSize.Boss:
                    return 25;

                default:
                    return 0;
            }
        }

		internal float CreepHealthMultiplier(EUnitSize size)
		{
            // Health scale by size relative to CreepBaseHealthMultiplier: with base 2, Small gets
            // 1 and Boss 12.
            switch (size)
            {
                case EUnitSize.Small:
                    return 0.5f * CreepBaseHealthMultiplier;
				
                case EUnitSize.Medium:
                    return 1 * CreepBaseHealthMultiplier;				
                case EUnitSize.Large:
                    return 3 * CreepBaseHealthMultiplier;

                case EUnitSize.Boss:
                    return 6 * CreepBaseHealthMultiplier;

                default:
                    return 0;
			}
		}

        public int CurrentWaveBountyValue()
        {
			// Sums the float bounty of every spawned object and truncates once at the end: two
			// Small creeps at multiplier 1.5 give 4.5 + 4.5 = 9.
			float total = 0;			
			foreach(PathWavesManager.SpawnedObjectInfo info in WaveManager.CurrentLevelSpawnedObjectInfo)
			{
				total += CurrentWaveBountyValue(info.Size);
			}
			return (int)total;
        }
		
        private bool IsCancellingButtonPressed
        {
            get
            {
                // Either mouse button counts; Update uses it to cancel speed-up in Action and to
                // hold six-times speed in Report.
                return Input.GetMouseButton(0) || Input.GetMouseButton(1);
            }
        }

        private bool PlacementHandlerInitialized = false;
        /// <summary>
        /// Polled flag used to refresh music mood, built with 2.0f.
        /// </summary>
        private LandaVel.PolledBoolean UpdateMusicMood = new LandaVel.PolledBoolean(2.0f);
        void Update()
        {
			 if(InGameMenuActive)
			 {
				// While the in-game menu is open, game time is blocked for this frame.
				Global.TimeBlockedForFrame = true;
			 }


            // The placement handler may not exist yet at Start, so adjustments are copied the
            // first frame it is found, and only once.
            if (!PlacementHandlerInitialized && StructurePlacementHandler.Singleton)
            {
                PlacementHandlerInitialized = true;
                foreach (SentinelsAdjustment a in AvailableAdjustments)
                {
                    StructurePlacementHandler.Singleton.AvailableAdjustments.Add(a);
                }
            }
			
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				Application.Quit();
			}
			
			if(IsContinuousMode)
			{
				if(Phase == EPhase.Building && IsReadyForAction)
				{
					// Continuous mode starts action by itself once a structure exists, with no Go
					// button.
					Phase = EPhase.Action;
				}
				
				// Only whole money is paid and the fraction carries over: 3.7 pays 3 and leaves
				// 0.7. Exactly 1.0 waits for more.
				if(BountyToAward > 1.0f)
				{
	                PlayerMoney += (int)BountyToAward;
	                BountyToAward -= (int)BountyToAward;				
				}
			}

			
			GameManager.Singleton.CreepPowerScaler.BaseMultiplier = CurrentCreepPower;
			
            // Keeps the 1-based Wave in step with the wave manager; the setter's early return
            // makes this cheap on unchanged frames.
            Wave = WaveManager.CurrentWave + 1;
			Global.TimeScale		= CurrentSpeedMultiplier;

			if(Input.GetMouseButtonDown(1))
			{
	           	// Right click leaves direct turret control: the controller is deactivated, hidden
	           	// at once, and destroyed ten seconds later.
	           	if(CurrentTurretBeingControlled)
				{
					CurrentTurretBeingControlled.Deactivate();
					CurrentTurretBeingControlled.gameObject.SetActiveRecursively(false);
                    Destroy(CurrentTurretBeingControlled.gameObject, 10.0f);
	                CurrentTurretBeingControlled  = null;
				}
			}

			if(!CurrentTurretBeingControlled && Input.GetMouseButtonDown(0))
			{
					 Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					 // A 0.5-radius sphere cast sorted nearest first, so the closest creep under
					 // the cursor is picked.
					 RaycastHit[] hits = Physics.SphereCastAll (ray, 0.5f);
					
					 hits.SortByDistance(Camera.main.transform.position);
					
					 foreach(RaycastHit ray_hit in hits)
					 {
						Creep c = ray_hit.collider.Get<Creep>();
						if(c)
						{
							if(c)
							{
								TemporaryBuff buff = TemporaryBuff.Assure(c.gameObject, TemporaryBuff.EType.PriorityTarget);
								// Clicking the same creep toggles priority: an active buff is
								// ended, otherwise it lasts 30.
								if(buff.Durration > 0)
								{
									buff.Durration = 0;
								}
								else
								{
									buff.Durration = 30;
								}
								Debug.Log("Priority target durration=" + buff.Durration);
							}
							// Only the first creep hit is toggled.
							break;
						}
					 }

			}

			switch (Phase)
			{
				case EPhase.Building:
                        // Build phase shows path markers and enables placement.
                        PathDisplayEnabled = true;
                        StructurePlacementHandler.IsBuildingDisabled = false;
					if(WaveManager.IsWaveDone)
					{
						PreviewingEnemies = false;
					}
					
					if(!IsContinuousMode)
					{
						// Outside continuous mode every manually activated weapon is given one
						// charge again for each build phase.
						foreach(Structure builtStructure in StructurePlacementHandler.Singleton.BuiltStructures)
						{
							foreach(ManuallyActivatedWeapon component in builtStructure.gameObject.GetComponentsInChildren<ManuallyActivatedWeapon>()	)
							{
								component.NumCharges = 1;
							}
						}
					}

					break;
				case EPhase.Action:					
					// Building stays possible during action only in continuous mode.
					StructurePlacementHandler.IsBuildingDisabled = !IsContinuousMode;
                    PathDisplayEnabled = false;
					
					// Advances to Report when the wave is cleared or the game has ended.
					if (WaveManager.IsWaveDone || IsGameOver)
					{
                        Phase = Phase + 1;
					}
					
					if(IsCancellingButtonPressed)
					{
						this.TimeProgressSetting = 0;
					}
					break;
				case EPhase.Report:
					StructurePlacementHandler.IsBuildingDisabled = !IsContinuousMode;

					if(IsCancellingButtonPressed)
					{
						// Holding a mouse button during Report runs time at six times speed;
						// releasing returns to normal.
						this.TimeProgressSetting = 2;
					}
					else
					{
						this.TimeProgressSetting = 0;
					}
					break;
				default:					
                    // Reached after Report advances to the value past it: the wave manager moves
                    // to the next wave and the level returns to Building.
                    WaveManager.CurrentWave++;
                    Phase = SentinelsLevel.EPhase.Building;
                    break;
			}
			
			// Placement is blocked, whatever the phase chose, while a turret is controlled, after
			// game over, or when any popup is open.
			if(CurrentTurretBeingControlled || IsGameOver || UIPopupWindow.ActivePopups.Count > 0)
			{
                StructurePlacementHandler.IsBuildingDisabled = true;
			}
    


			
			if(Application.isEditor)
			{
				if(Wave < MinimumWaveInEditor)
				{
					// Raising Wave also sets the wave manager's CurrentWave through the setter,
					// jumping ahead in the editor.
					Wave = MinimumWaveInEditor;
				}
				if(AlwaysRichInEditor)
				{
					PlayerMoney = 5000000;
				}
				if(this.AlwaysMaxShieldInEditor)
				{
					CityHealth = 100;
				}
			}

			if(UpdateMusicMood)
			{
				float mood = 0;
                float maxProgress = 0;
				foreach(Creep c in WaveManager.CreepsInPlay)
				{
					if(c.NormalizedPathProgress > maxProgress)
					{
						maxProgress = c.NormalizedPathProgress;
					}
				}
				mood = 0;
				// Mood rises as the shield drops and is halved outside action: shield 60 gives
				// 0.4, or 0.2 while building.
				mood = Mathf.Max(mood, 1.0f - NormalizedCityHealth);
				if(!IsActionInProgress)
				{
					mood *= 0.5f;
				}
				
				MusicManager.Energy = mood;
			}
        }


        public static void OnGUIForBasicAudioOptions()
        {
            Global.GUILayoutCenterHorizontal(() =>
            {
                BaseGameManager.GUILayoutLabelByGUICast("Master Volume", "MenuLabel");
                // Both sliders edit the shared option values directly in the range 0 to 1, each
                // 15% of the screen width.
                BaseGameManager.OptionsMasterVolume.Value = GUILayout.HorizontalSlider(BaseGameManager.OptionsMasterVolume.Value, 0.0f, 1.0f, GUILayout.Width(UIScaler.X(0.15f)));
            });


            Global.GUILayoutCenterHorizontal(() =>
            {
                BaseGameManager.GUILayoutLabelByGUICast("Music Volume", "MenuLabel");
                BaseGameManager.OptionsMusicVolume.Value = GUILayout.HorizontalSlider(BaseGameManager.OptionsMusicVolume.Value, 0.0f, 1.0f, GUILayout.Width(UIScaler.X(0.15f)));
            });
        }
        private UIPopupWindow _InGameMenuPopup = null;
        private bool InGameMenuActive
        {
            get
            {
                // Unity's object-to-bool conversion makes the menu count as closed once its popup
                // object is destroyed.
                return _InGameMenuPopup;
            }
            set
            {
                if (InGameMenuActive != value)
                {
                    if (value)
                    {
                        // Opening builds a fresh popup each time with restart, level-select exit
                        // and audio options.
                        this._InGameMenuPopup = UIPopupWindow.NewPopupWindow(UIPopupWindow.EBaseType.Ok);
                        this._InGameMenuPopup.TitleText.Key = "Menu";
                        this._InGameMenuPopup.DelegateOnGUIForBody = delegate(UIPopupWindow popup)
                        {
                            GUILayout.BeginVertical();
                            if(BaseGameManager.GUIButtonByGUICast("Restart", "MenuButton"))
							{
								// Restart reloads the currently loaded scene by name.
								Global.LoadLevelWithTransition(Application.loadedLevelName);
							}
                            if (BaseGameManager.GUIButtonByGUICast("Exit to Level Select", "MenuButton"))
                            {
                                Global.LoadLevelWithTransition("UISentinelsLevelSelect");
                            }
                            OnGUIForBasicAudioOptions();
                            GUILayout.EndVertical();
                        };
                        this._InGameMenuPopup.Active = true;
                    }
                    else
                    {
                        // Closing deactivates and destroys the popup, which makes the getter
                        // return false.
                        _InGameMenuPopup.Active = false;
                        GameObject.Destroy(_InGameMenuPopup.gameObject);
                    }
                }
            }
        }
		private void OnGUITimeManagement()
		{
                                    GUILayout.BeginHorizontal();
                                    Global.GUIDefaultButtonSize = UIScaler.X(0.05f);
                                    TimeProgressSetting = Global.OnGUIRadioButtonImageAndTooltip(TimeProgressSetting, delegate(int currentIndex, out LandaVel.Global.DOnGUIForToolTip tooltipDelegate)
                                    {
                                                           tooltipDelegate = () =>
                                                           {
                                    BaseGameManager.GUILayoutLabelByGUICast("Time Management", "Title");
                                    BaseGameManager.GUILayoutLabelByGUICast("This speeds up the passage of time, allowing you to play more games before your boss notices.  Right clicking anywhere while action is in progress will cancel this, and return the passage of time to normal.", "Description");
                                                           };
                                                           // Images exist for indices 0 to 2, the three
                                                           // settings CurrentSpeedMultiplier knows; any higher
                                                           // index gets null.
                                                           if (currentIndex > 2)
                                                           {
                                                               return null;
                                                           }
                                                           return SharedLevelData.Singleton.MiscImages.TimeManagement[currentIndex];
                                    });						
                                    GUILayout.EndHorizontal();
		}
        void OnGUIDelegate()
        {
            UIScaler.Enable(BaseGameManager.Singleton.BaseGUIResources.DefaultUISkin);
			switch(Phase)
			{
				case EPhase.Building:
				case EPhase.Action:
					// The bottom-right controls are drawn only in tactical view, not while a
					// turret is controlled.
					if(!CurrentTurretBeingControlled)
					{
	            		GUILayout.BeginArea(new Rect(0, 0, UIScaler.X(1.0f), UIScaler.Y(1.0f)));
                        GUILayout.BeginVertical();
                        // Flexible space before the content pushes the button cluster to the
                        // bottom and right of the screen.
                        GUILayout.FlexibleSpace();
	                    GUILayout.BeginHorizontal();
	                    GUILayout.FlexibleSpace();
                        GUILayout.BeginVertical();
                        GUILayout.BeginHorizontal();
					    // Preview and Go are offered only while placement is allowed and outside
					    // continuous mode, where action starts by itself.
					    if(!StructurePlacementHandler.IsBuildingDisabled && !IsContinuousMode)
						{
                            GUILayout.BeginVertical();
		                    // The preview button is tinted with the named active color while
		                    // preview is on.
		                    Global.GUIColorize( PreviewingEnemies ? BaseGameManager.Singleton.NamedColors.Get("PreviewButtonActive") * 2.0f : Color.white, ()=>
                            {
                                if (GUILayout.Button(new GUIContent(SharedLevelData.Singleton.MiscImages.PreviewIcon, this.AddTooltip("Preview", () =>
                                {
                                    BaseGameManager.GUILayoutLabelByGUICast("Preview", "Title");
                                    BaseGameManager.GUILayoutLabelByGUICast("Toggles preview of the incomming enemies, so you can develop your strategy.  Also nice if you like moving lines of purple things.", "Description");
                                })), GUILayout.Width(UIScaler.X(0.055f)), GUILayout.Height(UIScaler.X(0.055f))))
                                {
                                    PreviewingEnemies = !PreviewingEnemies;
                                }
                            });
                            GUILayout.EndVertical();							
                            if (GUILayout.Button(new GUIContent(SharedLevelData.Singleton.MiscImages.GoIcon, this.AddTooltip("Go", () =>
                            {
                                BaseGameManager.GUILayoutLabelByGUICast("Start", "Title");
                                BaseGameManager.GUILayoutLabelByGUICast("This will send in the evil bad guys, which you should kill for some reason.", "Description");
                            })), GUILayout.Width(UIScaler.X(0.075f)), GUILayout.Height(UIScaler.X(0.075f))))
							{
	                            // Starting action stops preview and resets the wave through the
	                            // Phase setter.
	                            Phase = EPhase.Action;
							}	
							
							Global.GUIRecordLastControl(SharedLevelData.Singleton.MiscImages.GoIcon);
							
						}
						
	        	        GUILayout.EndHorizontal();
						
						OnGUITimeManagement();

                        GUILayout.EndVertical();
	        	        GUILayout.EndHorizontal();
						
						
                        GUILayout.EndVertical();
						
						GUILayout.EndArea();
					}
				break;
				case EPhase.Report:
					// After game over the level-select button appears once GameOverCoroutine has
					// finished.
					if(IsReadyToReturnToMainMenu)
					{
						if(GUI.Button(new Rect(UIScaler.X(0.3f), UIScaler.Y(0.85f), UIScaler.X(0.4f), UIScaler.Y(0.1f)), "Return to Level Select"))
						{
							Global.LoadLevelWithTransition("UISentinelsLevelSelect");
						}
					}
				break;
			}
			
			
			
			// The menu toggle is drawn every frame in the top-right area, in all phases.
			GUILayout.BeginArea(new Rect(UIScaler.X(0.85f), UIScaler.Y(0), UIScaler.X(0.15f), UIScaler.Y(0.33f)));
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
				if(BaseGameManager.GUIButtonByGUICast("MENU", "InGameMenuButton"))
				{
					InGameMenuActive = !InGameMenuActive;
				}	
				GUILayout.EndHorizontal();
			GUILayout.EndArea();


			
        }
	}
