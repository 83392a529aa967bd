/*
 * Builds a procedural mesh into a MeshFilter for a grid layout and keeps it current in the editor
 * and, for dynamic instances, at runtime. Update compares ChangeCount with DependantChangeCount,
 * which sums the mesh-modifier delegate count, the layout's change count and the style's change
 * count. When the two differ, Rebuild replaces the shared mesh, destroys tracked instances and
 * calls the subclass's AddConstruction, which appends geometry through the AddToMesh overloads.
 * Rebuild then recalculates normals and tangents unless the subclass turned those flags off, and
 * finishes the mesh. Other components such as Foundation hook in by adding delegates to
 * LayoutBlockGetMeshDelegates, which GetTargetMesh runs in order for each block.
 */
using LandaVel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// ExecuteInEditMode lets Update run outside play mode, and Update is what drives the editor-side
/// rebuild checks.
/// </summary>
[ExecuteInEditMode]
public abstract class Constructor : AdvancedMonoBehavior
{
    // ------------
    // References
    // ------------
    public MeshFilter MeshToBuildTo;

    // -----------------------------------
    // ConstructionInstanceParent
    // -----------------------------------
    static GameObject _ConstructionInstanceParent = null;

    // -------------------------------------
    // LayoutBlockGetMeshDelegates
    // -------------------------------------
    internal delegate Mesh LayoutBlockGetMeshDelegate(LayoutSurfaceDataContainer.BlockDefinition blockDefinition, Point2DInt pos, int floor, Mesh currentMesh);
    /// <summary>
    /// GetTargetMesh runs these per-block mesh filters in list order, and each one receives the
    /// previous one's result. Their count is part of DependantChangeCount, so adding one makes the
    /// next check in Update rebuild the mesh, in the editor or when the constructor is dynamic.
    /// </summary>
    internal List<LayoutBlockGetMeshDelegate> LayoutBlockGetMeshDelegates = new List<LayoutBlockGetMeshDelegate>();

    // -------------------------------------
    // ChangeCount
    // -------------------------------------
    public int ChangeCount = -1;

    // ---------------------------------------------
    // Inspector Exposed
    // ---------------------------------------------
    public bool IsDynamic;

    /// <summary>
    /// DependantChangeCount reads its ChangeCount and Rebuild reads its WallSurfaceMesh, both
    /// without a null check, so it must be assigned before Update or Rebuild run.
    /// </summary>
    public ConstructionStyle Style;

    /// <summary>
    /// Source of Layout. When it is null, Layout is null and no layout change count is added to
    /// DependantChangeCount.
    /// </summary>
    public LayoutSurface _TopSurface = null;

    // ------------
    // Runtime
    // ------------

#region Properties

    public Mesh ConstructionMesh { get { return MeshToBuildTo.sharedMesh; } }

    internal LayoutSurface TopSurface { get { return _TopSurface; } }


    // -------------------------------------
    // ConstructionInstanceParent
    // -------------------------------------
    internal static GameObject ConstructionInstanceParent
    {
        get
        {
            // The static cache is resolved again whenever it compares equal to null, which for a
            // Unity object includes a destroyed one. The scene is searched by name before a new
            // object is created, so constructors share a single parent object.
            if (_ConstructionInstanceParent == null)
            {
                _ConstructionInstanceParent = GameObject.Find("_ConstructionInstancedElements_");
                if (_ConstructionInstanceParent == null)
                {
                    _ConstructionInstanceParent = new GameObject();
                    _ConstructionInstanceParent.name = "_ConstructionInstancedElements_";
                }
            }

            return _ConstructionInstanceParent;
        }
    }

    // -------------------------------------
    // Materials
    // -------------------------------------
    public List<Material> Materials
    {
        get
        {
            // Builds a new list on each call from the renderer's shared materials and skips null
            // slots. It is empty when there is no renderer.
            List<Material> ret = new List<Material>();

            if (renderer && renderer.sharedMaterials.Length > 0)
            {
                foreach (Material mat in renderer.sharedMaterials)
                {
                    if (mat != null)
                    {
                        ret.Add(mat);
                    }
                }
            }

            return ret;
        }
    }

    // -------------------------------------
    // PositionMash
    // -------------------------------------
    public float PositionMash;

    // -------------------------------------
    // IsPositionDependant
    // -------------------------------------
    protected virtual bool IsPositionDependant
    {
        // Subclasses return true to have Update watch the transform in the editor and raise
        // ChangeCount when it moves.
        get { return false; }
    }

    // -------------------------------------
    // DependantChangeCount
    // -------------------------------------
    protected virtual int DependantChangeCount
    {
        get
        {
            // Example: one registered delegate, a layout ChangeCount of 4 and a style ChangeCount
            // of 2 give 7. Rebuild stores this value in ChangeCount, and Update rebuilds whenever
            // the stored value and this value differ.
            int ccTotal = 0;

            foreach (object guy in LayoutBlockGetMeshDelegates)
                ccTotal++;

            if (Layout != null)
                ccTotal += Layout.ChangeCount;

            ccTotal += Style.ChangeCount;

            return ccTotal;
        }
    }

    // -------------------------------------
    // Layout
    // -------------------------------------
    internal LayoutSurfaceDataContainer Layout
    {
        get
        {
            // Null when there is no top surface.
            LayoutSurfaceDataContainer ret = null;

            if (TopSurface != null)
            {
                ret = TopSurface.LayoutData;
            }

            return ret;
        }
    }

#endregion

    /// <summary>
    /// Rebuild calls this after it has swapped in an empty mesh and set both recalculation flags to
    /// true. Implementations append geometry through AddToMesh and may clear the flags to keep
    /// normals or tangents they supplied.
    /// </summary>
    protected abstract void AddConstruction();

    /// <summary>
    /// Rebuild destroys these through InternalInstantiator.Destroy at its start, whenever
    /// MeshToBuildTo is set.
    /// </summary>
    public List<InternalInstantiator.Instance> Instances = new List<InternalInstantiator.Instance>();

    /// <summary>
    /// Appends geometry in which triangle list i belongs to materials[i]. Each material missing
    /// from the renderer is added, and its triangles go to the submesh whose index is that
    /// material's position in the renderer list. Example: the renderer holds [A, B] and materials
    /// is [B, C]. C is appended to give [A, B, C], list 0 goes to submesh 1 and list 1 to submesh
    /// 2. Slot 0 stays null, so the static overload leaves submesh 0 untouched.
    /// </summary>
    internal void AddToMesh(Mesh meshToChange, Material[] materials, int[][] newTrianglesArray, Vector3[] newVerts, Vector2[] newUVs, Vector3[] newNormals, Vector4[] newTangents, Matrix4x4 newVertsMultiplier)
    {
        // ---------------------------------------
        // Shared materials are off if we are empty
        // ---------------------------------------
        if (meshToChange.vertexCount == 0 && materials.Length > 0 && renderer)
        {
            // An empty mesh clears the renderer's materials first, so a freshly rebuilt mesh
            // builds its material list from the first piece added.
            renderer.sharedMaterials = new Material[0];
        }


        // ---------------------------------------
        // Replace with instanced materials
        // ---------------------------------------
        List<Material> mats = Materials;
        // The incoming materials and the renderer's current ones are both passed to
        // Global.ReplaceWithInstancedMats before they are compared below.
        Global.ReplaceWithInstancedMats(materials, mats.ToArray());

        // ---------------------------------------
        // Add any new materials
        // ---------------------------------------
        foreach (Material mat in materials)
        {
            if (mat != null)
            {
                if (!mats.Contains(mat))
                {
                    // Each append changes the renderer list, which is why Materials is read again
                    // before any index is looked up.
                    renderer.sharedMaterials = Global.Append(renderer.sharedMaterials, mat);
                }
            }
        }

        // ---------------------------------------
        // Reget the materials
        // ---------------------------------------
        mats = Materials;

        // ---------------------------------------
        // Sort out the triangle indices
        // ---------------------------------------
        int[][] triPrepped = new int[Math.Max(mats.Count, 1)][];
        int i = 0;

        if (materials.Length == 0)
        {
            // With no materials, only the first triangle list is used, and it goes to submesh 0.
            triPrepped[0] = newTrianglesArray[0];
        }
        else
        {
            foreach (Material mat in materials)
            {
                // IndexOf looks in the renderer list as it stands after the appends, so each
                // triangle list lands in the submesh that its material renders.
                int index = mats.IndexOf(mat);
                triPrepped[index] = newTrianglesArray[i];

                i++;
            }
        }

        // ---------------------------------------
        // Add the mesh
        // ---------------------------------------
        AddToMesh(meshToChange, triPrepped, newVerts, newUVs, newNormals, newTangents, newVertsMultiplier);
    }

    /// <summary>
    /// Tangents come from the triangle edges and UV deltas; the mesh must have normals and UVs for
    /// every vertex.
    /// </summary>
    public static void CalculateTangents(Mesh mesh)
    {
        int vertexCount = mesh.vertices.Length;

        Vector4[] tangents = new Vector4[vertexCount];

        Vector3[] tan1 = new Vector3[vertexCount];
        Vector3[] tan2 = new Vector3[vertexCount];

        // ------------------------------------
        // resolve each submesh (often only one)
        // ------------------------------------
        for (int subMesh = 0; subMesh < mesh.subMeshCount; subMesh++)
        {
            int[] triangles = mesh.GetTriangles(subMesh);

            int triangleLength = triangles.Length;
            // Walks the index buffer three entries at a time, one triangle per step.
            for (long i = 0; i < triangleLength; i += 3)
            {
                long i1 = triangles[i];
                long i2 = triangles[i + 1];
                long i3 = triangles[i + 2];

                Vector3 v1 = mesh.vertices[i1];
                Vector3 v2 = mesh.vertices[i2];
                Vector3 v3 = mesh.vertices[i3];

                Vector2 w1 = mesh.uv[i1];
                Vector2 w2 = mesh.uv[i2];
                Vector2 w3 = mesh.uv[i3];

                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                // r is the inverse of the UV-space determinant. sdir and tdir are the surface
                // directions in which u and v increase across this triangle.
                float r = 1.0f / (s1 * t2 - s2 * t1);

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                // Adding the result to all three corners sums the contributions of every triangle
                // that shares a vertex, which gives a smoothed tangent per vertex.
                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;
            }
        }

        for (long a = 0; a < vertexCount; ++a)
        {
            Vector3 n = mesh.normals[a];
            Vector3 t = tan1[a];

            // Gram-Schmidt orthogonalize
            Vector3 tangent = (t - n * Vector3.Dot(n, t)).normalized;
            // The xyz components come from the orthogonalized tangent. The w set next is -1 when
            // cross(n, t) points away from the accumulated v direction, which marks mirrored UVs,
            // and +1 otherwise.
            tangents[a] = new Vector4(tangent.x, tangent.y, tangent.z);

            // Calculate handedness.
            tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0F) ? -1.0F : 1.0F;
        }

        mesh.tangents = tangents;
    }

    /// <summary>
    /// Redirects triangle indices so that a vertex within posThreshold of an earlier vertex, at
    /// most lookbackDistance positions back, uses that earlier vertex instead. A normalThreshold of
    /// 0 skips the normal test; any other value also requires the two normals to be within it. The
    /// vertex arrays are not shortened, so welded vertices remain in the mesh without being
    /// referenced.
    /// </summary>
    public static void Weld(Mesh meshToChange, int lookbackDistance, float posThreshold, float normalThreshold)
    {
        int[] vertToIndex = new int[meshToChange.vertexCount];

        for (int i = 0; i < vertToIndex.Length; i++)
        {
            vertToIndex[i] = i;
        }

        Vector3[] vertPositions = meshToChange.vertices;
        Vector3[] vertNormals = meshToChange.normals;

        for (int i = 0; i < vertPositions.Length; i++)
        {
            Vector3 v = vertPositions[i];

            // Only the window from i - lookbackDistance up to i - 1 is searched; for example, a
            // lookback of 2 at i = 5 compares vertices 3 and 4. A later match in the window
            // overwrites an earlier one.
            for (int compareInt = Math.Max(0, i - lookbackDistance); compareInt < i; compareInt++)
            {
                bool doIt = true;

                if ((v - vertPositions[compareInt]).magnitude > posThreshold)
                {
                    doIt = false;
                }

                if (normalThreshold != 0)
                {
                    if ((vertNormals[compareInt] - vertNormals[i]).magnitude > normalThreshold)
                    {
                        doIt = false;
                    }
                }

                if (doIt)
                {
                    vertToIndex[i] = compareInt;

                    // Follows the chain down to its lowest index, because earlier vertices may
                    // already be redirected. Example: if 1 maps to 0 and vertex 2 matches 1,
                    // vertex 2 ends up mapped to 0.
                    while (vertToIndex[vertToIndex[i]] < vertToIndex[i])
                    {
                        vertToIndex[i] = vertToIndex[vertToIndex[i]];
                    }
                }
            }
        }

        for (int subMesh = 0; subMesh < meshToChange.subMeshCount; subMesh++)
        {
            int[] triangleOperate = meshToChange.GetTriangles(subMesh);

            for (int i = 0; i < triangleOperate.Length; i++)
            {
                // Every index in the submesh is replaced by its mapped target; unmatched vertices
                // map to themselves.
                triangleOperate[i] = vertToIndex[triangleOperate[i]];
            }

            meshToChange.SetTriangles(triangleOperate, subMesh);
        }
    }

    /// <summary>
    /// Uses submesh i of sourceMesh as the triangles for sourceMats[i], so sourceMesh needs at
    /// least as many submeshes as there are materials. The work is then done by the material-aware
    /// overload.
    /// </summary>
    internal void AddToMesh(Mesh meshToChange, Material[] sourceMats, Mesh sourceMesh, Vector3[] newVerts, Vector2[] newUVs, Vector3[] normals, Vector4[] tangents, Matrix4x4 newVertsMultiplier)
    {
        int[][] newTrianglesArray = new int[sourceMats.Length][];

        int count = 0;
        foreach (Material mat in sourceMats)
        {
            newTrianglesArray[count] = sourceMesh.GetTriangles(count);
            count++;
        }

        AddToMesh(meshToChange, sourceMats, newTrianglesArray, newVerts, newUVs, normals, tangents, newVertsMultiplier);
    }

    /// <summary>
    /// Wraps a single triangle list as submesh 0.
    /// </summary>
    internal static void AddToMesh(Mesh meshToChange, int[] newTriangles, Vector3[] newVerts, Vector2[] newUVs, Vector3[] normals, Vector4[] tangents, Matrix4x4 newVertsMultiplier)
    {
        int[][] newTrianglesArray = new int[1][];
        newTrianglesArray[0] = newTriangles;

        AddToMesh(meshToChange, newTrianglesArray, newVerts, newUVs, normals, tangents, newVertsMultiplier);
    }

    /// <summary>
    /// Appends the new vertices and UVs, plus normals and tangents when they are supplied, after
    /// the mesh's existing ones, with positions transformed by newVertsMultiplier. Each non-null
    /// triangle list is appended to the submesh of the same index, with its indices shifted past
    /// the old vertices. Example: on a mesh with 10 vertices, the new triangle (0, 1, 2) is stored
    /// as (10, 11, 12).
    /// </summary>
    internal static void AddToMesh(Mesh meshToChange, int[][] newTrianglesArray, Vector3[] newVerts, Vector2[] newUVs, Vector3[] newNormals, Vector4[] newTangents, Matrix4x4 newVertsMultiplier)
    {
        // ------------------------------
        // Pre-get original from mesh
        // ------------------------------
        Vector3[] originalVerts = meshToChange.vertices;
        Vector2[] originalUVs = meshToChange.uv;
        Vector3[] originalNormals = null;
        Vector4[] originalTangents = null;

        // Existing normals and tangents are read only when new ones are given, and only in that
        // case are they appended to.
        if (newNormals != null)
        {
            originalNormals = meshToChange.normals;
        }

        if (newTangents != null)
        {
            originalTangents = meshToChange.tangents;
        }

        // -------------------------
        // Prepare numbers
        // -------------------------
        int vertexCount = originalVerts.Length;

        // -------------------------
        // Multiply vertices by given Matrix
        // -------------------------
        newVerts = (Vector3[])newVerts.Clone();
        // The transform is applied to the copy made just before, so the caller's array keeps its
        // untransformed positions.
        for (int i = 0; i < newVerts.Length; i++)
        {
            newVerts[i] = newVertsMultiplier.MultiplyPoint(newVerts[i]);
        }

        // -------------------------
        // Apply verticies
        // -------------------------
        meshToChange.vertices = (Vector3[])Append(originalVerts, newVerts);
        meshToChange.uv = (Vector2[])Append(originalUVs, newUVs);

        if (newNormals != null)
            meshToChange.normals = (Vector3[])Append(originalNormals, newNormals);

        if (newTangents != null)
            meshToChange.tangents = (Vector4[])Append(originalTangents, newTangents);

        // -------------------------
        // Apply triangles
        // -------------------------
        int submeshCount = 0;
        // This runs after the vertex arrays are set, because the shifted indices must refer to
        // vertices that already exist.
        foreach (int[] newTriangles in newTrianglesArray)
        {
            if (newTriangles != null)
            {
                // The submesh count is raised when needed. Null lists still advance submeshCount,
                // so each list keeps its own submesh index.
                meshToChange.subMeshCount = Math.Max(meshToChange.subMeshCount, submeshCount + 1);

                int[] originalTriangles = meshToChange.GetTriangles(submeshCount);

                int[] localNewTriangles = (int[])newTriangles.Clone();

                for (int i = 0; i < localNewTriangles.Length; i++)
                {
                    // Shifts each index by the vertex count from before the append.
                    localNewTriangles[i] += vertexCount;
                }

                meshToChange.SetTriangles((int[])Append(originalTriangles, localNewTriangles), submeshCount);
            }

            submeshCount++;
        }
    }

    /// <summary>
    /// Passes meshIn through every registered delegate in order. Each delegate receives the block
    /// at (x, y) and the previous result, and the final result is returned. A delegate such as
    /// Foundation's returns null to drop the block's mesh, and the next delegate then receives that
    /// null.
    /// </summary>
    protected Mesh GetTargetMesh(LayoutSurfaceDataContainer layout, int x, int y, int floor, Mesh meshIn)
    {
        Mesh ret = meshIn;

        // -------------------------------
        // LayoutBlockDefinitionGetMeshDelegates
        // -------------------------------
        foreach (LayoutBlockGetMeshDelegate compareDelegate in LayoutBlockGetMeshDelegates)
        {
            ret = compareDelegate(layout.GetBlock(x, y), new Point2DInt(x, y), floor, ret);

            if (ret == null)
                continue;
        }

        return ret;
    }

    // ----------------------------------------
    // Rebuild()
    // ----------------------------------------
    public virtual void Rebuild()
    {
        // A non-dynamic constructor is only logged here; the rebuild still goes ahead.
        if(!IsDynamic)
        {
            Debug.Log("Rebuild() called on non-dynamic " + name + ", frame=" + Time.frameCount);
        }

        // The count is stored before building, so Update treats the counts as equal and does not
        // rebuild again until a dependency changes.
        ChangeCount = DependantChangeCount;

        // -------------------------
        // Mesh check
        // -------------------------
        if (!MeshToBuildTo)
        {
            Debug.LogError("No mesh to build to");
        }

        if (!Style.WallSurfaceMesh)
        {
            Debug.LogWarning("No PrimaryFacade");
        }


        // -------------------------
        // Go
        // -------------------------
        if (MeshToBuildTo)
        {
            // -------------------------
            // Destroy instances
            // -------------------------
            InternalInstantiator.Destroy(Instances);

            // ------------------------
            // Force a rebuild by clearing
            // ------------------------
            MeshToBuildTo.sharedMesh = new Mesh();
            // A new empty mesh takes the place of the old one, so AddToMesh starts from zero
            // vertices and resets the renderer's materials when the first piece is added.
            ConstructionMesh.name = "Consted on " + name;

            // ------------------------
            // Declare future rebuilds
            // ------------------------
            RecalculateNormalsAfterConstruction = true;
            RecalculateTangentsAfterConstruction = true;

            // ------------------------
            // Add pieces
            // ------------------------
            AddConstruction();

            // ------------------------
            // Update collision
            // ------------------------
            if (GetComponent<MeshCollider>())
            {
                // The collider gets the same mesh object, and it gets it before normals and
                // tangents are recalculated on that object.
                GetComponent<MeshCollider>().sharedMesh = ConstructionMesh;
            }

            // ------------------------
            // Recalculate normals
            // ------------------------
            if (RecalculateNormalsAfterConstruction)
            {
                ConstructionMesh.RecalculateNormals();
            }

            // ------------------------
            // Recalculate tangents
            // ------------------------
            if (RecalculateTangentsAfterConstruction)
            {
                Constructor.CalculateTangents(ConstructionMesh);
            }

            // ------------------------
            // Finishing
            // ------------------------
            Edit.UnwrapUV2(ConstructionMesh);
            ConstructionMesh.Optimize();
            ConstructionMesh.RecalculateBounds();

            // ------------------------
            // Encourage save
            // ------------------------
            Edit.Changed(ConstructionMesh, false);
        }

        // ------------------------
        // Encourage save
        // ------------------------
        Edit.Changed(this, false);
    }

    // -------------------------------
    // LayoutChangedEvent()
    // -------------------------------
    private void LayoutChangedEvent(object o)
    {
        Rebuild();
    }

    // -------------------------------
    // OnInspectorGUI()
    // -------------------------------
    public void OnInspectorGUI()
    {
        if (GUILayout.Button("Rebuild"))
        {
            Rebuild();
        }
    }
    /// <summary>
    /// Rebuild sets both flags to true before AddConstruction and reads them afterwards to decide
    /// whether normals and tangents are recomputed.
    /// </summary>
    protected bool RecalculateNormalsAfterConstruction;
    protected bool RecalculateTangentsAfterConstruction;

    void Start()
    {
        // Raising the stored count on a dynamic constructor makes it differ from
        // DependantChangeCount whenever they matched, so the first Update rebuilds it.
        if (IsDynamic)
            ChangeCount++;
    }

    void Update()
    {
        if (Application.isEditor && !Application.isPlaying && IsPositionDependant)
        {
            // Combines position and rotation into one number; for example, position (3, 0, 4) with
            // no rotation gives 500. The comparison below is exact, so any change in this value
            // counts as a move.
            float mash = transform.position.magnitude * 100;
            mash += transform.rotation.eulerAngles.magnitude;

            if (!object.Equals(mash, PositionMash))
            {
                PositionMash = mash;

                ChangeCount++;
                Debug.Log("Position changed, constructor change count incremented.");
            }
        }

        // Rebuild checks run in the editor outside play mode, and in play mode only for dynamic
        // constructors.
        if ((Application.isEditor && !Application.isPlaying) || IsDynamic)
        {
            if (ChangeCount != DependantChangeCount)
            {
                Rebuild();
            }
        }
    }

    /// <summary>
    /// Returns a new array holding the elements of baseArray followed by those of arrayToAdd,
    /// without modifying either input. The result is typed Array, so callers cast it back to T[].
    /// </summary>
    internal static Array Append<T>(T[] baseArray, T[] arrayToAdd)
    {
        T[] ret = (T[])baseArray.Clone();
        Array.Resize<T>(ref ret, baseArray.Length + arrayToAdd.Length);
        for (int i = 0; i < arrayToAdd.Length; i++)
        {
            ret[i + baseArray.Length] = arrayToAdd[i];
        }
        return ret;
    }
}
