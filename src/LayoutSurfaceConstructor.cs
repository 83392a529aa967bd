/*
 * Builds the layout's top-surface mesh by placing one copy of the style's TopSurfaceMesh in each
 * grid cell that qualifies. A cell qualifies when it is solid or when any
 * LayoutBlockGetMeshDelegates are registered. Each copy is centred on its cell, shifted by YOffset
 * and the top-surface anchor, turned 90 degrees about Vector3.left, and passed to AddToMesh.
 */
using UnityEngine;
using LandaVel;

/// <summary>
/// Kind of top-surface-constructor
/// </summary>
[AddComponentMenu("Construction/LayoutSurfaceConstructor")]
public class LayoutSurfaceConstructor : Constructor
{
    public float YOffset = 0f;
    /// <summary>
    /// Takes triangles, vertices and uvs once from the style mesh and reuses them for every cell;
    /// only the per-cell transform changes.
    /// </summary>
    protected override void AddConstruction()
    {
        Mesh mesh = ConstructionMesh;
        LayoutSurfaceDataContainer b = this.Layout;

        int[] triangles = Style.TopSurfaceMesh.triangles;
        Vector3[] vertices = Style.TopSurfaceMesh.vertices;
        Vector2[] uv = Style.TopSurfaceMesh.uv;

        for (int i = 0; i < vertices.Length; i++)
        {
        }
        // With no TopSurfaceMaterial set, an empty material array is passed on.
        Material[] materials = new Material[] { };
        if (Style.TopSurfaceMaterial)
            materials = new Material[] { Style.TopSurfaceMaterial };

        // The style mesh's triangles go in as a single submesh, matching the single material.
        int[][] triangles2 = new int[1][];
        triangles2[0] = triangles;

        for (int x = 0; x < Layout.SizeX; x++)
        {
            for (int y = 0; y < Layout.SizeY; y++)
            {
                Point2DInt p = new Point2DInt(x, y);

                if (LayoutBlockGetMeshDelegates.Count > 0 || b.IsSolid(x,y))
                {
                    Mesh meshToAdd = GetTargetMesh(b, x, y, 0, mesh);
                    if (meshToAdd)
                    {
                        // Cell (x, y) maps to the XZ plane at its centre; for example cell (2, 3)
                        // is placed at (2.5, YOffset, 3.5) before the anchor is added.
                        Vector3 pos = new Vector3(x + 0.5f, YOffset, y + 0.5f);
                        pos += TopSurface.LocalAnchor;
                        Matrix4x4 transform = Matrix4x4.TRS(pos, Quaternion.AngleAxis(90, Vector3.left), new Vector3(1, 1, 1));
                        AddToMesh(meshToAdd, materials, triangles2, vertices, uv, null, null, transform);
                    }
                }
            }
        }

    }
}
