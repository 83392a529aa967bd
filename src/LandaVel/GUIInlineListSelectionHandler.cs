/*
 * Draws a list of items as inline GUI controls, with selection tracked through
 * ListSelectionHandler, Add, Delete and Move buttons, and highlight overlays. OnGUI refreshes the
 * selection and passes OnGUIList to Global.OnGUIList. OnGUIList draws one entry through
 * DelegateListHandlerWithSelectionHandler and returns false once the index passes the end of the
 * list. During Repaint, the rects of selected and striped entries are collected, drawn over the
 * list after layout, and then cleared. OnGUIListManagement edits ObjectList on its own and reports
 * edits to AutoChangeOnManagementObjects and to the modify callback. ChangeCounter counts changes
 * to an object by comparing a reflection-built text snapshot of it with the previous one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;




namespace LandaVel
{
    public class GUIInlineListSelectionHandler<T> where T: class, new()
    {
        /// <summary>
        /// Values passed to the modify callback. ListChanged is sent once, with a null object,
        /// after an edit has taken place.
        /// </summary>
        public enum EModifications
        {
            New,
            Delete,
            MoveUp,
            MoveDown,
            ListChanged
        }
        public delegate void OnGUICreateControlForList(T objectForGUI, GUIInlineListSelectionHandler<T> handler);
        public delegate void OnGUICreateControlForListSimple(T objectForGUI);
        public delegate void OnComplete(GUIListHandler handler);
        /// <summary>
        /// Returning false cancels that one change; a null callback accepts every change.
        /// </summary>
        public delegate bool OnModifySingleObjectDelegate(T o, EModifications modification);
        public delegate T1 DNewEntry<T1>();
        static DNewEntry<T> fn;
        /// <summary>
        /// ListChanged calls Global.InvokeMethod with "Changed" on each object here, whenever
        /// ObjectList is replaced or list management edits it.
        /// </summary>
        public List<System.Object> AutoChangeOnManagementObjects = new List<object>();
        /// <summary>
        /// Used by Add when no selected item can be cloned; the default needs the new() constraint
        /// on T.
        /// </summary>
        public DNewEntry<T> DelegateNewEntry = () => new T();

        public OnGUICreateControlForList DelegateListHandlerWithSelectionHandler = null;
        public OnGUICreateControlForListSimple DelegateListHandler = null;
        public int ElementsPerLine;
        public object UserContext;
        public OnComplete DelegateOnComplete;

        public ListSelectionHandler<T> ListSelectionHandler = new ListSelectionHandler<T>();

        /// <summary>
        /// The default entry delegate forwards to the simple DelegateListHandler and logs an error
        /// when that is unset. Assigning DelegateListHandlerWithSelectionHandler directly skips
        /// this forwarding.
        /// </summary>
        public GUIInlineListSelectionHandler()
        {
            DelegateListHandlerWithSelectionHandler = delegate(T objectForGUI, GUIInlineListSelectionHandler<T> handler)
            {
                if (DelegateListHandler == null)
                    Debug.LogError("You must override a DelegateListHandler for this to work");
                else
                    DelegateListHandler(objectForGUI);
            };
        }
        
        /// <summary>
        /// Assigning the same list reference again is ignored, so only a different list triggers
        /// ListChanged.
        /// </summary>
        public List<T> ObjectList { get { return ListSelectionHandler.ObjectList; } set { if (value == ListSelectionHandler.ObjectList) return; ListSelectionHandler.ObjectList = value; ListChanged(); } }
        public List<T> SelectedList { get { return ListSelectionHandler.SelectedList; } }
        private void ListChanged()
        {
            foreach (System.Object o in AutoChangeOnManagementObjects)
                Global.InvokeMethod(o, "Changed");
        }

        public void OnGUIListManagement(string name, OnModifySingleObjectDelegate modify, UnityEngine.Object undoObject)
        {
            // Both flags start true only when something is selected. They are cleared if any
            // selected item sits at the first or last position, so a selection touching an edge
            // can't move past it. For example, with three items and index 2 selected, Move Down is
            // disabled.
            bool MoveUpItemsSelected = SelectedList.Count > 0;
            bool MoveDownItemsSelected = SelectedList.Count > 0;
            bool changed = false;
            foreach (T i in SelectedList)
            {
                if (ObjectList.IndexOf(i) == 0)
                    MoveUpItemsSelected = false;
                if (ObjectList.IndexOf(i) == ObjectList.Count - 1)
                    MoveDownItemsSelected = false;
            }



            if (GUILayout.Button("Add " + name))
            {
                // Add clones the first selected item when it implements ICloneable and otherwise
                // calls DelegateNewEntry.
                T o = null;
                if (SelectedList.Count > 0)
                {
                    System.ICloneable c = SelectedList[0] as System.ICloneable;
                    if (c != null)
                        o = (T)c.Clone();
                }
                if (o == null)
                    o = DelegateNewEntry();
                // The change is reported before the list is touched, so whatever the hook records
                // comes from the state before the add.
                if (undoObject)
                    LandaVel.Edit.Changed(undoObject, true); // Need to do this
                // A vetoed new object is dropped and never added.
                if (modify == null || modify(o, EModifications.New))
                {
                    ObjectList.Add(o);
                    changed = true;
                }
            }

            // GUI.enabled applies to every control drawn after it, so each button below gets its
            // own setting, and the setting is reset to true after the last one.
            GUI.enabled = SelectedList.Count > 0;
            if (GUILayout.Button("Delete " + name))
            {
                if (undoObject)
                    LandaVel.Edit.Changed(undoObject, true); // Need to do this
                // Only ObjectList is modified while SelectedList is walked. changed is set even
                // when modify vetoed every removal.
                foreach (T i in SelectedList)
                    if (modify == null || modify(i, EModifications.Delete))
                        ObjectList.Remove(i);

                changed = true;
            }
            GUI.enabled = MoveDownItemsSelected;

            if (GUILayout.Button("Move Down"))
            {
                if (undoObject)
                    LandaVel.Edit.Changed(undoObject, true);
                // Walking from the end means an item moved from k to k+1 lands on an index already
                // visited, so it is never moved twice in one click.
                for (int index = ObjectList.Count - 1; index >= 0; index--)
                {
                    T i = ObjectList[index];
                    if (ListSelectionHandler.IsSelected(index))
                    {
                        if (modify == null || modify(i, EModifications.MoveDown))
                        {
                            int newIndex = ObjectList.IndexOf(i);
                            ObjectList.Remove(i);
                            ObjectList.Insert(newIndex + 1, i);
                            changed = true;
                        }

                    }
                }
            }
            GUI.enabled = MoveUpItemsSelected;
            if (GUILayout.Button("Move Up"))
            {
                if (undoObject)
                    LandaVel.Edit.Changed(undoObject, true);
                // Walking from the start mirrors Move Down: an item moved from k to k-1 lands on
                // an index already passed.
                for (int index = 0; index < ObjectList.Count; index++)
                {
                    T i = ObjectList[index];
                    if (ListSelectionHandler.IsSelected(index))
                    {
                        if (modify == null || modify(i, EModifications.MoveUp))
                        {
                            int newIndex = ObjectList.IndexOf(i);
                            ObjectList.Remove(i);
                            ObjectList.Insert(newIndex - 1, i);
                            changed = true;
                        }

                    }
                }
            }
            GUI.enabled = true;
            // Management objects are notified first, then modify receives a single ListChanged
            // with a null object.
            if (changed)
                ListChanged();
            if (changed && modify != null)
                modify(null, EModifications.ListChanged);
        }



        string _SettingsKey = null;
        public string SettingsKey
        {
            // The stored key is part of the preference names, so each list keeps its own saved
            // scroll position.
            set
            {
                _SettingsKey = value;
                // PlayerPrefs.GetFloat returns 0 for a missing key, so a new key starts scrolled
                // to the top-left.
                ScrollPosition.x = PlayerPrefs.GetFloat("GUIListHandler." + _SettingsKey + ".ScrollPosX");
                ScrollPosition.y = PlayerPrefs.GetFloat("GUIListHandler." + _SettingsKey + ".ScrollPosY");
            }
        }
        void SaveToKey()
        {
            if (_SettingsKey != null)
            {
                PlayerPrefs.SetFloat("GUIListHandler." + _SettingsKey + ".ScrollPosX", ScrollPosition.x);
                PlayerPrefs.SetFloat("GUIListHandler." + _SettingsKey + ".ScrollPosY", ScrollPosition.y);
            }
        }

        /// <summary>
        /// Membership is checked by object in SelectedList, so if the same reference appears twice
        /// in the list, both indices report as selected.
        /// </summary>
        public bool IsIndexSelected(int index)
        {
            if (ObjectList == null)
                return false;
            if (index >= ObjectList.Count)
                return false;
            return SelectedList.Contains(ObjectList[index]);

        }
        /// <summary>
        /// These are filled only during Repaint inside OnGUIList, drawn by OnGUI after the list so
        /// they cover the entries, and cleared at the end of that same Repaint.
        /// </summary>
        List<Rect> SelectionRects = new List<Rect>();
        List<Rect> ListSeperatorRects = new List<Rect>();
        List<Rect> ListSeperatorAlternateRects = new List<Rect>();
        Vector2 ScrollPosition = new Vector2(0, 0);
        public bool HighlightEveryOtherInstance = true;
        public bool HorizontalLine = true;
        public bool IsSeperatorOverlayActive = true;
        /// <summary>
        /// When both components are zero, the list is laid out without a scroll view; otherwise it
        /// sits in a scroll view of exactly this size.
        /// </summary>
        internal Vector2 Dimensions;
        internal Vector2 ScrollViewDimensions;
        /// <summary>
        /// Reset to true before each entry is drawn; an entry delegate can set it to false to keep
        /// that entry unclickable and unhighlighted.
        /// </summary>
        public bool CurrentEntrySelectable = false;
        public Rect LastRect;

        bool OnGUIList(int currentIndex)
        {
            if (currentIndex >= ObjectList.Count)
                return false;
             

            {
                CurrentEntrySelectable = true;
                DelegateListHandlerWithSelectionHandler(ObjectList[currentIndex], this);
                if (CurrentEntrySelectable)
                {
                    
                    // The invisible button covers only the last layout element the delegate drew,
                    // so the whole entry is clickable only when its controls share one group.
                    if (GUI.Button(GUILayoutUtility.GetLastRect(), string.Empty, new GUIStyle()))
                        ListSelectionHandler.Clicked(currentIndex);
                    
                    // Rects are gathered only on Repaint, the event in which they are drawn and
                    // then cleared.
                    if (ListSelectionHandler.IsSelected(currentIndex) && Event.current.type == EventType.Repaint)
                        SelectionRects.Add(GUILayoutUtility.GetLastRect());
                }



            }


            // Unselected entries are striped by parity. Indices 0, 2 and 4 go to the first list
            // and 1 and 3 to the alternate list. For 5, (5/2)*2 is 4, which is not 5, so it goes
            // to the alternate list.
            if (!ListSelectionHandler.IsSelected(currentIndex) && HighlightEveryOtherInstance && Event.current.type == EventType.Repaint)
            {
                if (currentIndex == (currentIndex / 2) * 2)
                    ListSeperatorRects.Add(GUILayoutUtility.GetLastRect());
                else
                    ListSeperatorAlternateRects.Add(GUILayoutUtility.GetLastRect());
            }
            return true;
        }

        /// <summary>
        /// Borders of half the texture's width and height leave no stretched centre, so the
        /// texture's edges scale across the rect. GUI.color tints the draw and is restored
        /// afterwards.
        /// </summary>
        void DrawRect(Rect r, Texture2D texture, Color color)
        {
            GUIStyle textStyle = new GUIStyle(GUI.skin.textField);
            textStyle.normal.background = texture;
            textStyle.border.left = texture.width / 2;
            textStyle.border.right = texture.width / 2;
            textStyle.border.top = texture.height / 2;
            textStyle.border.bottom = texture.height / 2;
            Color oldColor = GUI.color;
            GUI.color = color;
            GUI.Label(r, string.Empty, textStyle);
            GUI.color = oldColor;

            
        }

        public void OnGUI()
        {
            ListSelectionHandler.Update();
                        
            GUILayout.BeginHorizontal();
            {
                if (Dimensions.x == 0 && Dimensions.y == 0)
                    Global.OnGUIList(OnGUIList, HorizontalLine, ElementsPerLine);
                else
                {
                    ScrollViewDimensions = Dimensions;
                    // ScrollViewDimensions is the inner area left after the skin's scroll-view
                    // padding is subtracted.
                    ScrollViewDimensions.x -= GUI.skin.scrollView.padding.left + GUI.skin.scrollView.padding.right;
                    ScrollViewDimensions.y -= GUI.skin.scrollView.padding.top + GUI.skin.scrollView.padding.bottom;

                    ScrollPosition = GUILayout.BeginScrollView(ScrollPosition, GUILayout.Width(Dimensions.x), GUILayout.Height(Dimensions.y));
                    Global.OnGUIList(OnGUIList, HorizontalLine, ElementsPerLine);
                    GUILayout.EndScrollView();
                    GUI.Label(GUILayoutUtility.GetLastRect(), string.Empty, GUI.skin.toggle);
                }
            
             
            
            }
            GUILayout.EndHorizontal();
            LastRect = GUILayoutUtility.GetLastRect();
            foreach (Rect r in SelectionRects)
            {

                // A skin style named ListSelectionUnderlay takes precedence. Without it, the
                // SelectedOverlay texture is drawn in blue at 15% alpha, and if neither exists
                // nothing is drawn.
                GUIStyle style = GUI.skin.FindStyle("ListSelectionUnderlay");
           
                if (style == null && EditorResources.Primary && EditorResources.Primary.GUITexture.SelectedOverlay)
                    DrawRect(r, EditorResources.Primary.GUITexture.SelectedOverlay, new Color(0, 0, 1, 0.15f));
                else if (style != null)
                    GUI.Label(r, string.Empty, style);
            }
            if (IsSeperatorOverlayActive)
            {
                // Even rows get a white tint and odd rows a black tint, both at 5% alpha, unless
                // the skin defines matching styles.
                Texture2D seperator = EditorResources.Primary ? EditorResources.Primary.GUITexture.ListEntrySeperator : null;
                foreach (Rect r in ListSeperatorRects)
                {
          
                    GUIStyle style = GUI.skin.FindStyle("ListEntrySeperator");
                    if (style == null && seperator)
                        DrawRect(r, seperator, new Color(1, 1, 1, 0.05f));
                    else if (style != null)
                        GUI.Label(r, string.Empty, style);
               }
                foreach (Rect r in ListSeperatorAlternateRects)
                {
                    GUIStyle style = GUI.skin.FindStyle("ListEntrySeperatorAlternate");
                  
                    if (style == null && seperator)
                        DrawRect(r, seperator, new Color(0, 0, 0, 0.05f));
                    else if (style != null)
                        GUI.Label(r, string.Empty, style);
                }
            }
            // Clearing only after Repaint keeps the rects collected in this pass alive until they
            // have been drawn.
            if (Event.current.type == EventType.Repaint)
            {
                SelectionRects.Clear();
                ListSeperatorRects.Clear();
                ListSeperatorAlternateRects.Clear();
            }

        }
    }


    /// <summary>
    /// Builds a snapshot string from the object's ToString and its fields, recursing down to
    /// MaxClassDepth. Each time the snapshot differs from the previous one, the change count goes
    /// up.
    /// </summary>
    [System.Serializable]
    public class ChangeCounter
    {
        [NonSerializedAttribute]
        public object ObjectToMonitor = null;
        /// <summary>
        /// One counter per target, keyed with the target's own Equals and GetHashCode.
        /// </summary>
        static Dictionary<object, ChangeCounter> ChangeCounters = new Dictionary<object, ChangeCounter>();
        int _ChangeCount = 0;
        [NonSerializedAttribute]
        public int MaxClassDepth = 2;
        string LastString = null;
        List<object> ThingsThatHavePolledThisChange = new List<object>();
        
        // This is a pointer that can be set - if the boolean in the target is true, then ChangedCount will check for changed
        public PolledBoolean  TimeTillCheck = null;

        void AddStackToString(object o, ref string stackString, int currentDepth)
        {
            if (currentDepth > MaxClassDepth)
                return;
            
            stackString += o.ToString() + ", ";
            // Reflection returns public and non-public instance fields of the runtime type. Static
            // fields, and private fields declared in base classes, are not included.
            foreach (System.Reflection.FieldInfo info in o.GetType().GetFields(System.Reflection.BindingFlags.Default | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                object val = info.GetValue(o);
                // A null field writes "Null, " without its name.
                if (val != null)
                {
                    stackString += info.Name + "=";
                    AddStackToString(val, ref stackString, currentDepth + 1);
                }
                else
                    stackString += "Null, ";
            }

        }
        public void CheckForChange()
        {
            if (ObjectToMonitor == null)
                return;
            string totalString = string.Empty;
            AddStackToString(ObjectToMonitor, ref totalString, 0);
            // LastString starts null, so the first check always counts one change, and the first
            // ChangeCount read returns 1.
            if (LastString != totalString)
            {
                LastString = totalString;
                _ChangeCount++;
                ThingsThatHavePolledThisChange.Clear();  // After this change, all things that had previously polled need to check again
            }

        }
        public int ChangeCount
        {
            get
            {
                
                // The snapshot is rebuilt only when TimeTillCheck is unset or tests true;
                // otherwise the last count is returned without rescanning.
                if (TimeTillCheck == null || TimeTillCheck)
                    CheckForChange();
                    
                return _ChangeCount;
            }
        }

        /// <summary>
        /// Returns the registered counter or creates and registers one. A null target throws from
        /// the dictionary lookup.
        /// </summary>
        public static  ChangeCounter AssureChangeCounter(object target)
        {
            ChangeCounter cc = null;
            if (ChangeCounters.ContainsKey(target))
                cc = ChangeCounters[target];
            if (cc == null)
            {
                cc = new ChangeCounter();
                cc.ObjectToMonitor = target;
                ChangeCounters.Add(target, cc);
            }
            return cc;
        }

        public static bool IsChanged(object targetToCheckForChange, object ownerOfRequest)
        {
            return true;
        }



    }
}
