/*
 * Turns an ordered list of PathNode objects into seven AnimationCurves keyed at each node's
 * normalized position: world position x/y/z, Euler rotation x/y/z, and a curve relating shape time
 * to path time. The curves, a table mapping normalized path time to shape time, and arc-length
 * tables are all rebuilt lazily by AssureCalculateAutomatedStuff whenever Curves is empty. Every
 * query method calls it first, remaps its input time through the table, then evaluates the curves.
 * In the editor, Update sums node transform and speed values and clears the curves when that sum
 * moves; the editor GUI adds, removes and renames nodes and edits tangent settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LandaVel;
using System.Xml.Serialization;

/// <summary>
/// Kind of path which holds a list of path-nodes to create a 3D-curve via Keyframe-tangents.
/// </summary>
[AddComponentMenu("Construction/Path")]
[ExecuteInEditMode]
public class Path : AdvancedMonoBehavior
{
    /// <summary>
    /// Samples per node, used both for the path-to-shape time table and for measuring length; for
    /// example 4 nodes give 60 samples.
    /// </summary>
    const int PhysicsStepsPerNode = 15;
    /// <summary>
    /// World length between successive entries of TimeForPhysicalPositions.
    /// </summary>
    const int StepsPerPhysicalPosition = 1;
    /// <summary>
    /// Curves is indexed by these values, so the order matters. Query methods read Curves[0..2] as
    /// position and Curves[3..5] as rotation directly. end is the curve count, 7.
    /// </summary>
    enum ECurveValues { posX, posY, posZ, rotX, rotY, rotZ, pathTime, end };
    public List<PathNode> Nodes = new List<PathNode>();
    /// <summary>
    /// Multiplies every curve tangent after smoothing; the editor slider ranges from 0 to 3.
    /// </summary>
    public float TangentValueMultiplier = 1f;
    public float DefaultTangent = 1f;
    /// <summary>
    /// Weight handed to AnimationCurve.SmoothTangents for each key; the editor slider ranges from
    /// -1 to 1.
    /// </summary>
    public float TangentSmoothing = 0f;
    public WrapMode WrapModeIn;
    public WrapMode WrapModeOut;
    List<AnimationCurve> Curves = new List<AnimationCurve>();

        /// <summary>
        /// Entry i holds the normalized path time at which the measured length reaches i *
        /// StepsPerPhysicalPosition.
        /// </summary>
        float[] TimeForPhysicalPositions = null;
        /// <summary>
        /// Uniform samples of the pathTime curve clamped to 0..1, read by MapToShapeTime through
        /// Global.LerpFromSortedArray.
        /// </summary>
        float[] MapNormalizedNormalizedPathTimeToShapeTime = null;

    /// <summary>
    /// True exactly when Curves is empty, so a path with no nodes re-runs the (then trivial)
    /// rebuild on every query. Setting false does nothing.
    /// </summary>
    bool RecalculationNeeded
        {
            get
            {
                return Curves.Count==0;
            }
            set
            {
                if (value)
                    Curves.Clear();
            }
        }
    /// <summary>
    /// Sum of per-node transform and speed values computed in Update; any change to it marks the
    /// curves stale.
    /// </summary>
    public float PathChangeMash=0;
    /// <summary>
    /// PathChangeMash scaled by 10000 and truncated; for example 12.34567 gives 123456.
    /// </summary>
    public int DependantChangeCount
    {
        get
        {
            return (int)(PathChangeMash*10000f);
        }
    }

    GUIInlineListSelectionHandler<PathNode> _NodeSelector;
    /// <summary>
    /// Created on first use and registered to manage this object; ObjectList is re-pointed at Nodes
    /// on every access, so the selector follows whatever list Nodes holds.
    /// </summary>
    public GUIInlineListSelectionHandler<PathNode> NodeSelector
    {
        get
        {
            if (_NodeSelector == null)
            {
                _NodeSelector = new GUIInlineListSelectionHandler<PathNode>();
                _NodeSelector.ElementsPerLine= 1;
                _NodeSelector.AutoChangeOnManagementObjects.Add(this);
            }
            _NodeSelector.ObjectList = Nodes;
            return _NodeSelector;
        }
    }

    /// <summary>
    /// Returns 0 and logs an error when the table has not been built, which is the case while the
    /// path has no nodes.
    /// </summary>
    private float MapToShapeTime(float normalizedTime)
    {
        if (MapNormalizedNormalizedPathTimeToShapeTime == null)
        {
            Debug.LogError("MapNormalizedNormalizedPathTimeToShapeTime is not set");
            return 0;
        }

        return Global.LerpFromSortedArray(MapNormalizedNormalizedPathTimeToShapeTime, normalizedTime);
    }

    /// <summary>
    /// Summed chord length of the sampled path, in world units; serialized so the last measured
    /// value is stored with the component.
    /// </summary>
    [SerializeField]
    float _PathPhysicalLength;
    public float PathPhysicalLength
    {
        get { return this._PathPhysicalLength; }
    }
    /// <summary>
    /// Runs whenever Application.isEditor is true, including play mode in the editor. It drops
    /// destroyed nodes and folds each node's transformed (1,1,1) point magnitude plus its two speed
    /// values into one sum. Any difference from the stored sum clears the curves.
    /// </summary>
    private void Update()
    {
        if (Application.isEditor)
        {
            Global.RemoveNull(Nodes);
            float newValue = 0;
            foreach (PathNode n in Nodes)
            {
                newValue += n.transform.localToWorldMatrix.MultiplyPoint3x4(new Vector3(1, 1, 1)).magnitude;
                newValue += n.RelativeSpeed;
                newValue += n.InfluenceOfSpeedOnPathShape;
            }
            if (newValue != PathChangeMash)
            {
                PathChangeMash = newValue;
                RecalculationNeeded = true;
            }
        }
    }

    /// <summary>
    /// Evaluates three curves at the same time into one vector's x, y and z.
    /// </summary>
    static Vector3 GetVector(float time, AnimationCurve v1, AnimationCurve v2, AnimationCurve v3)
    {
        return new Vector3() { x = v1.Evaluate(time), y = v2.Evaluate(time), z = v3.Evaluate(time) };
    }


    #region Editing

    /// <summary>
    /// Calls Edit.Changed with true before Nodes is modified, then clears the curves so the next
    /// query rebuilds them.
    /// </summary>
    private void StartingUndoableChange()
    {
        Edit.Changed(this, true);
        RecalculationNeeded = true;
    }

    /// <summary>
    /// Used after slider edits: calls Edit.Changed with false and clears the curves.
    /// </summary>
    private void Changed()
    {
        Debug.Log("Path changed");
        Edit.Changed(this, false);
        RecalculationNeeded = true;
    }
    /// <summary>
    /// Collects selected objects that carry a PathNode not yet in Nodes. While any are selected,
    /// the curves are cleared on every GUI pass. The add and remove buttons are enabled only when
    /// they have something to act on.
    /// </summary>
    public void OnGUIEditorWindow()
    {
        List<PathNode> NodesNotInPath = new List<PathNode>();
        foreach (GameObject g in Edit.Selected)
        {
            if (g != null && g.GetComponent<PathNode>() != null && !Nodes.Contains(g.GetComponent<PathNode>()))
            {
                NodesNotInPath.Add(g.GetComponent<PathNode>());
                RecalculationNeeded = true;
            }
        }

        Global.GUILayoutCenterHorizontal(delegate()
        {
            GUI.enabled = NodesNotInPath.Count > 0;
            if (GUILayout.Button("Add Selected Path Node(s)"))
            {
                StartingUndoableChange();
                foreach (PathNode n in NodesNotInPath)
                    Nodes.Add(n);
            }


            bool hasSelectedNodes = false;
            foreach (PathNode n in Nodes)
            {
                if (Edit.Selected.Contains(n.gameObject) )
                {
                    hasSelectedNodes = true;
                }
            }
            GUI.enabled = hasSelectedNodes;
            if (GUILayout.Button("Remove Selected Path Node(s)"))
            {
                StartingUndoableChange();
                foreach (GameObject g in Edit.Selected)
                {
                    // Removes the first occurrence of each selected object's node; a node listed
                    // twice loses one entry per click.
                    if ( Nodes.IndexOf(Get<PathNode>(g))>=0)
                        Nodes.RemoveAt(Nodes.IndexOf(Get<PathNode>(g)));
                }
            }

            GUI.enabled = true;
            if (GUILayout.Button("Rename Node(s)"))
            {
                for (int i = 0; i < Nodes.Count; i++)
                {
                    // Names are 1-based in list order: PathNode1, PathNode2 and so on.
                    Nodes[i].name = "PathNode" + (i + 1);
                }
            }

        });

        GUI.enabled = true;

        Global.GUILayoutCenterHorizontal(delegate()
        {
            NodeSelector.OnGUIListManagement("Nodes", null, this);
        });

        // The per-node drawing handler is set before NodeSelector.OnGUI, which draws the list with
        // it.
        NodeSelector.DelegateListHandler = delegate(PathNode node)
        {
            node.OnGUIList();
        };
        NodeSelector.OnGUI();

        Global.GUILayoutCenterHorizontal(delegate()
        {
            float valueBefore = TangentValueMultiplier;
            float tangentSmoothBefore = TangentSmoothing;
            GUILayout.Label("TangentValueMultiplier");
            TangentValueMultiplier = GUILayout.HorizontalSlider(TangentValueMultiplier, 0, 3, GUILayout.Width(100));
            GUILayout.FlexibleSpace();
            GUILayout.Label("Smooth Tangents");
            TangentSmoothing = GUILayout.HorizontalSlider(TangentSmoothing, -1, 1, GUILayout.Width(100));

            // Changed runs only when a slider moved this pass, so idle GUI passes keep the curves.
            if (TangentValueMultiplier != valueBefore || TangentSmoothing != tangentSmoothBefore)
                Changed();
        });
    }
    #endregion


    /// <summary>
    /// Collects the transforms of the non-null nodes in list order.
    /// </summary>
    private Transform[] GetTransforms()
    {
        List<Transform> l = new List<Transform>();
        foreach( PathNode n in Nodes)
        {
            if (n != null)
                l.Add(n.transform);
        }
        return l.ToArray();
    }

    /// <summary>
    /// Treats pos as a direction in t1's space, adds t1's position, and blends toward that result
    /// by influence: 0 keeps pos, 1 uses the transformed point.
    /// </summary>
    void AdjustByInfluence(ref Vector3 pos,  Transform t1, float influence)
    {
        Vector3 localized = t1.TransformDirection(pos);
        localized = localized + t1.position;

        pos = Vector3.Lerp(pos, localized, influence);
    }

    private Keyframe NewKeyframe(ECurveValues curveValue, PathNode n1, PathNode n2, float lerp)
    {
        Keyframe keyframe;
        keyframe = new Keyframe();

        // This overload is not called; nodes are keyed by the one below.
        float normalizedLerpedTime = Mathf.Lerp(n1.NormalizedPositionOnPath, n2.NormalizedPositionOnPath, lerp);
        keyframe.time = (normalizedLerpedTime);

        Vector3 rot = Quaternion.Lerp(n1.transform.rotation, n2.transform.rotation, lerp).eulerAngles;

        Vector3 pos1 = n1.transform.position;
        Vector3 pos2 = n2.transform.position;

        AdjustByInfluence(ref pos1, n2.transform, TangentValueMultiplier);
        AdjustByInfluence(ref pos2, n2.transform, TangentValueMultiplier);

        Vector3 pos = Vector3.Lerp(pos1, pos2, lerp);
        switch (curveValue)
        {
            case ECurveValues.posX: keyframe.value = pos.x; break;
            case ECurveValues.posY: keyframe.value = pos.y; break;
            case ECurveValues.posZ: keyframe.value = pos.z; break;

            case ECurveValues.rotX: keyframe.value = rot.x; break;
            case ECurveValues.rotY: keyframe.value = rot.y; break;
            case ECurveValues.rotZ: keyframe.value = rot.z; break;
        }
        keyframe.inTangent = DefaultTangent;
        keyframe.outTangent = DefaultTangent;

        return keyframe;
    }

    /// <summary>
    /// Keys the node at its shape-time position (NormalizedPositionOnPathForShape) with its world
    /// position or Euler angle. For pathTime the value is the node's path-time position, so that
    /// curve maps shape time to path time.
    /// </summary>
    private Keyframe NewKeyframe(ECurveValues curveValue, PathNode node)
    {
        Keyframe keyframe;
        keyframe = new Keyframe();

        keyframe.time = (node.NormalizedPositionOnPathForShape);

        Vector3 rot = node.transform.rotation.eulerAngles;

        switch (curveValue)
        {
            case ECurveValues.posX: keyframe.value = node.transform.position.x; break;
            case ECurveValues.posY: keyframe.value = node.transform.position.y; break;
            case ECurveValues.posZ: keyframe.value = node.transform.position.z; break;

            case ECurveValues.rotX: keyframe.value = rot.x; break;
            case ECurveValues.rotY: keyframe.value = rot.y; break;
            case ECurveValues.rotZ: keyframe.value = rot.z; break;
            case ECurveValues.pathTime: keyframe.value = node.NormalizedPositionOnPath; break;
        }
        keyframe.inTangent = DefaultTangent;
        keyframe.outTangent = DefaultTangent;

        return keyframe;
    }

    /// <summary>
    /// Full rebuild, in the order later steps rely on. It sums speeds, assigns each node cumulative
    /// normalized times, links neighbours, and keys and tunes the curves. Then it fills the time
    /// table, which the length measurement needs, and finally measures length. For example, three
    /// nodes with RelativeSpeed 1, 3 and anything give a total of 4 (the last node's speed is not
    /// summed) and positions 0, 0.25, then 1 forced on the last. A single node gets position 0
    /// before any division by the zero total.
    /// </summary>
    private void AssureCalculateAutomatedStuff()
    {
        if (RecalculationNeeded)
        {
            MapNormalizedNormalizedPathTimeToShapeTime = null;
            Curves.Clear();
            if (Nodes.Count > 0)
            {
                float totalSpeed = 0;
                float totalSpeedForShape = 0;
                Global.RemoveNull(Nodes);
                //calc total speed
                for (int i = 0; i < Nodes.Count; i++)
                {
                    PathNode node = Nodes[i];
                    if (i < Nodes.Count - 1)
                    {
                        totalSpeed += node.RelativeSpeed;
                        totalSpeedForShape += node.RelativeSpeedForPathShape;
                    }
                }

                //calc normalized times
                float lastTime = 0;
                float lastTimeForShape = 0;
                PathNode lastNode = null;
                List<List<Keyframe>> keyframeLists = new List<List<Keyframe>>();
                for (int i = 0; i < (int)ECurveValues.end; i++)
                {
                    keyframeLists.Add(new List<Keyframe>());
                }
                for (int i = 0; i < Nodes.Count; i++)
                {
                    PathNode node = Nodes[i];

                    node.NormalizedPositionOnPath = lastTime;
                    node.NormalizedPositionOnPathForShape = lastTimeForShape;

                    //calc for next
                    lastTime += node.RelativeSpeed / totalSpeed;
                    lastTimeForShape += node.RelativeSpeedForPathShape / totalSpeedForShape;

                    if (lastNode)
                    {
                        lastNode.NextNodeOnPath = node;
                        node.PreviousNodeOnPath = lastNode;
                    }

                    lastNode = node;
                }

                if (Nodes.Count > 1)
                {
                    // Pins the last node to exactly 1 on both time scales so the curves end at the
                    // path's end whatever the rounding in the running sum.
                    Nodes[Nodes.Count - 1].NormalizedPositionOnPath = 1;
                    Nodes[Nodes.Count - 1].NormalizedPositionOnPathForShape = 1;
                }

                for (int i = 0; i < Nodes.Count; i++)
                {
                    PathNode node = Nodes[i];

                    for (int k = 0; k < (int)ECurveValues.end; k++)
                    {
                        keyframeLists[k].Add(NewKeyframe((ECurveValues)k, node));
                    }
                }

                for (int i = 0; i < (int)ECurveValues.end; i++)
                {
                    ECurveValues e = (ECurveValues)i;
                    bool isTime = (e == ECurveValues.pathTime);
                    bool isRot = !(e == ECurveValues.pathTime);
                    // isRot is overwritten to true, so every curve, pathTime included, goes
                    // through SmoothTangents.
                    isRot = true;
                    AnimationCurve curve = new AnimationCurve(keyframeLists[i].ToArray());
                    curve.preWrapMode = (WrapModeIn);
                    curve.postWrapMode = (WrapModeOut);
                    if (isRot)
                    {
                        for (int j = 0; j < curve.keys.Length; j++)
                            curve.SmoothTangents(j, TangentSmoothing);
                    }
                    Keyframe[] keys = curve.keys;//the array of keyframes
                    // Tangents are first scaled by TangentValueMultiplier. The first and last keys
                    // of every curve, and all keys of the pathTime curve, are then reset to
                    // DefaultTangent. The pathTime end keys also get tangent 1 on their inner side
                    // (the first key's outTangent and the last key's inTangent).
                    for (int j = 0; j < keys.Length; j++)
                    {
                        bool isFirstOrLast = j == 0 || j == keys.Length - 1;

                        keys[j].inTangent *= TangentValueMultiplier;
                        keys[j].outTangent *= TangentValueMultiplier;

                        if (isFirstOrLast || isTime)
                        {
                            keys[j].inTangent = DefaultTangent;
                            keys[j].outTangent = DefaultTangent;
                        }

                        if (isTime)
                        {
                            if (j == keys.Length - 1) keys[j].inTangent = 1;
                            if (j == 0) keys[j].outTangent = 1;
                        }

                    }
                    // AnimationCurve.keys returns a copy, so the edited array must be assigned
                    // back for the tangent changes to take effect.
                    curve.keys = keys;

                    Curves.Add(curve);
                }

                // For example, three nodes give 45 entries, with entry i sampled at shape time i /
                // 44.
                int numSteps = PhysicsStepsPerNode * Nodes.Count;
                MapNormalizedNormalizedPathTimeToShapeTime = new float[numSteps];
                for (int i = 0; i < numSteps; i++)
                {
                    MapNormalizedNormalizedPathTimeToShapeTime[i] = Mathf.Clamp01( Curves[(int)ECurveValues.pathTime].Evaluate(((float)i) / (numSteps - 1)));
                }

                _PathPhysicalLength = 0;
                
                int stepsForMeasurement = Nodes.Count * PhysicsStepsPerNode;
                // GetPositionAtTime re-enters AssureCalculateAutomatedStuff, but Curves is already
                // filled here, so it returns at once. It also maps through the time table, which
                // is why that table is built before this step.
                var lastM = GetPositionAtTime(0);
                positionAtTime = new float[stepsForMeasurement];
                int index = 0;
                // Sample i is taken at time i/(steps-1), so the last one lands on time 1 and each
                // entry sits at the time the table below reads it at.
                for (float f = 0; index < stepsForMeasurement; f = (float)index / (stepsForMeasurement-1))
                {
                    var v = GetPositionAtTime(f);
                    _PathPhysicalLength += (v - lastM).magnitude;
                    positionAtTime[index] = _PathPhysicalLength;
                    lastM = v;
                    index++;
                }
                // Writes the total length into the last entry again so the table ends at exactly
                // the measured length.
                positionAtTime[positionAtTime.Length - 1] = _PathPhysicalLength;
                // One entry per whole world unit of length; e.g. length 12.7 gives 12 entries. A
                // length under 1 gives an empty array.
                numSteps = (int)(PathPhysicalLength / StepsPerPhysicalPosition);
                TimeForPhysicalPositions = new float[numSteps];
                for (int i = 0; i < numSteps; i++)
                {
                    // The value from GetFloatIndexFromSortedArray for length i *
                    // StepsPerPhysicalPosition is divided by the last sample index. This matches
                    // sample j having been taken at time j / (steps - 1).
                    TimeForPhysicalPositions[i] =Global.GetFloatIndexFromSortedArray(positionAtTime, i * StepsPerPhysicalPosition) / (positionAtTime.Length-1);
                }
                // Distance 0 is pinned to time 0.
                if (numSteps > 0)
                    TimeForPhysicalPositions[0] = 0;
                Debug.Log( "numSteps=" + numSteps+", PathPhysicalLength="+PathPhysicalLength+", positionAtTime.length="+positionAtTime.Length);
            }
        }
    }

    /// <summary>
    /// Cumulative measured length at each sample, non-decreasing, with the last entry equal to
    /// PathPhysicalLength.
    /// </summary>
    float[] positionAtTime;

    /// <summary>
    /// Get the normalized pathe-time at a specific physical length of the path 
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public float GetNormalizedTimeAtPhysicalLength(float position)
    {
        AssureCalculateAutomatedStuff();
        if (position <= 0)
            return 0;
        if ((int)(position + 1) >= TimeForPhysicalPositions.Length)
            return 1;
        return Mathf.Lerp(TimeForPhysicalPositions[(int)position], TimeForPhysicalPositions[(int)(position+1)],position-(int)(position));
    }


    /// <summary>
    /// Position and rotation come from the same remapped time, with Euler angles from the rotation
    /// curves and unit scale.
    /// </summary>
    public Matrix4x4 GetTransformAtTime(float normalizedTime)
    {
        AssureCalculateAutomatedStuff();
        normalizedTime = MapToShapeTime(normalizedTime);
        Vector3 pos = GetVector(normalizedTime, Curves[(int)ECurveValues.posX], Curves[(int)ECurveValues.posY], Curves[(int)ECurveValues.posZ]);
        Vector3 rot = GetVector(normalizedTime, Curves[(int)ECurveValues.rotX], Curves[(int)ECurveValues.rotY], Curves[(int)ECurveValues.rotZ]);

        return Matrix4x4.TRS(pos, Quaternion.Euler(rot), new Vector3(1, 1, 1));
    }

    /// <summary>
    /// Get transform of a chunk on this path
    /// </summary>
    /// <param name="normalizedTime"></param>
    /// <returns></returns>
    public Matrix4x4 GetConstructionTransformAtTime(float normalizedTime)
    {
        AssureCalculateAutomatedStuff();
        normalizedTime = MapToShapeTime(normalizedTime);
        float increment = 0.001f;
        if (normalizedTime > 1)
            normalizedTime = 1 - increment;
        Vector3 posBefore = GetVector(normalizedTime-increment, Curves[0], Curves[1], Curves[2]);
        Vector3 posAfter = GetVector(normalizedTime+increment, Curves[0], Curves[1], Curves[2]);
        Vector3 pos = GetVector(normalizedTime, Curves[0], Curves[1], Curves[2]);
        return Matrix4x4.TRS(pos, Quaternion.LookRotation(posAfter - posBefore, Vector3.up), new Vector3(1, 1, 1));
    }

    /// <summary>
    /// Get rotation of the path relative to a given position at a given pathtime
    /// </summary>
    /// <param name="time"></param>
    /// <param name="currentPos"></param>
    /// <returns></returns>
    public Quaternion GetBankRotationAtNormalizedTime(float time, Vector3 currentPos)
    {
        AssureCalculateAutomatedStuff();
        float b = 0.001f;
        float clampedTime = Mathf.Clamp01(MapToShapeTime(time));
        Vector3 pos2 = GetVector(clampedTime - b, Curves[0], Curves[1], Curves[2]);
        Vector3 delta = currentPos - pos2;
        if (object.Equals(delta, Vector3.zero))
            return Quaternion.Euler(GetVector(clampedTime, Curves[0], Curves[1], Curves[2]));
        return Quaternion.LookRotation(delta);
    }

    /// <summary>
    /// Get position on path at a normalized time
    /// </summary>
    /// <param name="normalizedTime"></param>
    /// <returns></returns>
    public Vector3 GetPositionAtTime(float normalizedTime)
    {
        // Position only; evaluates the three position curves at the remapped time.
        AssureCalculateAutomatedStuff();
        normalizedTime = MapToShapeTime(normalizedTime);
        return GetVector(normalizedTime, Curves[0], Curves[1], Curves[2]);
    }

    /// <summary>
    /// Get rotation on path at a normalized time
    /// </summary>
    /// <param name="normalizedTime"></param>
    /// <returns></returns>
    public Quaternion GetRotationAtTime(float normalizedTime)
    {
        // Builds the rotation from the Euler-angle curves at the remapped time.
        AssureCalculateAutomatedStuff();
        normalizedTime = MapToShapeTime(normalizedTime);
        Vector3 rot = GetVector(normalizedTime, Curves[3], Curves[4], Curves[5]);
        return Quaternion.Euler(rot);
    }

    /// <summary>
    /// Draws the path as up to 200 line segments, each from the previous sample to the current one.
    /// The yellow brightness is varied by a sine of the sample time.
    /// </summary>
    void OnDrawGizmos()
    {
        AssureCalculateAutomatedStuff();
        // A path without nodes has no curves to draw.
        if (Curves.Count == 0)
            return;
        var last = 0f;
        for( float f=0;f<1; f+=1f/200){
            if (f >0)
            {
                Gizmos.color = Color.yellow * ( (Mathf.Sin((f*25000))+1)*0.5f );
                Gizmos.DrawLine(GetPositionAtTime(f), GetPositionAtTime(last));
            }
            last = f;            
        }
    }
    /// <summary>
    /// Plain holder for a position, rotation and scale triple.
    /// </summary>
    public class InterpolatedElements

    {
        public Vector3 Position;
        public Vector3 Rotation;
        public Vector3 Scale;
    }
}
