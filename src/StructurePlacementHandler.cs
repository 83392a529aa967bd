/*
 * Drives building and editing structures in the scene. Each frame, Update casts a ray from the
 * mouse and walks the hits nearest first. From them it finds the foundation under the cursor, a
 * snapped build position and every built structure under the cursor. It then either opens a radial
 * build menu on a foundation click, moves and commits the structure being placed, opens a tool
 * menu for the current selection, or applies the active Upgrade or Sell tool.
 * OnGUIFromGameLauncher is registered in Start and draws the bottom bar of structure, adjustment
 * and tool buttons. Buildable structures come in two index-aligned lists, prefabs and the hidden
 * child instances made from them, gathered lazily by a scene-wide message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LandaVel;

[AddComponentMenu("Construction/StructurePlacementHandler")]

public class StructurePlacementHandler : AdvancedMonoBehavior
{
    /// <summary>
    /// When true, Update calls CancelAll every frame, the foundation-click build menu is not
    /// opened, IsDisableRadialMenu reports true and the bottom GUI bar is not drawn.
    /// </summary>
    static internal bool IsBuildingDisabled = false;

    ////////////////////////////////////////////////////
    #region Singleton
    ////////////////////////////////////////////////////

    static internal Singleton<StructurePlacementHandler> _Singleton = new Singleton<StructurePlacementHandler>();
    static internal StructurePlacementHandler Singleton
    {
        get { return (StructurePlacementHandler)_Singleton; }
    }
    #endregion Singleton

    ////////////////////////////////////////////////////
    #region Attributes
    ////////////////////////////////////////////////////

    GameObject MouseFollowingListener = null;
    /// <summary>
    /// Distance from the listener to its parent, measured once in Start. Update keeps the listener
    /// on the mouse ray at this distance.
    /// </summary>
    float MouseFollowingListenerDistance = 0;
    /// <summary>
    /// Root object that parents the buttons of whichever radial menu is open. There is at most one,
    /// and every path that destroys it also sets this to null so the next open check sees it as
    /// closed.
    /// </summary>
    GameObject CurrentRadialMenu = null;
    /// <summary>
    /// Set by the toolbar buttons, which toggle it. While it is Upgrade or Sell, a left press
    /// applies that tool to every built structure under the cursor instead of selecting.
    /// </summary>
    internal ETool CurrentTool = ETool.None;
    /// <summary>
    /// Reset to None on each Repaint pass of the GUI, then set to the tool whose button the mouse
    /// is inside. IsGizmosActive treats hovering over a tool button the same as having that tool
    /// active.
    /// </summary>
    internal ETool ToolMouseIsHoveringOver = ETool.None;
    /// <summary>
    /// True only while InternalGatherBuildableStructures runs. It stops the BuildableStructures
    /// getters from starting a second gather if a message receiver reads them during the broadcast.
    /// </summary>
    bool BuildingStructureList = false;
    /// <summary>
    /// Where a structure would be built. It is the nearest usable hit point, snapped to the
    /// foundation grid when the cursor is over an enabled foundation.
    /// </summary>
    internal Vector3 WorldBuildPosition;
    /// <summary>
    /// Point of the nearest ray hit that is not part of the structure being placed.
    /// </summary>
    internal Vector3 WorldHighestMousePosition;
    /// <summary>
    /// The instance following the mouse until it is built or cancelled. StructureBeingPlacedPrefab
    /// is the prefab it was made from and is what StructureBuiltDelegates receive as the source.
    /// </summary>
    internal Structure StructureBeingPlaced = null;
    Structure StructureBeingPlacedPrefab = null;
    internal Foundation MouseOverFoundation = null;
    /// <summary>
    /// Integer grid cell under the cursor. It is only refreshed while nothing is being placed, and
    /// the foundation-click build menu uses it to position itself.
    /// </summary>
    Point2DInt MouseOverFoundationGridPosition;
    internal int MouseOverBuildSurfacePosX = 0;
    internal int MouseOverBuildSurfacePosY = 0;

    /// <summary>
    /// Each adjustment is shown as a purchase button after the structure buttons when it has an
    /// ObjectInfo.
    /// </summary>
    internal List<Adjustment> AvailableAdjustments = new List<Adjustment>();
    /// <summary>
    /// Filled by the GatherBuildTools broadcast in Start and then swapped for child instances. The
    /// toolbar and the selection radial menu both build their buttons from it.
    /// </summary>
    internal List<ObjectInfo> BuildTools = new List<ObjectInfo>();
    internal List<Structure> BuiltStructures = new List<Structure>();
    /// <summary>
    /// Bound to BuiltStructures in Start, so selection works over structures built through this
    /// handler.
    /// </summary>
    internal ListSelectionHandler<Structure> BuiltStructuresSelectionHandler = new ListSelectionHandler<Structure>();
    /// <summary>
    /// Prefab lists and instance lists are kept in the same sorted order. StartPlacingStructure
    /// finds an instance's prefab by reading the prefab list at the instance's index in the
    /// instance list.
    /// </summary>
    List<Structure> _BuildableStructuresPrefabs = new List<Structure>();
    List<Structure> _BuildableStructures = new List<Structure>();
    internal List<Structure> _SingleBlockBuildableStructuresPrefabs = new List<Structure>();
    internal List<Structure> _SingleBlockBuildableStructures = new List<Structure>();

    /// <summary>
    /// Rebuilt in every Update from the ray hits, and read by the tools and by the foundation-click
    /// check.
    /// </summary>
    List<Structure> _StructuresMousingOver = new List<Structure>();
    /// <summary>
    /// Screen rects of each selected structure's upgrade block, recorded by the measuring pass of
    /// OnGUISelectedStructureUpgrades and used by its drawing pass as click areas.
    /// </summary>
    Dictionary<Structure, Rect> StructurePositions = new Dictionary<Structure, Rect>();

    Rect Pos;

    #endregion Attributes

    #region Delegates and Events

    /// <summary>
    /// Called after a successful Build with the new structure and the object it was copied from.
    /// For toolbar placement that object is the prefab; for the foundation-click menu it is the
    /// clicked menu object.
    /// </summary>
    public delegate void StructureBuiltDelegate(Structure structureBuilt, Structure prefabBuiltFrom);

    /// <summary>
    /// The callbacks are invoked in list order on the Singleton instance, after Build and before
    /// the structure is added to BuiltStructures.
    /// </summary>
    public List<StructureBuiltDelegate> StructureBuiltDelegates = new List<StructureBuiltDelegate>();

    public enum ETool
    {
        None,
        Upgrade,
        Sell,
    }

    public void ClearTool()
    {
        CurrentTool = StructurePlacementHandler.ETool.None;
    }

    /// <summary>
    /// Maps a tool object to an ETool by name prefix. For example, "ToolSellAll" gives Sell and
    /// "ToolUpgradeFast" gives Upgrade; any other name gives None. The Sell prefix is tested first.
    /// </summary>
    internal ETool GetTool(ObjectInfo oi)
    {
        if (oi.name.StartsWith("ToolSell"))
        {
            return StructurePlacementHandler.ETool.Sell;
        }
        if (oi.name.StartsWith("ToolUpgrade"))
        {
            return StructurePlacementHandler.ETool.Upgrade;
        }
        return StructurePlacementHandler.ETool.None;

    }

    internal bool IsGizmosActive(ETool tool)
    {
        if (CurrentTool == tool)
        {
            return true;
        }
        if (ToolMouseIsHoveringOver == tool)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the selection handler's own list, so clearing this list clears the selection.
    /// </summary>
    public List<Structure> SelectedStructures {get {return BuiltStructuresSelectionHandler.SelectedList;}}

    /// <summary>
    /// Destroys the hidden instances and clears both instance lists, then gathers again. The prefab
    /// lists are replaced by whatever the new gather collects.
    /// </summary>
    public void RebuildBuildableStructuresList()
    {
        foreach (Structure s in _BuildableStructures)
        {
            GameObject.Destroy(s.gameObject);
        }
        foreach (Structure s in _SingleBlockBuildableStructures)
        {
            GameObject.Destroy(s.gameObject);
        }
        _BuildableStructures.Clear();
        _SingleBlockBuildableStructures.Clear();
        InternalGatherBuildableStructures();
    }

    void InternalGatherBuildableStructures()
    {
        BuildingStructureList = true;
        Debug.Log("Gathering structures");
        // Sends GatherBuildableStructures to every GameObject found in the scene, passing this
        // handler. DontRequireReceiver skips objects that lack the method without an error.
        UnityEngine.Object[] stuffInScene = GameObject.FindSceneObjectsOfType(typeof(GameObject));
        foreach (GameObject go in stuffInScene)
        {
            go.SendMessage("GatherBuildableStructures", this, SendMessageOptions.DontRequireReceiver);
        }

        // Whatever the broadcast left in the instance list is taken as the prefab list and sorted.
        // A fresh list then receives one child instance per prefab, in the same order, so the two
        // lists stay index-aligned.
        _BuildableStructuresPrefabs = _BuildableStructures;
        ObjectInfo.Sort<Structure>(_BuildableStructuresPrefabs);
        _BuildableStructures = new List<Structure>();
        for (int possibleStructureIndex = 0; possibleStructureIndex < _BuildableStructuresPrefabs.Count; possibleStructureIndex++)
        {
            GameObject newStructure = this.InstantiateAsChild(_BuildableStructuresPrefabs[possibleStructureIndex]);
            _BuildableStructures.Add(newStructure.GetComponent<Structure>());
					//old version launching structure from outside world - still needed for GUI I guess
            newStructure.transform.position = new Vector3(-5000, -5000, -5000);
        }
        // The same prefab-to-instance swap for the single-block structures that feed the
        // foundation-click build menu.
        _SingleBlockBuildableStructuresPrefabs = _SingleBlockBuildableStructures;
        ObjectInfo.Sort<Structure>(_SingleBlockBuildableStructuresPrefabs);
        _SingleBlockBuildableStructures = new List<Structure>();
        for (int possibleStructureIndex = 0; possibleStructureIndex < _SingleBlockBuildableStructuresPrefabs.Count; possibleStructureIndex++)
        {
            GameObject newStructure = this.InstantiateAsChild(_SingleBlockBuildableStructuresPrefabs[possibleStructureIndex]);
            _SingleBlockBuildableStructures.Add(newStructure.GetComponent<Structure>());
					//old version launching structure from outside world - still needed for GUI I guess
            newStructure.transform.position = new Vector3(-5000, -5000, -5000);
        }
        BuildingStructureList = false;
    }
	
	/// <summary>
	/// Gathers on first read, but only while both instance lists are empty and no gather is
	/// running. If a gather finds nothing, every later read gathers again. Once either list has
	/// entries, it is never refreshed here; only RebuildBuildableStructuresList does that.
	/// </summary>
	internal List<Structure> BuildableStructures {get {
        if (_BuildableStructures.Count == 0 && _SingleBlockBuildableStructures.Count == 0 && !BuildingStructureList)
        {
            InternalGatherBuildableStructures();
        }
        return _BuildableStructures;
    }}
	
	internal List<Structure> SingleBlockBuildableStructures {get {
        if (_BuildableStructures.Count == 0 && _SingleBlockBuildableStructures.Count == 0 && !BuildingStructureList)
        {
            InternalGatherBuildableStructures();
        }
        return _SingleBlockBuildableStructures;
    }}

    /// <summary>
    /// Hands the backing list to Global.RemoveNull and then returns that same list. Update clears
    /// and refills it each frame through this getter.
    /// </summary>
    internal List<Structure> StructuresMousingOver {get {Global.RemoveNull<Structure>(_StructuresMousingOver);return _StructuresMousingOver;}set {_StructuresMousingOver = value;}}

    #endregion Delegates and Events


    /// <summary>
    /// Order matters here: the selection handler's delegates and list are set up first. BuildTools
    /// is gathered and replaced with child instances before tooltip delegates are attached, so
    /// those delegates land on the instances actually drawn.
    /// </summary>
    void Start()
    {
        BuiltStructuresSelectionHandler.CleanListDelegate = ListSelectionHandler<Structure>.CleanComponentList<Structure>;
        // When the selection is cleared, any open radial menu is removed at once.
        BuiltStructuresSelectionHandler.EventDelegate = (ListSelectionHandler<Structure>.EEvent e, Structure s) =>
        {
            if (e == ListSelectionHandler<Structure>.EEvent.Cleared)
            {
                Game.GracefulDestroy(CurrentRadialMenu);
                CurrentRadialMenu = null;
            }
        };
        GameManager.Singleton.DelegatesOnGUI.Add(OnGUIFromGameLauncher);
        BuiltStructuresSelectionHandler.ObjectList = BuiltStructures;

        MouseFollowingListener = Find("MouseFollowingListener");
        if (MouseFollowingListener != null)
        {
            // Requires the listener to have a parent; the measured length is kept as the fixed
            // depth used in Update.
            MouseFollowingListenerDistance = (MouseFollowingListener.transform.position - MouseFollowingListener.transform.parent.position).magnitude;
        }
        Global.BroadcastMessageToAll("GatherBuildTools", BuildTools);
        
        this.ReplaceWithInstancesAsChildren<ObjectInfo> (BuildTools);
        foreach (ObjectInfo ti in BuildTools)
        {
            ti.OnTooltipDelegate = OnGUIObjectInfoTooltip;
        }
    }

    /// <summary>
    /// Reading this property has a side effect. While a tool is active or hovered, it destroys any
    /// open radial menu before reporting true, so the selection menu cannot stay open in tool mode.
    /// </summary>
    bool IsDisableRadialMenu
    {
        get
        {
            if (StructurePlacementHandler.IsBuildingDisabled)
            {
                return true;
            }
            if (ToolMouseIsHoveringOver != ETool.None || CurrentTool != ETool.None)
            {
                Game.GracefulDestroy(CurrentRadialMenu);
                CurrentRadialMenu = null;
                return true;
            }
            return false;
        }
    }

    void Update()
    {
        MouseOverFoundation = null;

        // Captured before CancelAll and before placement can commit, so the foundation-click check
        // later in this frame still counts a structure that was being placed when the frame began.
        bool BlockableSelection = (StructureBeingPlaced != null);
        StructuresMousingOver.Clear();
        // A per-frame flag: cleared here and set again later in this frame while placing or while
        // a tool is active.
        BuiltStructuresSelectionHandler.SelectionDisabled = false;
        if (Global.IsKeyPressed(KeyCode.Mouse1)
|| StructurePlacementHandler.IsBuildingDisabled)
        {
            // A right-mouse press cancels the tool, menu and placement. Because the same happens
            // every frame while building is disabled, nothing can stay in progress in that state.
            CancelAll();
        }

        // Find the location of the ground     
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // The hits are sorted by distance from the camera, so the first hit kept gives
        // WorldHighestMousePosition and the first enabled foundation wins.
        RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity);
        Global.SortByDistance(hits, Camera.main.transform.position);
        int hitNumber = 0;
        BaseGameManager.DebugInfoForThisFrame.Add("Hits=" + hits.Length);
        bool FoundFirstHit = false;
        foreach (RaycastHit hit in hits)
        {
            // Hits on the structure being placed are skipped, so the cursor reads the ground or
            // buildings behind it.
            if (StructureBeingPlaced != null && StructureBeingPlaced.Branch.Contains(hit.collider.gameObject))
            {
                hitNumber++;
                continue; //don't bother with structure being placed
            }
            if (!FoundFirstHit)
            {
                FoundFirstHit = true;
                WorldHighestMousePosition = hit.point;
            }
            // Runs on each hit until an enabled foundation is found. A disabled foundation is
            // reset to null, so later hits are still checked. The snap always starts from the
            // nearest kept hit point, not from this foundation's own hit point.
            if (MouseOverFoundation == null)
            {
                MouseOverFoundation = hit.collider.GetComponent<Foundation>();
                if (MouseOverFoundation != null && MouseOverFoundation.enabled == false)
                {
                    MouseOverFoundation = null;
                }
                WorldBuildPosition = WorldHighestMousePosition;

                if (MouseOverFoundation != null)
                {
                    Vector2 MouseOverFoundationGridPositionAsFloat;
                    // While placing, the grid position is a float from the placed structure's
                    // layout, and the integer cell is left unchanged. Otherwise the integer cell
                    // is stored and converted to a float for snapping.
                    if (StructureBeingPlaced != null)
                    {
                        MouseOverFoundationGridPositionAsFloat = MouseOverFoundation.Layout.GetMouseFloatGridPositionForConstruction(WorldBuildPosition, StructureBeingPlaced.Layout);
                    }
                    else
                    {
                        LandaVel.Point2DInt newMouseOverFoundationGridPosition = MouseOverFoundation.Layout.GetMouseGridPosition(WorldBuildPosition);
                        MouseOverFoundationGridPosition = newMouseOverFoundationGridPosition;
                        MouseOverFoundationGridPositionAsFloat = new Vector2(newMouseOverFoundationGridPosition.X, newMouseOverFoundationGridPosition.Y);
                    }
                    BaseGameManager.DebugInfoForThisFrame.Add("Mousing over " + MouseOverFoundation.name + ", pos =" + MouseOverFoundationGridPositionAsFloat);
                    WorldBuildPosition = MouseOverFoundation.Layout.GetSnappedWorldPosition(MouseOverFoundationGridPositionAsFloat);
                }
            }
            // Every hit whose Structure reports IsBuilt is added, not only the nearest. A tool
            // click therefore acts on every built structure along the ray.
            if (hit.collider != null) // for buildings, give highest priority to things mousing over, e.g. not selecting the thing being built, but what's behind it
            {
                BaseGameManager.DebugInfoForThisFrame.Add("Checking collider " + hit.collider.gameObject.name);
                if (Get<Structure>(hit.collider) != null
&& Get<Structure>(hit.collider).IsBuilt
)
                {
                    StructuresMousingOver.Add(Get<Structure>(hit.collider));
                }
            }
            hitNumber++;
        }

        // The build menu opens on a left release only over an enabled foundation, with no built
        // structure under the cursor and nothing being placed at the start of the frame.
        if (Global.IsKeyReleased(KeyCode.Mouse0)
&& !StructurePlacementHandler.IsBuildingDisabled
            && (StructuresMousingOver.Count == 0)
            && MouseOverFoundation != null
            && !BlockableSelection
            )
        {
            // An open menu is closed with a short delay. Because it is nulled, the same click can
            // then open a new menu at the new cell.
            if (CurrentRadialMenu != null)
            {
                Game.GracefulDestroy(CurrentRadialMenu, 0.2f);
                CurrentRadialMenu = null;
            }
            if (CurrentRadialMenu == null)
            {
                // The menu is only created when DragDrop.Left.IsWithinThreshold(7) holds.
                if (DragDrop.Left.IsWithinThreshold(7))
                {
                    CurrentRadialMenu = new GameObject();
                    // The foundation and position are captured in locals, so a later click builds
                    // at the cell chosen when the menu opened, wherever the mouse is by then.
                    Foundation buildFoundation = MouseOverFoundation;
                    Vector3 pos = MouseOverFoundation.Layout.GetSnappedWorldPosition(MouseOverFoundationGridPosition);
                    // MultiplyVector ignores translation. It moves the point half a unit along the
                    // layout's local x and z, rotated and scaled into world space.
                    pos = pos + MouseOverFoundation.Layout.transform.localToWorldMatrix.MultiplyVector(new Vector3(0.5f, 0, 0.5f));
                    List<GameObject> buttons = ObjectInfo.BuildRadialMenuBlades(Global.GetSequenced<ObjectInfo, Structure>(SingleBlockBuildableStructures), null, 30.0f, 0,
                        delegate(ObjectInfo objectClicked, UIElement sender)
                        {
                            // Only structures whose upgrade info reports the purchase as
                            // affordable are instantiated. Any click closes the menu, whether or
                            // not it builds.
                            bool buildable = false;
                            if (Structure.Get(objectClicked.gameObject) != null && Structure.Get(objectClicked.gameObject).CurrentUpgradeInfo.IsPurchaseAffordable)
                            {
                                buildable = true;
                            }
                            if (buildable)
                            {
                                // Copies the clicked menu object, not a prefab, then places and
                                // rotates the copy to match the foundation.
                                var objectBuilt = (GameObject)Instantiate(objectClicked.gameObject);
                                objectBuilt.transform.position = pos;
                                objectBuilt.transform.rotation = buildFoundation.transform.rotation;
                                Structure structureBuilt = objectBuilt.GetComponent<Structure>();
                                if (structureBuilt.CanBuild(buildFoundation) == true)
                                {
                                    structureBuilt.Build(buildFoundation);
                                    if (Singleton != null)
                                    {
                                        foreach (StructureBuiltDelegate OnStructureBuilt in Singleton.StructureBuiltDelegates)
                                        {
                                            OnStructureBuilt(structureBuilt, objectClicked.GetComponent<Structure>());
                                        }
                                    }
                                    BuiltStructures.Add(structureBuilt);
                                }
                                else
                                {
                                    // If the copy cannot be built on the foundation, it is
                                    // destroyed, so no stray instance is left behind.
                                    GameObject.Destroy(structureBuilt.gameObject);
                                }

                            }
                            Game.GracefulDestroy(CurrentRadialMenu);
                            CurrentRadialMenu = null;
                        });
                    foreach (GameObject button in buttons)
                    {
                        button.transform.parent = CurrentRadialMenu.transform;
                    }
                    CurrentRadialMenu.transform.position = pos;
                    GameManager.Singleton.MoveToHUDCamera(CurrentRadialMenu);
                }
            }

        }


        // The placed structure follows WorldBuildPosition even off a foundation, but it is only
        // rotated and committed over one. Commit uses the press (GetMouseButtonDown), whereas the
        // build menu uses the release.
        if (StructureBeingPlaced != null) //started placing structure
        {
            BuiltStructuresSelectionHandler.SelectionDisabled = true;

            StructureBeingPlaced.transform.position = WorldBuildPosition;
            if (MouseOverFoundation != null)
            {
                StructureBeingPlaced.transform.rotation = MouseOverFoundation.transform.rotation;
                if (StructureBeingPlaced.CanBuild(MouseOverFoundation) && Input.GetMouseButtonDown(0))
                {

                    StructureBeingPlaced.Build(MouseOverFoundation);
                    if (Singleton != null)
                    {
                        foreach (StructureBuiltDelegate OnStructureBuilt in Singleton.StructureBuiltDelegates)
                        {
                            OnStructureBuilt(StructureBeingPlaced, StructureBeingPlacedPrefab);
                        }
                    }
                    BuiltStructures.Add(StructureBeingPlaced);
                    // Clearing this ends placement. From the next frame on, selection and the
                    // foundation menu are allowed again.
                    StructureBeingPlaced = null;
                }
            }
        }

        // IsDisableRadialMenu is evaluated first on every pass, so its menu teardown runs each
        // frame. A menu for the selection opens only when none is open.
        if (IsDisableRadialMenu != true && SelectedStructures.Count > 0 && CurrentRadialMenu == null)
        {
            // While the right mouse is held or released this frame, no menu is created, so a
            // right-click cancel is not followed by a new menu.
            if (Input.GetKey(KeyCode.Mouse1) == false && Input.GetKeyUp(KeyCode.Mouse1) == false)
            {
                CurrentRadialMenu = new GameObject();
                // The menu is placed at the most recently selected structure, but its Sell and
                // Upgrade buttons act on the whole selection.
                Structure lastSelected = SelectedStructures[SelectedStructures.Count - 1];
                CurrentRadialMenu.name = "RadialMenu";
                Vector3 pos = lastSelected.transform.position;
                ObjectInfo.OnClickDelegate selectedStructureClicked = delegate(ObjectInfo objectClicked, UIElement sender)
                {
                    Debug.Log("Clicked " + objectClicked);
					                ToolClickedInRadialMenu(GetTool(objectClicked));
					                Game.GracefulDestroy(CurrentRadialMenu);
                    CurrentRadialMenu = null;

                };
                List<GameObject> buttons = ObjectInfo.BuildRadialMenuBlades(BuildTools, null, 180.0f, 0,
                    selectedStructureClicked);
                foreach (GameObject button in buttons)
                {
                    button.transform.parent = CurrentRadialMenu.transform;
                }
                CurrentRadialMenu.transform.position = pos;
                GameManager.Singleton.MoveToHUDCamera(CurrentRadialMenu);
            }
        }

        if (MouseFollowingListener != null)
        {
            Ray gameCamRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            //ray is in camera's loc space
            Vector3 pt = MouseFollowingListener.transform.localPosition;
            // The ray point at the stored distance is converted into the parent's local space. Its
            // z is then forced back to that distance so the listener keeps a fixed depth.
            pt = gameCamRay.GetPoint(MouseFollowingListenerDistance);
            pt = MouseFollowingListener.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(pt);
            pt.z = MouseFollowingListenerDistance; // don't trust js to return reference
            MouseFollowingListener.transform.localPosition = pt;
        }

        // While Upgrade or Sell is active, selection is disabled, and each left press applies the
        // tool to every structure gathered from the ray this frame.
        switch(CurrentTool)
        {
            case ETool.None:
                break;
            case ETool.Upgrade:
                BuiltStructuresSelectionHandler.SelectionDisabled = true;
                if (Input.GetMouseButtonDown(0))
                {
                    foreach (Structure structure in StructuresMousingOver)
                    {
                        structure.AttemptUpgrade();
                    }
                }
                break;
            case ETool.Sell:
                BuiltStructuresSelectionHandler.SelectionDisabled = true;
                if (Input.GetMouseButtonDown(0))
                {
                    foreach (Structure structure in StructuresMousingOver)
                    {
                        Debug.Log("Selling " + structure);
                        structure.Sell();
                    }
                }
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// With a selection, the tooltip describes what the hovered tool would do to the selection.
    /// Otherwise the object's own default tooltip is shown.
    /// </summary>
    private void OnGUIObjectInfoTooltip(ObjectInfo info)
    {
        if (SelectedStructures.Count > 0)
        {
            OnGUITooltip(GetTool(info));
        }
        else if (info != null)
        {
            info.DefaultTooltipDelegate(info);
        }
    }

    private void ToolClickedInRadialMenu(ETool tool)
    {
        if (tool == ETool.Sell)
        {
            foreach (Structure structure in SelectedStructures)
            {
                structure.Sell();
            }
        }
        else if (tool == ETool.Upgrade)
        {
            foreach (Structure structure in SelectedStructures)
            {
                structure.AttemptUpgrade();
            }
        }
    }

    /// <summary>
    /// Sums over the selection. For example, two selected structures selling for 50 and 75 give
    /// 125, shown as the title "Sell", the line "2 Structures" and " $" plus the formatted 125. A
    /// sum of 0 shows "Nothing to sell" for Sell or "Unavailable" for Upgrade. A single selection
    /// shows that structure's own title, and for Upgrade also its upgrade details.
    /// </summary>
    private void OnGUITooltip(ETool tool)
    {
        string toolName = tool.ToString();

        if (tool == ETool.Sell)
        {
            int salePrice = 0;
            foreach (Structure structure in SelectedStructures)
            {
                salePrice += structure.SellPrice;
            }
            if (salePrice > 0)
            {
                BaseGameManager.GUILayoutLabelByGUICast(toolName, "Title");

                if (SelectedStructures.Count == 1)
                {
                    SelectedStructures[0].OnGUIAddTitle();
                }
                else
                {
                    Global.GUIColorize(BaseGameManager.ColorOfGUICast("Description"), () =>
                    {
                        GUILayout.Label(SelectedStructures.Count + " Structures", Global.Sized(GameManager.FontSizeLarge, GUI.skin.label));
                    });
                }

                if (salePrice > 0)
                {
                    Global.GUIColorize(Color.green, () =>
                    {
                        GUILayout.Label(" $" + Global.FormatForScore(salePrice), Global.Sized(GameManager.FontSizeNormal, GUI.skin.label));
                    });
                }
            }
            else
            {
                BaseGameManager.GUILayoutLabelByGUICast("Nothing to sell", "Title");
            }
        }
        else if (tool == ETool.Upgrade)
        {
            int upgradeCost = 0;
            foreach (Structure structure in SelectedStructures)
            {
                upgradeCost += structure.CurrentUpgradeInfo.CurrentUpgradeCost;
            }
            if (upgradeCost > 0)
            {
                BaseGameManager.GUILayoutLabelByGUICast(toolName, "Title");
                if (SelectedStructures.Count == 1)
                {
                    SelectedStructures[0].OnGUIAddTitle();
                    SelectedStructures[0].OnGUIForUpgrade();
                }
                else
                {
                    Global.GUIColorize(BaseGameManager.ColorOfGUICast("Description"), () =>
                    {
                        GUILayout.Label(SelectedStructures.Count + " Structures", Global.Sized(GameManager.FontSizeLarge, GUI.skin.label));
                    });
                }
            }
            else
            {
                BaseGameManager.GUILayoutLabelByGUICast("Unavailable", "Title");
            }
        }
    }

    /// <summary>
    /// Resets the tool, closes any menu after a short delay and destroys the structure being
    /// placed, returning the handler to plain selection.
    /// </summary>
    void CancelAll()
    {
        CurrentTool = ETool.None;
        if (CurrentRadialMenu != null)
        {
            Game.GracefulDestroy(CurrentRadialMenu, 0.2f);
            CurrentRadialMenu = null;
        }
        if (StructureBeingPlaced != null)
        {
            GameObject.Destroy(StructureBeingPlaced.gameObject);
            StructureBeingPlaced = null;
        }
    }

    /// <summary>
    /// Affordability only decides whether placement may start.
    /// </summary>
    void AttemptPurchase(Structure structureToInstantiate)
    {
        if (structureToInstantiate.CurrentUpgradeInfo.IsPurchaseAffordable)
        {
            StartPlacingStructure(structureToInstantiate);
        }
    }

    void AttemptPurchase(Adjustment adjustment)
    {
        if (adjustment.IsAvailableForPurchase)
        {
            adjustment.Purchase();
        }
    }

    /// <summary>
    /// The argument must be one of the hidden instances in BuildableStructures. Its index there
    /// picks the prefab, and a new child instance of that prefab becomes the structure following
    /// the mouse. The selection is cleared so no selection menu opens while placing.
    /// </summary>
    void StartPlacingStructure(Structure structureToInstantiate)
    {
        CancelAll();
        if (StructureBeingPlaced != null)
        {
            Destroy(StructureBeingPlaced.gameObject);
        }
        StructureBeingPlacedPrefab = _BuildableStructuresPrefabs[_BuildableStructures.IndexOf(structureToInstantiate)];
        StructureBeingPlaced = Get<Structure>(this.InstantiateAsChild(StructureBeingPlacedPrefab.gameObject));
        SelectedStructures.Clear();
    }

    /// <summary>
    /// Runs in every GUI pass. The bar is laid out bottom-aligned across the whole screen:
    /// structures, a gap, adjustments, a gap, then tools.
    /// </summary>
    void OnGUIFromGameLauncher()
    {
        BuiltStructuresSelectionHandler.CleanLists();
		        if (IsBuildingDisabled != true)
        {
						
            GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));

            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();

            int structureButtonSize = (int)UIScaler.X(0.05f);
            foreach (var structure in BuildableStructures)
            {
                if (Get<ObjectInfo>(structure) != null)
                {
                    // Unaffordable structures and unavailable adjustments are drawn disabled.
                    // GUI.enabled is restored before the tool buttons and again at the end.
                    GUI.enabled = structure.CurrentUpgradeInfo.IsPurchaseAffordable;
                    Get<ObjectInfo>(structure).OnGUILayoutButtonIcon(structureButtonSize, structureButtonSize, delegate()
                    {
                        AttemptPurchase(structure);
                    });

                }
            }
            GUILayout.Space((int)UIScaler.X(0.01f));
        
            foreach (Adjustment adjustment in AvailableAdjustments)
            {
                if (Get<ObjectInfo>(adjustment) != null)
                {
                    GUI.enabled = adjustment.IsAvailableForPurchase;
                    Get<ObjectInfo>(adjustment).OnGUILayoutButtonIcon(structureButtonSize, structureButtonSize, delegate()
                    {
                        AttemptPurchase(adjustment);
                    });
                }
            }

            // Hover is only tracked on Repaint passes, where the last button's rect is final. It
            // is reset before the tool loop so it stays None when the mouse is over no tool.
            if (Event.current.type == EventType.Repaint)
            {
                ToolMouseIsHoveringOver = ETool.None;
            }

            GUILayout.Space((int)UIScaler.X(0.01f));
            foreach (var tool in BuildTools)
            {

                // toolState is declared inside the loop so each button's click delegate keeps its
                // own tool.
                ETool toolState = ETool.None;
                GUI.enabled = true;
                toolState = GetTool(tool);
                if (toolState == ETool.Sell)
                {
                    GUILayout.Space((int)UIScaler.X(0.01f));
                }
                // Clicking a tool clears the selection and toggles it: clicking the active tool
                // sets it back to None.
                tool.OnGUILayoutButtonIcon(structureButtonSize, structureButtonSize, delegate()
                {
                    BuiltStructuresSelectionHandler.SelectedList.Clear();
                    if (CurrentTool != toolState)
                    {
                        CurrentTool = toolState;
                    }
                    else
                    {
                        CurrentTool = ETool.None;
                    }
                });

                if (Event.current.type == EventType.Repaint && tool.IsMouseInsideLastButton())
                {
                    ToolMouseIsHoveringOver = toolState;
                }
            }
            GUI.enabled = true;

            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
    }
	

	/// <summary>
	/// Meant to run in two passes. With getPositions true, it records each structure's block rect
	/// and the outer rect. With false, it draws an empty button over each recorded rect, which
	/// needs a rect already recorded for every selected structure. Upgrades are collected during
	/// layout and applied only after the layout groups close. Selling happens immediately.
	/// </summary>
	void OnGUISelectedStructureUpgrades(bool getPositions)
	{
        List<Structure> structuresToUpgrade = new List<Structure>();
        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();

        GUILayout.FlexibleSpace();
        GUILayout.BeginVertical();
        int totalSellPrice = 0;
        foreach (Structure structure in SelectedStructures)
        {
            if (getPositions == false)
            {
                if (GUI.Button(StructurePositions[structure], ""))
                {
                    structuresToUpgrade.Add(structure);
                }
            }
            GUILayout.BeginVertical();
            structure.OnGUIAddTitle();
            structure.OnGUIForUpgrade();
            GUILayout.EndVertical();
            if (getPositions)
            {
                StructurePositions.Add(structure, GUILayoutUtility.GetLastRect());
            }
            totalSellPrice += structure.SellPrice;
        }
        if (GUILayout.Button("Sell for " + totalSellPrice, Global.Sized(GameManager.FontSizeNormal, GUI.skin.button)))
        {
            foreach (Structure structure in SelectedStructures)
            {
                structure.Sell();
            }
        }
        GUILayout.EndVertical();
        if (getPositions)
        {
            Pos = GUILayoutUtility.GetLastRect();
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        foreach (Structure structure in structuresToUpgrade)
        {
            structure.AttemptUpgrade();
        }
    }
}
