/*
 * A Unity component for a placeable structure on a Foundation. It tests whether its layout grid
 * fits a foundation and keeps its built state in a shared static list. It also buys, sells and
 * upgrades against the money held in its UpgradeInfo, and each frame sets its hover, selection,
 * placement and tier-tint colors. Build parents the object to the foundation before setting
 * IsBuilt, which registers it and makes the old or new foundation refresh its masks and neighbors;
 * Sell clears IsBuilt before destroying. Kills are forwarded to an owner component, or else to the
 * static manager.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using LandaVel;

[AddComponentMenu("Construction/Structure")]
public class Structure : AdvancedMonoBehavior
{
	/// <summary>
	/// Rebuilt from empty by UpdateStructureNeighbors; holds other structures on the same
	/// foundation that touch this one's neighbor cells.
	/// </summary>
	internal List<Structure> Neighbors = new List<Structure>();

	/// <summary>
	/// Events passed to the manager when no owner component exists; Kill carries the victim
	/// GameObject as its optional value.
	/// </summary>
	public enum EEvent
	{
		Unknown,
		Kill,
	}

	/// <summary>
	/// IsBuilding gates hover colors and tooltips in Update, and OnOwnerlessEvent receives kills
	/// that OnKill cannot give to an owner.
	/// </summary>
	public interface IManagement
	{
		bool IsBuilding { get; }
		void OnOwnerlessEvent(EEvent eventTriggered, object optionalValue);
	}

	////////////////////////////
	// Built structure management
	////////////////////////////

	private static List<Structure> _BuiltStructures = new List<Structure>();
	/// <summary>
	/// Every read first passes the list through Global.RemoveNull, and the IsBuilt setter adds and
	/// removes through this getter too.
	/// </summary>
	public static List<Structure> BuiltStructures { get { Global.RemoveNull(_BuiltStructures); return _BuiltStructures; } }

	/// <summary>
	/// Shared by every structure; it must be assigned before a built structure's Update or OnKill
	/// runs, since both dereference Manager.
	/// </summary>
	public static IManagement ManagerStatic;
	public IManagement Manager { get { return ManagerStatic; } }
	bool _IsBuilt = false;
	internal bool IsBuilt { get { return _IsBuilt; } set
	{
		// Setting the same value again does nothing, so a structure is never added to the list
		// twice.
		if(_IsBuilt != value)
		{
			// Captured before anything changes, because unbuilding clears the parent and
			// Foundation would then read null.
			Foundation oldFoundation = Foundation;
			_IsBuilt = value;
			// On build, Foundation is read from the current parent, so Build must set the parent
			// before setting this flag.
			if(_IsBuilt)
				BuiltStructures.Add(this);
			else
				BuiltStructures.Remove(this);

			// Being handle in Foundation.Structures
			if(_IsBuilt)
				Foundation.UpdateBuildingMasks();
			else
			{
				// Since the foundation may be destroyed, move this object somewhere so that the OnDestroys are called
				transform.parent = null;
				if(oldFoundation)
					oldFoundation.UpdateBuildingMasks();
			}

			// When building, oldFoundation is already the new foundation, since the parent was set
			// first; neighbors are refreshed either way.
			if(oldFoundation)
				oldFoundation.UpdateStructureNeighbors();
		}
	} }

	///////////////
	// Components
	///////////////

	/// <summary> Layout </summary>
	internal LayoutSurface Layout { get { if(this == null) return null; return gameObject.GetComponent<LayoutSurface>(); } }

	/// <summary> Sentry </summary>
	internal FastComponentRef<Sentry> _Sentry;
	/// <summary>
	/// Reads through the FastComponentRef created in Awake.
	/// </summary>
	internal Sentry Sentry { get { return _Sentry; } }

	////////////////
	// Color
	////////////////
	internal void SetColorToDefault()
	{
		// Restores every material the Color setter recorded. For example, a material that was
		// white and tinted red goes back to white.
		if(!_ColorIsDefault)
		{
			_ColorIsDefault = true;
			_Color = Color.black;
			foreach(var c in ColorizedMaterialsOriginalColors.Keys)
				c.color = ColorizedMaterialsOriginalColors[c];
		}
	}

	Color _Color;
	bool _ColorIsDefault = true;
	Dictionary<Material, Color> ColorizedMaterialsOriginalColors = new Dictionary<Material, Color>();
	internal Color Color
	{
		get
		{
			return _Color;
		}
		set
		{
			// Materials are only touched when the color changes, and each material's original is
			// stored only once, so repeated tints never overwrite it.
			if(value != _Color)
			{
				_Color = value;
				_ColorIsDefault = false;

				// Search through all renderers for anything with "_Color".  Set that to the color, and store the original color so we can reset it before deconstructing.
				Global.OnBranch<Renderer>(gameObject, (r) =>
				{
					foreach(Material m in r.materials)
					{
						if(m.HasProperty("_Color"))
						{
							if(!ColorizedMaterialsOriginalColors.ContainsKey(m))
								ColorizedMaterialsOriginalColors.Add(m, m.color);
							m.color = value;
						}
					}
				});
			}
		}
	}

	public TemporaryBuff.Application BuffOnKill = new TemporaryBuff.Application();
	/// <summary>
	/// Holds tier, costs and AvailableMoney, which Build, Sell and AttemptUpgrade all change.
	/// </summary>
	public UpgradeInfo CurrentUpgradeInfo = new UpgradeInfo();
	public float EffectScale = 1f;

	void Awake()
	{
		_Sentry = new FastComponentRef<Sentry>(this);
	}

	// If this wants to build on that foundation, return yes
	internal delegate void CompareBlocksDelegate(Point2DInt foundationPosition, LayoutSurfaceDataContainer.BlockDefinition foundationBlock, Point2DInt structurePosition, LayoutSurfaceDataContainer.BlockDefinition structureBlock);
	/// <summary>
	/// Visits each cell of this layout, maps it to its snapped world position and then to the
	/// foundation's grid cell, and passes both blocks to d. A 2x3 layout calls d six times; the
	/// result is always true.
	/// </summary>
	internal bool CompareBlocks(Foundation foundation, CompareBlocksDelegate d)
	{
		// Cycle through all X and Y
		for(int x = 0; x < Layout.LayoutData.SizeX; x++)
			for(int y = 0; y < Layout.LayoutData.SizeY; y++)
			{
				Point2DInt cellPosition = new Point2DInt(x, y);
				Point2DInt mousePositionInFoundation = foundation.Layout.GetMouseGridPosition(Layout.GetSnappedWorldPosition(cellPosition));
				d(mousePositionInFoundation, foundation.Layout.LayoutData.GetBlock(mousePositionInFoundation), cellPosition, Layout.LayoutData.GetBlock(cellPosition));
			}
		return true;
	}
	internal bool CanBuild(Foundation foundation)
	{
		bool ret = true;

		// Fails if any solid structure cell lies over a non-solid or masked foundation cell. The
		// return only leaves this callback, so later cells are still visited, but ret stays false.
		CompareBlocks(foundation, delegate(Point2DInt foundationPosition, LayoutSurfaceDataContainer.BlockDefinition foundationBlock, Point2DInt structurePosition, LayoutSurfaceDataContainer.BlockDefinition structureBlock)
		{
			if(structureBlock.IsSolid)
			{
				if(!foundationBlock.IsSolid || foundation.IsMaskedForBuild(foundationPosition))
				{
					ret = false;
					return;
				}
			}
		});

		return ret;
	}

	/// <summary>
	/// Deducts InitialPurchasePrice from AvailableMoney after registering.
	/// </summary>
	internal void Build(Foundation foundation)
	{
		// Let the attack children follow normal level transforms
		transform.parent = foundation.transform;
		IsBuilt = true;
		CurrentUpgradeInfo.AvailableMoney -= CurrentUpgradeInfo.InitialPurchasePrice;
	}

	// Statistics

	public class StructureStatGroup : Statistics.StatGroup
	{
		public Statistics.StatGroup.IntStat Damage = new Statistics.StatGroup.IntStat();
		public Statistics.StatGroup.IntStat Kills = new Statistics.StatGroup.IntStat();
		public Statistics.StatGroup.IntStat ProjectilesFired = new Statistics.StatGroup.IntStat();
	}
	StructureStatGroup _CurrentStats;
	public StructureStatGroup CurrentStats { get
	{
		// Do not do a nullcheck.
		// In many cases, the instance will stay non-null after Unity destroys it, and it's
		// gc timer kicks in.  To solve this, make the get function always create thier data
		// on call if it's not allocated.
		if(_CurrentStats == null) _CurrentStats = new StructureStatGroup();
		return _CurrentStats;
	} }
	/// <summary>
	/// Null when there is no parent or the parent has no Foundation. FoundationAnchor and
	/// UpdateStructureNeighbors need it to be non-null.
	/// </summary>
	public Foundation Foundation { get
	{
		// parent.gameObject is a valid component, BUT parent itself is not.
		if(transform.parent && transform.parent.gameObject.GetComponent<Foundation>())
			return transform.parent.gameObject.GetComponent<Foundation>();
		return null;
	} }
	internal int SellPrice { get
	{
		// SalePrice is told whether this structure has never fired a projectile.
		return CurrentUpgradeInfo.SalePrice(CurrentStats.ProjectilesFired.Instances == 0);
	} }

	internal void Sell()
	{
		// Clearing IsBuilt first unparents the object and updates the old foundation, and only
		// then is the price credited and the object destroyed.
		IsBuilt = false;
		CurrentUpgradeInfo.AvailableMoney += SellPrice;
		Destroy(gameObject);
	}

	////////////////////
	// Name
	////////////////////

	public string Name
	{
		get
		{
			string name = GetComponent<ObjectInfo>().Name;
			// Tier 0 keeps the plain ObjectInfo name; tier 1 gives "Name MK 2".
			if(CurrentUpgradeTier > 0)
				name += " MK " + (CurrentUpgradeTier + 1);
			return name;
		}
	}

	////////////////
	// GetFromParents
	////////////////
	public static Structure Get(GameObject o)
	{
		// Check in parents to see if the laser itself has the component
		Structure s = AdvancedMonoBehavior.GetFromParents<Structure>(o);
		// If no parent holds a Structure, a projectile is traced back to the weapon that fired it
		// and searched again; the result is null when neither search succeeds.
		if(s)
			return s;

		Weapon weaponThatFiredThis = null;
		if(o.GetComponent<WeaponProjectile>())
		{
			weaponThatFiredThis = o.GetComponent<WeaponProjectile>().WeaponThatFiredThis;
			if(weaponThatFiredThis)
			{
				s = Get(weaponThatFiredThis.gameObject);
			}
		}
		return s;
	}

	////////////////
	// Upgrade components
	////////////////

	public int CurrentUpgradeTier { get { return CurrentUpgradeInfo.CurrentUpgradeTier; } }


	////////////////
	// Upgrade functions
	////////////////

	public virtual void AttemptUpgrade()
	{
		// Availability, cost and money are checked before any change, so a failed attempt leaves
		// tier and money untouched.
		if(CurrentUpgradeInfo.IsUpgradeAvailable && CurrentUpgradeInfo.CurrentUpgradeCost <= CurrentUpgradeInfo.AvailableMoney)
		{
			CurrentUpgradeInfo.AvailableMoney -= CurrentUpgradeInfo.CurrentUpgradeCost;
			CurrentUpgradeInfo.CurrentUpgradeTier ++;
			PlayOneShot(SharedLevelData.Singleton.MiscAudio.UpgradeStructure, 1f, 1f);

			// Sends the updated info to components on this object and its children.
			BroadcastMessage("UpgradeInfoChangedEvent", CurrentUpgradeInfo);
		}
	}


	////////////////
	// GUI
	////////////////

	public bool IsSelected { get { if(!StructurePlacementHandler.Singleton) return false; return StructurePlacementHandler.Singleton.BuiltStructuresSelectionHandler.IsSelected(this); } }
	/// <summary>
	/// The foundation grid cell under this layout's cell (0,0). It serves as the offset that lines
	/// up both layouts in UpdateStructureNeighbors.
	/// </summary>
	public Point2DInt FoundationAnchor { get
	{
		Point2DInt unsnappedPos = new Point2DInt();
		// Since the structure is snapped to the mouse pos, we need to re-unsnap, so we convert back to the real world position
		return Foundation.Layout.GetMouseGridPosition(Layout.GetSnappedWorldPosition(unsnappedPos));
	} }

	/// <summary>
	/// "Hover" plays only when hover info is enabled and the mouse is over this structure; every
	/// other case plays "GoIdle".
	/// </summary>
	void UpdateMouseHoverVisuals()
	{
		// Set mousing over
		if(Sentry)
		{
			// And which class to tell it to blink that we're hovering over it
			if(_ShowMouseHoverInfo && _IsMouseHoveringOverThis)
				Sentry.TargetAquirer.ActivateRangeVisualizationAnimation("Hover", 3f);
			else
				Sentry.TargetAquirer.ActivateRangeVisualizationAnimation("GoIdle", 4f);
		}
	}

	internal bool IsMouseOverThis
	{
		get
		{
			return _IsMouseHoveringOverThis;
		}
		set
		{
			// The visuals update only when the value really changes.
			if(value != _IsMouseHoveringOverThis)
			{
				_IsMouseHoveringOverThis = value;
				// When we update this value, we immediately update the visuals
				UpdateMouseHoverVisuals();
			}
		}
	}

	// The flag for showing the mousing over
	bool _IsMouseHoveringOverThis = false;

	bool ShowMouseHoverInfo
	{
		get
		{
			return _ShowMouseHoverInfo;
		}
		set
		{
			if(value != _ShowMouseHoverInfo)
			{
				_ShowMouseHoverInfo = value;
				// When we update this value, we immediately update the visuals
				UpdateMouseHoverVisuals();
			}
		}
	}
	bool _ShowMouseHoverInfo = false;
	/// <summary>
	/// If this is a Component, OnKill forwards kills to it by SendMessage; any other value, null
	/// included, sends them to Manager.
	/// </summary>
	public object Owner;

	void OnKill(GameObject victim)
	{
		// If there's no owner object, send an ownerless event
		if(Owner as Component)
			(Owner as Component).SendMessage("OnKill", victim);
		else
			Manager.OnOwnerlessEvent(EEvent.Kill, victim);

		// Counted whichever path received the kill.
		CurrentStats.Kills.NewInstance(1);
	}

	EColorizeMethod ColorizeMethod;
	enum EColorizeMethod
	{
		None,
		UpgradeTier,
	}

	int LastColorizationFrameCalculated = 0;
	/// <summary>
	/// A value from 0 to 1 giving this structure's tier relative to all built structures; any
	/// colorizing structure may write it into another.
	/// </summary>
	float ColorizationLevel = 0;
	void LateUpdate()
	{
		// Each colorizing structure recomputes every built structure's level, at most once per
		// frame for itself.
		if(ColorizeMethod != EColorizeMethod.None)
		if(LastColorizationFrameCalculated != Time.frameCount)
		{
			LastColorizationFrameCalculated = Time.frameCount;

			// Because highest starts at 2, tiers 0 and 1 map to 0 and 0.5. Equal tiers, for
			// example all 3, give 0.5. With tiers 1, 3 and 5 the levels are 0, 0.5 and 1.
			int lowest = 10000, highest = 2;
			foreach(Structure s in StructurePlacementHandler.Singleton.BuiltStructures)
			{
				if(s.CurrentUpgradeInfo.CurrentUpgradeTier < lowest) lowest = s.CurrentUpgradeInfo.CurrentUpgradeTier;
				if(s.CurrentUpgradeInfo.CurrentUpgradeTier > highest) highest = s.CurrentUpgradeInfo.CurrentUpgradeTier;
			}
			foreach(Structure s in StructurePlacementHandler.Singleton.BuiltStructures)
			{
				if(highest == lowest)
					s.ColorizationLevel = .5f;
				else
					s.ColorizationLevel = (float)(s.CurrentUpgradeTier - lowest) / (highest - lowest);
			}
		}
		switch(ColorizeMethod)
		{
		case EColorizeMethod.None:
			SetColorToDefault();
			break;
		case EColorizeMethod.UpgradeTier:
			Color tempColor = new Color();
			float colorizeExponent = .55f;
			// Level 0 gives pure green and level 1 pure red; at 0.5 both channels are about 0.68,
			// since the exponent below 1 brightens the middle.
			tempColor.r = Mathf.Pow(ColorizationLevel, colorizeExponent);
			tempColor.g = Mathf.Pow(1 - ColorizationLevel, colorizeExponent);
			tempColor.a = 0;

			if(ColorizeMethod == EColorizeMethod.UpgradeTier)
			{
				// An unaffordable upgrade is dimmed to a quarter and lifted by 0.25 on all three
				// channels, so full green becomes (0.25, 0.5, 0.25).
				if(CurrentUpgradeInfo.IsUpgradeAffordable == false)
				{
					tempColor.r *= .25f;
					tempColor.g *= .25f;
					tempColor.r += .25f;
					tempColor.g += .25f;
					tempColor.b += .25f;
				}
				else
				{
					// An affordable upgrade pulses red and green by ±0.25, repeating about every
					// 0.79 seconds of realtime.
					float pulseValue = Mathf.Sin(Global.RealtimeSinceLevelLoaded * 8) * 0.25f;
					tempColor.r += pulseValue;
					tempColor.g += pulseValue;
				}
			}
			// Because the pulse changes each frame, the setter recolors materials every frame
			// while it is active.
			Color = tempColor;
			break;
		}
	}

	/// <summary>
	/// Shifts each other structure's solid cells by its anchor, then by this anchor, and tests them
	/// against this layout's neighbor coordinates. With this anchor at (2,2), another at (3,2) and
	/// its solid cell (0,0), the result (1,0) matches a neighbor coordinate (1,0). After the first
	/// match that structure is added once, then the loop moves on.
	/// </summary>
	internal void UpdateStructureNeighbors()
	{
		Neighbors.Clear();
		List<Point2DInt> myNeighborCoords = Layout.NeighborCoordinates;
		Point2DInt fa = FoundationAnchor;
		foreach(Structure s in Foundation.StructuresBuiltOnThis)
		{
			if(this != s)
			{
				List<Point2DInt> theirSolidCoords = s.Layout.SolidCoordinates;
				Point2DInt sfa = s.FoundationAnchor;
				foreach(Point2DInt p in theirSolidCoords)
				{
					Point2DInt pp = p + sfa;
					if(myNeighborCoords.Contains(pp - fa))
					{
						Neighbors.Add(s);
						break;
					}
				}
			}
		}
		Global.Broadcast("OnStructureNeighborsUpdated", this, Global.Branch(gameObject));
	}

	void Update()
	{
		// Set to false by default, and only let the mouse layout set it to true if it's currently being moused over
		IsMouseOverThis = false;

		// Turn off colorization by default
		ColorizeMethod = EColorizeMethod.None;
		// The tint applies only while the Upgrade tool's gizmos are active and an upgrade exists.
		if(StructurePlacementHandler.Singleton.IsGizmosActive(StructurePlacementHandler.ETool.Upgrade))
		{
			if(CurrentUpgradeInfo.IsUpgradeAvailable)
			{
				ColorizeMethod = EColorizeMethod.UpgradeTier;
			}
		}

		if(Layout)
		{
			if(IsBuilt)
			{
				ShowMouseHoverInfo = !StructurePlacementHandler.IsBuildingDisabled;
				IsMouseOverThis = StructurePlacementHandler.Singleton.StructuresMousingOver.Contains(this);
				StructurePlacementHandler.Singleton.BuiltStructuresSelectionHandler.CheckForClick(this, IsMouseOverThis);
				// While building, selection shows cyan and hovering shows half green; otherwise
				// the layout goes black.
				if(Manager.IsBuilding)
				{
					if(IsMouseOverThis)
					{
						if(IsSelected)
						Layout.ColorTarget = Color.cyan;
						else
						Layout.ColorTarget = Color.green * .5f;
					}
					else
					{
						if(IsSelected)
							Layout.ColorTarget = Color.cyan;
						else
						Layout.ColorTarget = Color.black;
					}
				}
				else
				{
					Layout.ColorTarget = Color.black;
				}

				// The tooltip appears only for a hovered structure that is not selected.
				if(Manager.IsBuilding && IsMouseOverThis && !IsSelected)
				{
					Global.SetDefaultOnGUIForTooltipForThisFrame(gameObject,
					"",
					delegate()
					{
						OnGUIAddTitle();
						OnGUIObjectInfoTooltip();
					});
				}
			}
			else
			{
				// The unbuilt preview is green only when a foundation is hovered, building is
				// enabled and CanBuild passes; every other case is red.
				if(StructurePlacementHandler.Singleton.MouseOverFoundation && !StructurePlacementHandler.IsBuildingDisabled)
				{
					if(CanBuild(StructurePlacementHandler.Singleton.MouseOverFoundation))
						Layout.ColorTarget = Color.green;
					else
						Layout.ColorTarget = Color.red;
				}
				else
				{
					Layout.ColorTarget = Color.red;
				}

            	// AIM TOWARDS BUILD HINT
				if(StructurePlacementHandler.Singleton.StructureBeingPlaced == this)
				if(Sentry)
				if(Sentry.TargetAquirer)
				{
					Sentry.TargetAquirer.ActivateRangeVisualizationAnimation("Build", 2f);
				}
            }
        }
	}

	/// <summary>
	/// Uses Name, so upgraded structures show their MK suffix.
	/// </summary>
	public virtual void OnGUIAddTitle()
	{
		Global.GUIColorize(BaseGameManager.ColorOfGUICast("Title"), delegate(){
			Global.GUILayoutSingleLineLabel(Name, GameManager.FontSizeLarge);
		});
	}

	public virtual void OnGUIForUpgrade()
	{
		// Child components draw their own upgrade rows before the cost line.
		BroadcastMessage("OnGUIForUpgradeEvent");
		GUILayout.BeginHorizontal();
		Global.GUIColorize(BaseGameManager.ColorOfGUICast("Title"), delegate(){
			GUILayout.Label("Upgrade cost:", Global.Sized(GameManager.FontSizeNormal, GUI.skin.label));
		});
		Global.GUIColorize(CurrentUpgradeInfo.IsUpgradeAffordable ? BaseGameManager.ColorOfGUICast("UpgradeNumber") : BaseGameManager.ColorOfGUICast("UpgradeUnaffordable"), delegate(){
			GUILayout.Label(" $" + Global.FormatForScore(CurrentUpgradeInfo.CurrentUpgradeCost), Global.Sized(GameManager.FontSizeNormal, GUI.skin.label));
		});
		GUILayout.EndHorizontal();
	}

	public void OnGUIObjectInfoTooltip()
	{
		// With the Upgrade tool on a built structure that has an upgrade, only the upgrade view is
		// drawn. In every other case the purchase info is drawn, plus the price while unbuilt. "No
		// Upgrade Available" appears only under the Upgrade tool when no upgrade remains.
		bool canAccessUpgrade = IsBuilt && StructurePlacementHandler.Singleton.CurrentTool == StructurePlacementHandler.ETool.Upgrade;

		if(canAccessUpgrade)
		{
			if(CurrentUpgradeInfo.IsUpgradeAvailable)
			{
				OnGUIForUpgrade();
				return;
			}
		}

		BroadcastMessage("OnGUIForPurchaseEvent");
		BuffOnKill.OnGUI("An enemy kill", null);

		// If not yet built, show its price
		if(!IsBuilt)
		{
			GUILayout.BeginHorizontal();
			Global.GUIColorize(BaseGameManager.ColorOfGUICast("Title"), delegate(){
				GUILayout.Label("Price:", Global.Sized(GameManager.FontSizeNormal, GUI.skin.label));
			});
			Global.GUIColorize(CurrentUpgradeInfo.IsPurchaseAffordable ? BaseGameManager.ColorOfGUICast("UpgradeNumber") : BaseGameManager.ColorOfGUICast("UpgradeUnaffordable"), delegate(){
				GUILayout.Label(" $" + Global.FormatForScore(CurrentUpgradeInfo.InitialPurchasePrice), Global.Sized(GameManager.FontSizeNormal, GUI.skin.label));
			});
			GUILayout.EndHorizontal();
		}

		if(canAccessUpgrade)
			if(!CurrentUpgradeInfo.IsUpgradeAvailable)
			{
				Global.GUIColorize(BaseGameManager.ColorOfGUICast("UpgradeUnaffordable"), delegate(){
					GUILayout.Label("No Upgrade Available", Global.Sized(GameManager.FontSizeNormal, GUI.skin.label));
				});
			}
	}
}
