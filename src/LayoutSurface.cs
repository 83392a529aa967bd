/*
 * Holds a grid of layout blocks for a GameObject and converts between world points and grid cells.
 * The grid is centered on the transform: LocalAnchor offsets cell coordinates by half the grid
 * size. GetMouseGridPosition and GetSnappedWorldPosition apply that offset in opposite directions
 * around the transform's matrices. SolidCoordinates and NeighborCoordinates scan the whole grid
 * for solid cells and for the distinct non-solid cells that border them. Each Update copies
 * ColorTarget, which components such as Foundation set, into the renderer's material.
 */
using LandaVel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("Construction/Layout Surface")]
public class LayoutSurface : AdvancedMonoBehavior
{
    // ------------------------------------
    // Inspector assigned fields
    // ------------------------------------
    [SerializeField]
    LayoutSurfaceDataContainer _LayoutData;

    // ------------------------------------
    // LayoutData
    // ------------------------------------
    public LayoutSurfaceDataContainer LayoutData 
    {
        get 
        {
            // The data is created on first access when none is assigned, so callers never get null
            // from this property.
            if(_LayoutData == null)
            {
                _LayoutData = new LayoutSurfaceDataContainer();
            }
            return _LayoutData; 
        }
    }

    void Start()
    {
    }

    // ------------------------------------
    // ColorTarget
    // ------------------------------------
    Color _ColorTarget;
    internal Color ColorTarget
    {
        get { return _ColorTarget; }
        set { _ColorTarget = value; }
    }

    // ------------------------------------
    // LayoutCount
    // ------------------------------------
    int LayoutCount = 0;

    // ------------------------------------
    // NeighborCoordinates
    // ------------------------------------
    internal List<Point2DInt> NeighborCoordinates
    {
        get 
        {
            // Each bordering cell appears once. Solid cells and repeats are skipped, so a cell
            // next to several solid cells is added only the first time it is met.
            List<Point2DInt> ret = new List<Point2DInt>();

            // ---------------------------
            // Check through all blocks
            // ---------------------------
            for (int x = 0; x < LayoutData.SizeX; x++)
            {
                for (int y = 0; y < LayoutData.SizeY; y++)
                {
                    if (LayoutData.IsSolid(x, y))
                    {
                        Point2DInt[] neighbors = Point2DInt.EdgeCoordinatesXY(x, y);

                        // Check through all neighbors
                        foreach (Point2DInt comparePos in neighbors)
                        {
                            // -------------------
                            // Make sure is non solid
                            // -------------------
                            if(LayoutData.IsSolid(comparePos))
                                continue;

                            // -------------------
                            // Make sure not already in list
                            // -------------------
                            if(ret.Contains(comparePos))
                                continue;

                            ret.Add(comparePos);
                        }
                    }
                }
            }

            return ret;
        }    
    }

    // ------------------------------------
    // SolidCoordinates
    // ------------------------------------
    internal List<Point2DInt> SolidCoordinates
    {
        get
        {
            // The scan runs x-major, so the list is ordered by x and then by y.
            List<Point2DInt> ret = new List<Point2DInt>();

            // ---------------------------
            // Check through all blocks
            // ---------------------------
            for (int x = 0; x < LayoutData.SizeX; x++)
            {
                for (int y = 0; y < LayoutData.SizeY; y++)
                {
                    // -------------------
                    // Add solid
                    // -------------------
                    if (LayoutData.IsSolid(x, y))
                    {
                        ret.Add(new Point2DInt(x, y));
                    }
                }
            }

            return ret;
        }
    }

    // -------------------------------------------
    // LocalAnchor property
    // -------------------------------------------
    internal Vector3 LocalAnchor
    {
        get
        {
            // Example: a 4 by 3 grid gives (-2, 0, -1.5), which centers the grid's extent on the
            // transform's origin.
            return new Vector3(-(float)LayoutData.SizeX * 0.5f, 0, -(float)LayoutData.SizeY * 0.5f);
        }
    }

    void Update()
    {
        // ------------------------------------
        // LayoutChanged check
        // ------------------------------------
        if (LayoutData != null && LayoutCount != LayoutData.ChangeCount)
        {
            LayoutCount = LayoutData.ChangeCount;
        }

        // ------------------------------------
        // Color tween
        // ------------------------------------
        if (renderer && renderer.material)
        {
            // renderer.material gives this renderer its own material instance, so the tint does
            // not reach other objects sharing the material. Both the main color and a _TintColor
            // property are set.
            renderer.material.color = ColorTarget;
            renderer.material.SetColor("_TintColor", ColorTarget);
        }
    }

    // -------------------------------------------
    // GetMouseFloatGridPositionForConstruction()
    // -------------------------------------------
    internal Vector2 GetMouseFloatGridPositionForConstruction(Vector3 worldPoint, LayoutSurface structureSurface)
    {
        // ----------------------
        // Set up offset calc
        // ----------------------
        Vector3 offset;
        offset = new Vector3();

        // SizeX/2*2 equals SizeX only for even sizes; for example, 4/2*2 is 4 but 5/2*2 is also 4.
        if (structureSurface.LayoutData.SizeX/2*2 == structureSurface.LayoutData.SizeX)
            offset.x += 0.5f;

        if (structureSurface.LayoutData.SizeY/2*2 == structureSurface.LayoutData.SizeY)
            offset.z += 0.5f;

        // For even sizes the point is shifted half a cell in the surface's local frame before
        // snapping. For odd sizes, 0.5 is added to the snapped cell afterwards. As a result, even
        // sizes give whole-number positions and odd sizes give half-number ones; a 2 by 3
        // structure gets an x like 4 and a y like 2.5.
        worldPoint += transform.localToWorldMatrix.MultiplyVector(offset);

        // ------------------------
        // Get new position
        // ------------------------
        Point2DInt pos = GetMouseGridPosition(worldPoint);

        // ---------------------------
        // Put in float values
        // ---------------------------
        Vector2 newPos = new Vector2(pos.X, pos.Y);

        if(structureSurface.LayoutData.SizeX/2*2 != structureSurface.LayoutData.SizeX)
            newPos.x += 0.5f;

        if(structureSurface.LayoutData.SizeY/2*2 != structureSurface.LayoutData.SizeY)
            newPos.y += 0.5f;

        return newPos;
    }

    // -------------------------------------------
    // GetMouseGridPosition()
    // -------------------------------------------
    internal Point2DInt GetMouseGridPosition(Vector3 worldPoint)
    {
        Point2DInt ret = new Point2DInt();

        // ------------------------
        // Get our own position
        // ------------------------
        Vector3 localPoint = worldPoint;
        localPoint = transform.worldToLocalMatrix.MultiplyPoint3x4(localPoint);

        // ------------------------
        // Perform changes
        // ------------------------
        localPoint += new Vector3(100, 100, 100);
        // Subtracting the anchor moves the origin from the grid center to cell (0, 0); with SizeX
        // 4, local x of -2 maps to 0. The 100 added before the int cast, and removed after it,
        // makes truncation act as flooring for points up to 100 cells outside. Example: -0.5
        // becomes 99.5, then 99, then -1, where a direct cast would give 0.
        localPoint -= LocalAnchor;

        // ------------------------
        // Return values
        // ------------------------
        ret.X = (int)localPoint.x;
        ret.Y = (int)localPoint.z;

        ret.X -= 100;
        ret.Y -= 100;

        // Clamped to the range 0 to Size inclusive, so a point past the far edge yields Size,
        // which is one beyond the last cell index.
        ret.X = Mathf.Clamp(ret.X, 0, LayoutData.SizeX);
        ret.Y = Mathf.Clamp(ret.Y, 0, LayoutData.SizeY);

        return ret;
    }

    // -----------------------------------------
    // Gets position of layout block in world
    // -----------------------------------------
    internal Vector3 GetSnappedWorldPosition(Point2DInt localGridPosition)
    {
        // Both overloads map grid (x, y) to local (x, 0, y) plus LocalAnchor and then into world
        // space. This reverses GetMouseGridPosition without its flooring or clamping. The Vector2
        // overload also accepts the half-cell positions from
        // GetMouseFloatGridPositionForConstruction.
        return GetSnappedWorldPosition(new Vector2(localGridPosition.X, localGridPosition.Y));
    }

    // -----------------------------------------
    // Gets position of layout block
    // -----------------------------------------
    internal Vector3 GetSnappedWorldPosition(Vector2 localGridPosition)
    {
        // -------------------------
        // Local position
        // -------------------------
        Vector3 localPosition = new Vector3(localGridPosition.x, 0, localGridPosition.y);
        
        // -------------------------
        // Recenter
        // -------------------------
        localPosition += LocalAnchor;

        // -------------------------
        // World position
        // -------------------------
        Vector3 worldPosition = transform.localToWorldMatrix.MultiplyPoint3x4(localPosition);

        // -------------------------
        // Return
        // -------------------------
        return worldPosition;
    }
}
