/*
 * Masks the layout cells where structures parented under this object have solid blocks, and makes
 * the Constructors on the same object skip those cells. Start registers ModifiBlockMesh on each of
 * those Constructors; it returns null for non-solid or masked blocks. UpdateBuildingMasks rebuilds
 * the mask from each child Structure's block comparison and then rebuilds the constructors. Until
 * that first runs the mask is null and nothing is masked. Update tints the layout according to the
 * placement handler's state.
 */
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

[AddComponentMenu("Construction/Foundation")]
public class Foundation : AdvancedMonoBehavior
{
    // ------------------------------------
    // StructureBuildMask
    // ------------------------------------
    bool [,] StructureBuildMask;

    // ------------------------------------
    // Layout
    // ------------------------------------
    internal LayoutSurface Layout
    {
        get
        {
            // A destroyed Unity object compares equal to null, so this returns null instead of
            // calling GetComponent on it.
            if (this == null)
            {
                return null;
            }

            return GetComponent<LayoutSurface>();
        }
    }

    // ------------------------------------
    // StructuresBuiltOnThis
    // ------------------------------------
    internal List<Structure> StructuresBuiltOnThis
    {
        get
        {
            // Searches the children on every call, so the result reflects the current parenting.
            return new List<Structure>(GetComponentsInChildren<Structure>());
        }
    }

    // ------------------------------------
    // IsMaskedForBuild()
    // ------------------------------------
    internal bool IsMaskedForBuild(Point2DInt structurePosition)
    {
        // Returns false while the mask has not yet been allocated by UpdateBuildingMasks.
        if (StructureBuildMask != null && StructureBuildMask[structurePosition.X, structurePosition.Y])
        {
            return true;
        }
        return false;
    }

    // ------------------------------------
    // ModifiBlockMesh()
    // ------------------------------------
    private Mesh ModifiBlockMesh(LayoutSurfaceDataContainer.BlockDefinition blockDefinition, Point2DInt pos, int floor, Mesh currentMesh)
    {
        if (!blockDefinition.IsSolid)
            return null;

        if (StructureBuildMask != null && StructureBuildMask[pos.X, pos.Y])
            return null;
        
        return currentMesh;
    }

    void Start()
    {
        if (GetComponent<Constructor>())
        {
            foreach (Constructor cons in GetComponents<Constructor>())
            {
                // Adding a delegate changes each constructor's DependantChangeCount, which
                // triggers that constructor's rebuild at its next check.
                cons.LayoutBlockGetMeshDelegates.Add(ModifiBlockMesh);
            }
        }
    }

    void Update()
    {
        if (Layout)
        {
            // Disabled building takes precedence over the hover tint and the placement tint.
            if (StructurePlacementHandler.IsBuildingDisabled)
            {
                Layout.ColorTarget = Color.black;
                return;
            }

            if (StructurePlacementHandler.Singleton.MouseOverFoundation == this)
            {
                // A foundation under the mouse gets a stronger tint than other foundations do
                // while a structure is being placed.
                Layout.ColorTarget = Color.green * 0.25f;
            }
            else if (StructurePlacementHandler.Singleton.StructureBeingPlaced)
            {
                Layout.ColorTarget = Color.green * 0.15f;
            }
            else
            {
                Layout.ColorTarget = Color.black;
            }
        }
    }

    internal void UpdateBuildingMasks()
    {
        // The mask is a fresh all-false array sized to the layout, so cells freed by removed
        // structures are cleared.
        StructureBuildMask = new bool[Layout.LayoutData.SizeX, Layout.LayoutData.SizeY];

        foreach (Structure structure in StructuresBuiltOnThis)
        {
            structure.CompareBlocks(this, OnStructureCompareBlocksForBuildingMasks);
        }

        // ----------------------
        // Rebuild constructors
        // ----------------------
        foreach (Constructor cons in GetComponents<Constructor>())
        {
            // The constructors are rebuilt explicitly, because a mask change alone does not alter
            // DependantChangeCount.
            cons.Rebuild();
        }
    }

    private void OnStructureCompareBlocksForBuildingMasks(Point2DInt foundationPosition, LayoutSurfaceDataContainer.BlockDefinition foundationBlock, Point2DInt structurePosition, LayoutSurfaceDataContainer.BlockDefinition structureBlock)
    {
        if (structureBlock.IsSolid)
        {
            // Cells are only ever set to true here, because the mask is reallocated for every
            // pass.
            StructureBuildMask[foundationPosition.X, foundationPosition.Y] = true;
        }
        return;
    }

    // ------------------------------------
    // UpdateStructureNeighbors()
    // ------------------------------------
    internal void UpdateStructureNeighbors()
    {
        foreach (Structure structure in StructuresBuiltOnThis)
        {
            structure.UpdateStructureNeighbors();
        }
    }
}
