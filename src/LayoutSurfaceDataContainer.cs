/*
 * Holds a layout surface as a 2D grid of byte indices into a list of block definitions, and
 * supports editing it in the editor GUI. The definition list is built and cached on demand: two
 * built-in base entries (empty, non-solid at 0; solid "C" at 1) are followed by the custom
 * definitions. Solidity, wall and corner queries resolve each cell's index through that list. Grid
 * edits and size changes raise Changed and bump ChangeCount. Adding a definition only drops the
 * cached list, so the next read rebuilds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LandaVel;
using System.Xml.Serialization;


/// <summary>
/// Object-Container for a construction of a LayoutSurface
/// </summary>
[System.Serializable]
public class LayoutSurfaceDataContainer
{
    /// <summary>
    /// Incremented by every OnChanged call, after the Changed handlers have run.
    /// </summary>
    [SerializeField]
    public int ChangeCount=0;

    /// <summary>
    /// Block definition
    /// </summary>
    [Serializable]
    public class BlockDefinition
    {
        public bool IsSolid;
        public bool IsBuildable;
        [SerializeField]
        private Color _EditorColor;
        public string Name;

        public Color EditorColor
        {
            get { return _EditorColor; }
            set { _EditorColor = value; }
        }
    }
    /// <summary>
    /// Index into AllDefinitions that ClickedForEdit paints into a cell; the editor palette sets
    /// it.
    /// </summary>
    public int CurrentEditorSelectedDefinition=0;

    /// <summary>
    /// base block definitions
    /// </summary>
    List<BlockDefinition> BaseDefinitions;

    /// <summary>
    /// Backing value for StartCustomDefinitionsIndex; its setter rewrites grid indices before
    /// storing a new value here.
    /// </summary>
    public int _StartCustomDefinitionsIndex;
    /// <summary>
    /// Cached concatenation of BaseDefinitions followed by CustomDefinitions; null or empty means
    /// the AllDefinitions getter must rebuild it.
    /// </summary>
    List<BlockDefinition> _AllDefinitions;
    /// <summary>
    /// Array of block-indicies for this layout-surface
    /// </summary>
    [SerializeField]
    Byte2DArray BlockIndiciesArray = new Byte2DArray();
    /// <summary>
    /// Not read anywhere; the real size comes from BlockIndiciesArray.
    /// </summary>
    int _SizeX=5, _SizeY = 5;

    /// <summary>
    /// Custom entries sit after the base entries in AllDefinitions, so with the two defaults,
    /// custom entry k has grid index 2 + k.
    /// </summary>
    public List<BlockDefinition> CustomDefinitions = new List<BlockDefinition>();

    public delegate void ChangedEventHandler(object sender);
    public event ChangedEventHandler Changed;
    /// <summary>
    /// Raises Changed with this container as sender, then increments ChangeCount; SetBlock and the
    /// size setters call it.
    /// </summary>
    public void OnChanged()
    {
        if ( Changed!=null)
        {
            Changed(this);
        }
        ChangeCount++;
        Debug.Log("LayoutSurfaceDataContainer changed");
    }

    /// <summary>
    /// Create a new block definition 
    /// </summary>
    public void CreateNewDefinition()
    {
        // The new definition starts with default fields (not solid, not buildable). Dropping the
        // cache makes it appear at the end of the next AllDefinitions list.
        BlockDefinition b = new BlockDefinition();
        CustomDefinitions.Add(b);
        InvalidateGrid();
    }
    internal bool IsSolid(Point2DInt p)
    {
        return IsSolid(p.X, p.Y);
    }
    /// <summary>
    /// A cell counts as solid only if its index resolves to a definition whose IsSolid is set; an
    /// index past the end of the list resolves to null and counts as open.
    /// </summary>
    internal bool IsSolid(int x, int y)
    {
        if (GetBlock(x, y)!=null && GetBlock(x,y).IsSolid)
            return true;
        return false;
    }

    /// <summary>
    /// Returns four flags, in the neighbour order of Point2DInt.EdgeCoordinatesXY. A flag is true
    /// where this cell is solid and that neighbour is not. A non-solid cell gets all four false.
    /// </summary>
    internal bool[] GetWalls(int x, int y)
    {
        bool[] ret = new bool[4];
        bool b = IsSolid(x, y);
        if (b)
        {
            Point2DInt[] p = Point2DInt.EdgeCoordinatesXY(x, y);
            for (int i = 0; i < p.Length; i++)
            {
                ret[i] = ! IsSolid(p[i]);
            }
        }
        return ret;
    }

    /// <summary>
    /// A corner is marked only when the cell is solid and both edge neighbours and the diagonal
    /// sharing that corner are open. Index 0 checks +x/-y, 1 checks +x/+y, 2 checks -x/+y, and 3
    /// checks -x/-y. For example, an isolated solid cell gets all four true.
    /// </summary>
    internal bool[] GetOuterCorners(int x, int y)
    {
        bool[] ret = new bool[4];
        bool b = IsSolid(x, y);
        if (b)
        {
            ret[0] = !(IsSolid(x, y-1) || IsSolid(x + 1, y) || IsSolid(x + 1, y - 1));
            ret[1] = !(IsSolid(x, y+1) || IsSolid(x + 1, y) || IsSolid(x + 1, y + 1));
            ret[2] = !(IsSolid(x, y+1) || IsSolid(x - 1, y) || IsSolid(x - 1, y + 1));
            ret[3] = !(IsSolid(x, y-1) || IsSolid(x - 1, y) || IsSolid(x - 1, y - 1));
        }
        return ret;
    }

    /// <summary>
    /// The first definition of solid custom-block
    /// </summary>
    internal int StartCustomDefinitionsIndex
    {
        get { return this._StartCustomDefinitionsIndex; }
        // Moving the start shifts every stored index at or above the old start by the difference,
        // so custom cells keep their definitions. For example, going from 2 to 4 turns index 3
        // into 5 and leaves index 1 alone. Every cell is written back, and Changed is not raised.
        set
        {
            if (_StartCustomDefinitionsIndex == value)
                return;

            for (int x = 0; x < SizeX; x++)
            {
                for (int y = 0; y < SizeY; y++)
                {
                    byte index = BlockIndiciesArray.Get(x, y);
                    if (index >= this._StartCustomDefinitionsIndex)
                    {
                        index = (byte)(index + (value - this._StartCustomDefinitionsIndex));
                    }
                    BlockIndiciesArray.Set(x, y, index);
                }
            }
            _StartCustomDefinitionsIndex = value;
        }
    }
    
    private void Value(ref byte index, int x, int y, byte[] arrayToCheck)
    {
    }

    public List<BlockDefinition> AllDefinitions
    {
        // Returns the cache when it has entries; otherwise it seeds the two base definitions if
        // they are missing and rebuilds the list. The InvalidateGrid call inside the seeding is
        // followed by the rebuild, so the returned list is always non-null.
        get
        {
            if (_AllDefinitions != null && _AllDefinitions.Count > 0)
                return _AllDefinitions;
            if (BaseDefinitions==null || BaseDefinitions.Count == 0)
            {
                BaseDefinitions = new List<BlockDefinition>();
                BlockDefinition i = new BlockDefinition();
                i.EditorColor = Color.black;
                i.Name = string.Empty;
                i.IsSolid = false;
                BaseDefinitions.Add(i);

                i = new BlockDefinition();
                i.EditorColor = Color.green;
                i.Name = "C";
                i.IsSolid = true;
                BaseDefinitions.Add(i);

                InvalidateGrid();
            }
            // Keeps the base empty block's name blank, so empty cells show unlabeled buttons in
            // the editor grid.
            BaseDefinitions[0].Name = string.Empty;
            _AllDefinitions = new List<BlockDefinition>();
            foreach (BlockDefinition b in BaseDefinitions)
                _AllDefinitions.Add(b);
            foreach (BlockDefinition b in CustomDefinitions)
                _AllDefinitions.Add(b);
            return _AllDefinitions;
        }
    }

    /// <summary>
    /// Get Block-definition at a given position
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public BlockDefinition GetBlock(int x, int y)
    {
        // For example, a stored index of 5 with three definitions returns null instead of
        // throwing.
        int index = BlockIndiciesArray.Get(x, y);
        if (AllDefinitions.Count > index)
        {
            return AllDefinitions[index];
        }
        return null;
    }

    /// <summary>
    /// Get Block-definition at a given position
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public BlockDefinition GetBlock(Point2DInt p)
    {
        return GetBlock(p.X, p.Y);
    }

    /// <summary>
    /// Set block-definition at a given position
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="b"></param>
    public void SetBlock(int x, int y, BlockDefinition b)
    {
        // The definition is found by IndexOf in AllDefinitions, so it must be an instance from
        // that list. Any other instance leaves the grid unchanged and raises no event. The found
        // index is stored as a byte.
        int index = AllDefinitions.IndexOf(b);
        if (index>=0)
        { 
            BlockIndiciesArray.Set(x, y, (byte)index);
            OnChanged();
        }
    }

    /// <summary>
    /// Only drops the cached definition list; the grid indices are left as they are.
    /// </summary>
    void InvalidateGrid()
    {
        _AllDefinitions = null;
    }

    /// <summary>
    /// X-Size
    /// </summary>
    public int SizeX
    {
        get { return BlockIndiciesArray.SizeX; }
        // Changed is raised only when the size actually differs, which lets the editor spinner
        // assign it every frame.
        set { if (value != BlockIndiciesArray.SizeX) { BlockIndiciesArray.SizeX = value; OnChanged(); } }
    }

    /// <summary>
    /// Y-Size
    /// </summary>
    public int SizeY
    {
        get { return BlockIndiciesArray.SizeY; }
        set { if (value != BlockIndiciesArray.SizeY) { BlockIndiciesArray.SizeY = value; OnChanged(); } }
    }
    #region editor

    /// <summary>
    /// Returns the input minus or plus one when the matching button was clicked this GUI pass,
    /// otherwise unchanged. There is no lower bound.
    /// </summary>
    private int GUILayoutIntSpinner(int inValue, string name)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(name);
        if (GUILayout.Button("<"))
        {
            inValue--;
        }
        GUILayout.Label(inValue.ToString());
        if (GUILayout.Button(">"))
        {
            inValue++;
        }
        GUILayout.EndHorizontal();
        return inValue;

    }

    /// <summary>
    /// Draw Editor Gui
    /// </summary>
    /// <param name="owner">the object of this container</param>
    public void OnEditGUI(UnityEngine.Object owner)
    {
        // Lays the grid out with y as rows and x as columns, one 35-pixel button per cell labelled
        // with its definition's name. Clicking a button paints the currently selected definition.
        GUILayout.BeginVertical();
        {
            for (int y = 0; y < SizeY; y++)
            {
                GUILayout.BeginHorizontal();
                for (int x = 0; x < SizeX; x++)
                {
                    string label = string.Empty;
                    LayoutSurfaceDataContainer.BlockDefinition b = GetBlock(x, y);
                    if (b != null)
                        label = b.Name;
                    if (GUILayout.Button(label, GUILayout.Width(35), GUILayout.Height(35)))
                    {
                        ClickedForEdit(x, y);
                    }
                }
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndVertical();

        // The spinners' results are written back through SizeX and SizeY, whose setters raise
        // Changed only on a real change.
        Global.GUILayoutCenterHorizontal(delegate()
        {
            SizeX = GUILayoutIntSpinner(SizeX, "Size X");
            SizeY = GUILayoutIntSpinner(SizeY, "Size Y");
        });

        GUILayout.Label("Block Definitions (Current " + CurrentEditorSelectedDefinition + ")");
        int k = 0;
        int count = AllDefinitions.Count;
        GUILayout.BeginVertical();
        {
            // The definition palette is a 5-by-5 button grid, so at most 25 definitions are
            // selectable. k runs across rows and stops at the definition count.
            for (int y = 0; y < 5; y++)
            {
                if (k >= count)
                    break;
                GUILayout.BeginHorizontal();
                for (int x = 0; x < 5; x++, k++)
                {
                    if (k >= count)
                        break;
                    LayoutSurfaceDataContainer.BlockDefinition b = AllDefinitions[k];

                    // Palette buttons are labelled by index, not by definition name.
                    if (GUILayout.Button("Def" + k, GUILayout.Width(40), GUILayout.Height(40)))
                    {
                        CurrentEditorSelectedDefinition = k;
                    }
                }
                GUILayout.EndHorizontal();
            }
        }
        GUILayout.EndVertical();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Add Definition"))
        {
            CreateNewDefinition();
        }
        GUILayout.EndHorizontal();


    }

    public void ClickedForEdit( int x, int y)
    {
        // Paints cell (x, y) with the selected palette definition through SetBlock, which raises
        // Changed.
        SetBlock(x, y, AllDefinitions[CurrentEditorSelectedDefinition]);
    }

    #endregion

}
