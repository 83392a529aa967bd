/*
 * Gates what a player can build and use by the running level's wave number, keeps an ammo pool and
 * an energy pool, and owns the turrets built from its turret prefabs. GatherBuildableStructures
 * hands unlocked prefabs to a StructurePlacementHandler and registers StructureBuild with it.
 * StructureBuild claims each new turret and hooks its target list so targets are ordered by
 * PrimaryTargetingPreference through the static Sort comparer. Update keeps ammo fixed during the
 * building phase and builds the HUD panel once. It also turns hovering over panel elements into a
 * tooltip, fires the energy special on a right-click release, and spawns the commander turret
 * above an owned turret on a right-click press. OnKill feeds energy from each killed creep.
 */
using System.Collections.Generic;

using LandaVel;

using UnityEngine;

using Math = System.Math;

[AddComponentMenu("Sentinels/Commander")]
public class Commander : AdvancedMonoBehavior
{
	/// <summary>
	/// BaseWave is an absolute wave number and every other field is an offset added to it. For
	/// example, BaseWave 3 with TurretWaveOffset 2 unlocks turrets from wave 5.
	/// </summary>
	[System.Serializable]
	public class AvailabilityWaveOffset
	{
		public int BaseWave;
		public int TurretWaveOffset;
		public int StructuresWaveOffset;
		public int MicroStructuresWaveOffset;

		public int CommanderTurretWaveOffset;

		public int EnergySpecialWaveOffset;
	}

	public Texture2D Photo;
	public Texture2D Photo2x1Small;

	public TurretController CommanderTurret;
	/// <summary>
	/// These stay null until Update builds the HUD panel and connects them.
	/// </summary>
	private DisplayedAdvancedValue AmmoStatusBar;
	private DisplayedAdvancedValue EnergyStatusBar;

	public List<Structure> BuildableTurrets = new List<Structure>();
	public List<Structure> BuildableStructures = new List<Structure>();
	public List<Structure> BuildableMicroStructures = new List<Structure>();

	public enum TargetSortingMethod
	{
		Largest,
		LowestNormalizedHealth,
		HighestNormalizedHealth,
		FarthestProgress,
		Closest
	}

	/// <summary>
	/// Backing list for ControlledTurrets; StructureBuild adds each claimed turret here.
	/// </summary>
	private List<Structure> _ControlledTurrets = new List<Structure>();

	/// <summary>
	/// The getter calls Global.RemoveNull on the backing list and returns that same list, so
	/// callers that Add to the result change the commander's own list.
	/// </summary>
	public List<Structure> ControlledTurrets
	{
		get
		{
			Global.RemoveNull(_ControlledTurrets);
			return _ControlledTurrets;
		}
	}

	/// <summary>
	/// The as-cast yields null when the owner is not a Commander.
	/// </summary>
	public Commander StructureCommander(Structure structure)
	{
		return structure.Owner as Commander;
	}

	public AdvancedInt Ammo = new AdvancedInt();
	/// <summary>
	/// A value of -1 means no ammo snapshot has been taken yet. Update refreshes the snapshot on
	/// each frame outside the building phase and restores Ammo from it during that phase, so ammo
	/// spent while practising before a wave is given back. ResupplyAmmo also sets it.
	/// </summary>
	private int StartBuildingAmmo = -1;
	public AvailabilityWaveOffset Availability = new AvailabilityWaveOffset();
	/// <summary>
	/// Outside a running level the commander counts as arrived. The other availability checks below
	/// read SentinelsLevel.Running with no such guard.
	/// </summary>
	public bool IsAvailable
	{
		get
		{
			if (SentinelsLevel.Running)
				return SentinelsLevel.Running.Wave >= Availability.BaseWave;
			return true;
		}
	}

	public bool IsTurretAvailable
	{
		// With BaseWave 3 and TurretWaveOffset 2, this is false on wave 4 and true from wave 5.
		get { return SentinelsLevel.Running.Wave >= (Availability.BaseWave + Availability.TurretWaveOffset); }
	}

	public bool IsCommanderTurretAvailable
	{
		get { return SentinelsLevel.Running.Wave >= (Availability.BaseWave + Availability.CommanderTurretWaveOffset); }
	}

	public bool IsStructuresAvailable
	{
		get { return SentinelsLevel.Running.Wave >= (Availability.BaseWave + Availability.StructuresWaveOffset); }
	}

	public bool IsMicroStructuresAvailable
	{
		get { return SentinelsLevel.Running.Wave >= (Availability.BaseWave + Availability.MicroStructuresWaveOffset); }
	}

	public bool IsEnergySpecialAvailable
	{
		get { return SentinelsLevel.Running.Wave >= (Availability.BaseWave + Availability.EnergySpecialWaveOffset); }
	}

	public AdvancedFloat Energy = new AdvancedFloat();

	[System.Serializable]
	public class EnergySpecial
	{
		public TemporaryBuff.Application AllStructureBuff;
		public bool AllStructureBuffLimitToCommanderTowers;
		public WeaponProjectile AllStructureProjectile;
		public EProjectileLaunchMethod ProjectileLaunchMethod = EProjectileLaunchMethod.Teleport;
		public TargetSortingMethod ProjectileTargetSortingMethod;
		public float EnergyCost = 50.0f;
		public ObjectInfo Description;
		public float DurrationPerEnergy;

		/// <summary>
		/// Does nothing unless current energy covers EnergyCost. It then picks the commander's own
		/// turrets or every built structure, applies the buff, and launches projectiles from each
		/// chosen structure. Energy is spent last.
		/// </summary>
		public void AttemptActivate(Commander commander)
		{
			if (!IsAvailable(commander))
				return;

			List<Structure> structures = new List<Structure>();
			if (AllStructureBuffLimitToCommanderTowers)
				structures = commander.ControlledTurrets;
			else
				structures = Structure.BuiltStructures;

			// The buff length scales with the energy held before the cost is taken.
			// DurrationPerEnergy 0.2 with 80 energy gives 16. If the result is zero, no buff is
			// applied.
			float prolongationDurration = 0.0f;
			prolongationDurration += DurrationPerEnergy * commander.Energy.Value;

			if (prolongationDurration > 0.0f)
			{
				Debug.Log("Applying boost for "+prolongationDurration);
				foreach (Structure structure in structures)
				{
					if (structure)
						AllStructureBuff.Apply(structure, prolongationDurration);
				}
			}
			
			if (AllStructureProjectile)
			{
				foreach (Structure structure in structures)
				{
					// The projectile is created as a child of the structure it launches from.
					GameObject newProjectileGameObject = InstantiateAsChild(structure.gameObject, AllStructureProjectile.gameObject);
					WeaponProjectile projectile = newProjectileGameObject.GetComponent<WeaponProjectile>();
					// The projectile seeks the structure's gathered target that the sorting method puts first.
					List<Target> targets = new List<Target>(structure.Get<TargetAquire>().GatheredTargets);
					// The sort runs on a copy, so the structure's own GatheredTargets order is
					// left untouched. With no gathered targets, the projectile launches with no
					// seeker target set.
					SortForTargetingPreference(structure.transform, targets, ProjectileTargetSortingMethod);
					if (targets.Count > 0)
					{
						projectile.SeekerTarget = targets[0];
						projectile.WeaponTargetInterface = targets[0].Get<Creep>();
					}
					// The launch method is applied after the target is set and before Launch.
					WeaponProjectile.ApplyLaunchMethod(projectile, ProjectileLaunchMethod, structure.gameObject, AllStructureProjectile);
					projectile.Launch();
				}
			}
			// With 80 energy and a cost of 50, 30 remains; a larger cost clamps the result to 0. A
			// cost of zero or less drains all energy instead.
			if (EnergyCost > 0.0f)
				commander.Energy.Value = Mathf.Max(0.0f, commander.Energy.Value - EnergyCost);
			else
				commander.Energy.Value = 0.0f;
			
		}

		/// <summary>
		/// A cost of zero or less is available at any energy level.
		/// </summary>
		public bool IsAvailable(Commander commander)
		{
			return (EnergyCost <= commander.Energy.Value);
		}

		/// <summary>
		/// Draws the energy special's part of the tooltip: a heading, the description's tooltip,
		/// the scope of the buff, and the cost when it is positive.
		/// </summary>
		public void OnGUI()
		{
			Global.GUIColorize(BaseGameManager.ColorOfGUICast("SmallDescription"), delegate
				{
					Global.GUILayoutSingleLineLabel("Energy Special (Right-click commander pannel to activate)", GameManager.FontSizeSmall);
				});
			if (Description)
				Description.OnGUIDoTooltip();
			string postfix = null;
			if (AllStructureBuffLimitToCommanderTowers)
				postfix = "This is applied only to structures under the commander's control.";
			else
				postfix = "This is applied to all structures.";
			// An active buff draws its own details with the scope text appended; otherwise only
			// the scope text is shown.
			if (AllStructureBuff.IsActive)
				AllStructureBuff.OnGUI("Activation", postfix);
			else
				Global.GUIColorize(BaseGameManager.ColorOfGUICast("SmallDescription"), delegate
					{
						GUILayout.Label(postfix, Global.Sized(GameManager.FontSizeSmall, GUI.skin.label));
					});
			if (EnergyCost > 0.0f)
				BaseGameManager.GUILayoutLabelByGUICast("This costs " + EnergyCost + " energy to activate", "Number");
		}

	}
	public EnergySpecial EnergySpecialAbility = new EnergySpecial();

	/// <summary>
	/// OnMouseEnter and OnMouseExit keep this list; Update reads it to build the tooltip and detect
	/// right-clicks on the panel.
	/// </summary>
	private List<UIElement> HUDElementsMousingOver = new List<UIElement>();

	public GameObject HUDPanelPrefab;
	internal GameObject HUDPanel;
	/// <summary>
	/// Chooses the HUD anchor: Index 0 uses "CommanderPanelAnchor1".
	/// </summary>
	internal int Index;

	// Use this for initialization
	private void Awake()
	{
		// Each maximum is set before the normalized fill that is taken relative to it.
		Ammo.ValueMax = 1000;
		Ammo.Normalized = 0.5f;
		Energy.ValueMax = 100;
		Energy.Normalized = 0.25f;
	}

	private void Start()
	{
	}

	/// <summary>
	/// Does nothing before the commander has arrived. The Contains check keeps StructureBuild from
	/// being registered twice when this runs more than once. Each non-null prefab from an unlocked
	/// category is added only if the builder list lacks it. Micro structures go to the single-block
	/// list.
	/// </summary>
	private void GatherBuildableStructures(StructurePlacementHandler builder)
	{
		if (!IsAvailable)
			return;

		if (!builder.StructureBuiltDelegates.Contains(StructureBuild))
		{
			builder.StructureBuiltDelegates.Add(StructureBuild);
		}
		if (IsTurretAvailable)
		{
			foreach (Structure structure in BuildableTurrets)
			{
				if (structure && !builder.BuildableStructures.Contains(structure))
					builder.BuildableStructures.Add(structure);
			}
		}
		if (IsStructuresAvailable)
		{
			foreach (Structure structure in BuildableStructures)
			{
				if (structure && !builder.BuildableStructures.Contains(structure))
					builder.BuildableStructures.Add(structure);
			}
		}
		if (IsMicroStructuresAvailable)
		{
			foreach (Structure structure in BuildableMicroStructures)
			{
				if (structure && !builder.SingleBlockBuildableStructures.Contains(structure))
					builder.SingleBlockBuildableStructures.Add(structure);
			}
		}
	}

	/// <summary>
	/// Receives every structure the builder places, with the prefab it came from. Only instances of
	/// this commander's turret prefabs are claimed.
	/// </summary>
	private void StructureBuild(Structure structure, Structure prefab)
	{
		if (BuildableTurrets.Contains(prefab))
		{
			// The guard stops a repeated call from setting the owner again or adding a second
			// sorting callback.
			if (!ControlledTurrets.Contains(structure))
			{
				ControlledTurrets.Add(structure);
				structure.Owner = this;
				// Once subscribed, the turret's gathered targets are sorted in place by
				// PrimaryTargetingPreference whenever it reports them.
				if (structure.Get<TargetAquire>())
					structure.Get<TargetAquire>().NotifyTargetsGatheredDelegates.Add(SortForTargetingPreference);
			}
		}
	}

	/// <summary>
	/// Comparison for List.Sort: negative puts a first. Priority targets always precede
	/// non-priority ones. After that the chosen method decides, and any tie, or a pair where either
	/// side lacks a Creep, returns 0.
	/// </summary>
	private static int Sort(Transform sortCenter, Target a, Target b, TargetSortingMethod method)
	{
		if (a.IsPriorityTarget && !b.IsPriorityTarget)
			return -1;
		else if (!a.IsPriorityTarget && b.IsPriorityTarget)
			return 1;

		switch (method)
		{
			case TargetSortingMethod.Closest:
				{
					// Squared distances give the same order as true distances without a square
					// root.
					float aDist = (sortCenter.position - a.transform.position).sqrMagnitude;
					float bDist = (sortCenter.position - b.transform.position).sqrMagnitude;
					if (aDist < bDist)
						return -1;
					else if (aDist > bDist)
						return 1;
					break;
				}
			case TargetSortingMethod.FarthestProgress:
				{
					Creep aC = Creep.Get(a.gameObject);
					Creep bC = Creep.Get(b.gameObject);
					if (aC && bC)
					{
						var aProgress = aC.NormalizedPathProgress;
						var bProgress = bC.NormalizedPathProgress;
						// Equal progress falls through to 0; otherwise the larger progress sorts
						// first.
						if (!object.Equals(aProgress, bProgress))
						{
							if (aProgress > bProgress)
								return -1;
							else
								return 1;
						}

					}
					break;
				}
			case TargetSortingMethod.Largest:
				{
					Creep aC = Creep.Get(a.gameObject);
					Creep bC = Creep.Get(b.gameObject);
					if (aC && bC)
					{
						if (aC.Size != bC.Size)
						{
							// Subtracting the enum values puts the larger Size first. Size 3
							// against size 1 gives -2, so the size 3 creep comes first.
							return (int)bC.Size - (int)aC.Size;
						}
					}
					break;
				}
			case TargetSortingMethod.LowestNormalizedHealth:
			case TargetSortingMethod.HighestNormalizedHealth:
				{
					Creep aC = Creep.Get(a.gameObject);
					Creep bC = Creep.Get(b.gameObject);
					// The sign flips the health order. With a at 0.8 and b at 0.3,
					// LowestNormalizedHealth returns 1, so b sorts first. HighestNormalizedHealth
					// returns -1, so a sorts first.
					int sign = (method == TargetSortingMethod.LowestNormalizedHealth) ? -1 : 1;
					if (aC && bC)
					{
						var aHealth = aC.NormalizedHealth;
						var bHealth = bC.NormalizedHealth;
						if (!object.Equals(aHealth, bHealth))
						{
							if (aHealth > bHealth)
								return -1 * sign;
							else
								return 1 * sign;
						}
					}
					break;
				}
		}

		return 0;
	}

	/// <summary>
	/// Sorts the given list in place. For Largest, HighestNormalizedHealth and FarthestProgress,
	/// the list is shuffled first so targets that compare equal do not keep a fixed arrival order.
	/// Lists of zero or one target are left unsorted.
	/// </summary>
	private static void SortForTargetingPreference(Transform center, List<Target> targets, TargetSortingMethod sortMethod)
	{
		switch (sortMethod)
		{
			case TargetSortingMethod.Largest:
			case TargetSortingMethod.HighestNormalizedHealth:
			case TargetSortingMethod.FarthestProgress:
				Global.ShuffleInPlace(targets);
				break;
		}

		if (targets.Count > 1)
		{
			targets.Sort((Target a, Target b) =>
			{
				return Sort(center, a, b, sortMethod);
			});
		}
	}

	/// <summary>
	/// This overload fits the callback shape StructureBuild subscribes. It reorders the
	/// TargetAquire's own GatheredTargets using the commander's preference.
	/// </summary>
	private void SortForTargetingPreference(TargetAquire targetAquire)
	{
		SortForTargetingPreference(targetAquire.transform, targetAquire.GatheredTargets, PrimaryTargetingPreference);
	}

	public TargetSortingMethod PrimaryTargetingPreference;

	private void OnMouseEnter(UIElement element)
	{
		HUDElementsMousingOver.Add(element);
	}

	private void OnMouseExit(UIElement element)
	{
		HUDElementsMousingOver.Remove(element);
	}

	/// <summary>
	/// The sum is capped at ValueMax, so 900 plus 300 gives 1000. The snapshot is updated so the
	/// building-phase restore in Update keeps the resupplied amount instead of reverting it.
	/// </summary>
	public void ResupplyAmmo(int amount)
	{
		Ammo.Value = Math.Min(Ammo.Value + amount, Ammo.ValueMax);
		StartBuildingAmmo = Ammo.Value;
	}

	/// <summary>
	/// Callers use this only while the matching check is false, so the wave count is at least 1. On
	/// wave 4 with availability at wave 7, it reads "in 3 waves"; a difference of 1 reads "next
	/// wave".
	/// </summary>
	private string AvailabilityDescription(int waveAvailable)
	{
		int wavesTilAvailable = waveAvailable - SentinelsLevel.Running.Wave;
		return (wavesTilAvailable == 1) ? "next wave" : "in " + wavesTilAvailable + " waves";
	}

	/// <summary>
	/// Shows the turret's heading and ObjectInfo tooltip once it is unlocked, or the waves left
	/// until then. Shows nothing when no CommanderTurret is set.
	/// </summary>
	private void TooltipShowCommanderTurretInfo()
	{
		if (CommanderTurret)
		{
			if (IsCommanderTurretAvailable)
			{
				GUILayout.Space(UIScaler.Y(0.01f));
				Global.GUILayoutLabel("Weapon Platform (Right click on Turret)", BaseGameManager.ColorOfGUICast("Description"), GameManager.FontSizeNormal);
				var info = Get<ObjectInfo>(CommanderTurret);
				if (info)
					info.OnGUIDoTooltip();
			}
			else
			{
				BaseGameManager.GUILayoutLabelByGUICast("Personal turret will be available " + AvailabilityDescription(Availability.BaseWave + Availability.CommanderTurretWaveOffset), "UpgradeUnaffordable");
			}
		}
	}

	/// <summary>
	/// Picks a section by the tooltip id, which Update builds from the hovered element names. An id
	/// containing "Ammo" explains ammo, one containing "Energy" explains energy, and anything else
	/// shows the targeting preference and what is still locked.
	/// </summary>
	private void Tooltip()
	{
		Global.GUIColorize(BaseGameManager.ColorOfGUICast("Title"), delegate { Global.GUILayoutSingleLineLabel((string)Get<ObjectInfo>(this).Name, GameManager.FontSizeLarge); });
		Global.GUIColorize(BaseGameManager.ColorOfGUICast("SmallDescription"), delegate { Global.GUILayoutSingleLineLabel((string)Get<ObjectInfo>(this).Description, GameManager.FontSizeSmall); });
		if (!IsAvailable)
		{
			BaseGameManager.GUILayoutLabelByGUICast("This commander is en route, and will arrive " + AvailabilityDescription(Availability.BaseWave), "UpgradeUnaffordable");
		}
		else
		{
			if (Global.TooltipStringIDBeingDrawn.Contains("Ammo"))
			{
				if (!IsCommanderTurretAvailable)
				{
					BaseGameManager.GUILayoutLabelByGUICast("Personal turret will be available " + AvailabilityDescription(Availability.BaseWave + Availability.CommanderTurretWaveOffset), "UpgradeUnaffordable");
				}
				else
				{
					string desc = "This is your ammunition for the commaner's turret.  Right clicking on any of the commander's turrets will teleport the commander's personal weapon platform to a position above the turret clicked on, and allow you to actively shoot down enemies.  These guns are very powerful, their damage scales to the enemy automatically, and they are not affected by the power of the turret they are teleported to.  Generally speaking, the guns will burn through ammo rather quickly, but you can practice their use before starting a wave without using any ammo.";
					Global.GUILayoutLabel(desc, BaseGameManager.ColorOfGUICast("Description"), GameManager.FontSizeNormal);
					TooltipShowCommanderTurretInfo();
				}
			}
			else if (Global.TooltipStringIDBeingDrawn.Contains("Energy"))
			{
				if (!IsEnergySpecialAvailable)
				{
					BaseGameManager.GUILayoutLabelByGUICast("Energy attack will be available " + AvailabilityDescription(Availability.BaseWave + Availability.EnergySpecialWaveOffset), "UpgradeUnaffordable");
				}
				else
				{
					string desc = "This is your energy bar, which builds as the commander's turrets kill opponents.  This is used to power the commander's special attack, which is performed when right clicking on the commander panel.";
					Global.GUILayoutLabel(desc, BaseGameManager.ColorOfGUICast("Description"), GameManager.FontSizeNormal);
					EnergySpecialAbility.OnGUI();
				}
			}
			else
			{
				string description = null;

				// An unmatched preference leaves description null.
				switch (PrimaryTargetingPreference)
				{
					case TargetSortingMethod.Closest:
						description = "This commander's structures will target the nearest enemies first.";
						break;
					case TargetSortingMethod.FarthestProgress:
						description = "This commander's structures will target enemies further along their path to the city.";
						break;
					case TargetSortingMethod.HighestNormalizedHealth:
						description = "This commander's structures will prefer targets that have suffered the least damage.";
						break;
					case TargetSortingMethod.LowestNormalizedHealth:
						description = "This commander's structures will prefer targets that have suffered the most damage.";
						break;
					case TargetSortingMethod.Largest:
						description = "This commander's structures will prefer the largest targets.";
						break;
					default:
						break;
				}
				Global.GUILayoutLabel(description, BaseGameManager.ColorOfGUICast("SmallDescription"), GameManager.FontSizeSmall);
				TooltipShowCommanderTurretInfo();
				if (!IsStructuresAvailable)
				{
					BaseGameManager.GUILayoutLabelByGUICast("Standard structures will be available " + AvailabilityDescription(Availability.BaseWave + Availability.StructuresWaveOffset), "UpgradeUnaffordable");
				}
				if (!IsMicroStructuresAvailable)
				{
					BaseGameManager.GUILayoutLabelByGUICast("Micro structures will be available " + AvailabilityDescription(Availability.BaseWave + Availability.MicroStructuresWaveOffset), "UpgradeUnaffordable");
				}
				if (!IsEnergySpecialAvailable)
				{
					BaseGameManager.GUILayoutLabelByGUICast("Energy attack will be available " + AvailabilityDescription(Availability.BaseWave + Availability.EnergySpecialWaveOffset), "UpgradeUnaffordable");
				}
			}
		}
	}

	/// <summary>
	/// Energy from a kill is added through ClampedValue. Victims without a Creep add nothing.
	/// </summary>
	private void OnKill(GameObject victim)
	{
		Creep creep = victim.GetComponent<Creep>();
		if (creep)
			Energy.ClampedValue += creep.EnergyFromKill;
	}

	// Update is called once per frame
	private void Update()
	{

		// recovery of ammo during the build phase
		if (SentinelsLevel.Running.Phase == SentinelsLevel.EPhase.Building && StartBuildingAmmo != -1)
			Ammo.Value = StartBuildingAmmo;
		else
			StartBuildingAmmo = Ammo.Value;


		// The tooltip id joins the hovered element names in hover order. Tooltip later checks it
		// for "Ammo" or "Energy".
		if (HUDElementsMousingOver.Count > 0)
		{
			string id = string.Empty;
			foreach (UIElement element in HUDElementsMousingOver)
			{
				id += element.name;
			}
			Global.SetDefaultOnGUIForTooltipForThisFrame(gameObject, id, Tooltip);

			// The energy special can fire only while an action is in progress.
			if (SentinelsLevel.IsActionInProgress)
			{
				bool wasClicked = false;
				foreach (UIElement element in HUDElementsMousingOver)
				{
					// A right-click release over the panel while an action is in progress fires
					// the energy special once its wave has come.
					if (Input.GetMouseButtonUp(1))
						wasClicked = true;
				}
				// AttemptActivate still checks the energy cost itself, so a click with too little
				// energy does nothing.
				if (wasClicked && IsEnergySpecialAvailable)
				{
					EnergySpecialAbility.AttemptActivate(this);
				}
			}
		}
		// The panel is built on the first frame where the HUD camera and prefab exist. After that
		// HUDPanel is set and this block is skipped.
		if (!HUDPanel && GameManager.Singleton.HUDCamera && HUDPanelPrefab)
		{
			HUDPanel = (GameObject)Instantiate(HUDPanelPrefab);

			GameManager.Singleton.MoveToHUDCamera(HUDPanel);

			Global.MoveToAnchor(HUDPanel, HUDPanelPrefab, "CommanderPanelAnchor" + (1 + Index));
			AmmoStatusBar = new DisplayedAdvancedValue();
			AmmoStatusBar.AutoConnect(HUDPanel, "AmmoStatusBar");
			// The bars are bound to the Ammo and Energy objects themselves rather than to values
			// copied from them.
			AmmoStatusBar.Value = Ammo;

			EnergyStatusBar = new DisplayedAdvancedValue();
			EnergyStatusBar.AutoConnect(HUDPanel, "EnergyStatusBar");
			EnergyStatusBar.Value = Energy;

			FindInBranch<Renderer>(HUDPanel, "CommanderPic").material.mainTexture = Photo2x1Small;

			// Each panel element gets this GameObject as an event recipient; OnMouseEnter and
			// OnMouseExit take a UIElement.
			foreach (UIElement element in HUDPanel.GetComponentsInChildren<UIElement>())
			{
				element.EventRecipients.Add(gameObject);
			}
		}

		// A right-click press while no turret is being controlled checks the hovered structures.
		// The first one owned by this commander, listed in ControlledTurrets, and with the
		// commander turret unlocked gets the turret spawned on it; break limits this to one.
		if (Input.GetMouseButtonDown(1) && !SentinelsLevel.CurrentTurretBeingControlled)
		{
			foreach (Structure structure in StructurePlacementHandler.Singleton.StructuresMousingOver)
			{
				if ((structure.Owner as Commander) == this && ControlledTurrets.Contains(structure) && IsCommanderTurretAvailable)
				{
					Debug.Log("RClicked on " + structure);
					GameObject structureObject = InstantiateAsChild(structure.gameObject, CommanderTurret.gameObject);
					SentinelsLevel.CurrentTurretBeingControlled = structureObject.GetComponent<TurretController>();
					structureObject.Assure<LandaVelLightTarget>();
					SentinelsLevel.CurrentTurretBeingControlled.Activate(Camera.main, structure);
					StructurePlacementHandler.Singleton.ClearTool();

					// Every weapon on the spawned turret draws from this commander's Ammo. Its
					// kills are also reported to the commander-gun statistic.
					foreach (Weapon weapon in SentinelsLevel.CurrentTurretBeingControlled.GetComponentsInChildren<Weapon>())
					{
						weapon.ResourceToDrawFrom = Ammo;
						weapon.ReportKillStatistics.Add(Sentinels.StatCreepsKilledWithCommanderGun);
					}
					if (SentinelsLevel.IsContinuousMode)
					{
						// In continuous mode, each damage model component's current model gets a
						// scale of 2.
						foreach (DamageModelComponent damageModelComponent in structureObject.GetComponentsInChildren<DamageModelComponent>())
						{
							damageModelComponent.CurrentModel.ApplyScale(2.0f);
						}
					}

					break;
				}
			}
		}
	}
}
