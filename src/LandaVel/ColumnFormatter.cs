/*
 * Lays out a list's entries as aligned columns with Unity's immediate-mode GUILayout. Columns are
 * registered with titles and per-item draw delegates. The header row is drawn in a measuring mode
 * that records each column's width on repaint. Later item rows reuse those recorded widths, so
 * their cells line up under the titles. GUIListHandlerDelegate adapts all this to GUIListHandler,
 * turning row indices into an empty-list message, a header row and one row per list item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LandaVel
{
    internal class ColumnFormatter<T>
    {
        // Variables
        List<Column> Columns = new List<Column>();

        /// <summary>
        /// Maximum width of every row; GUIListHandlerDelegate refreshes it from the handler's
        /// scroll view width on each call.
        /// </summary>
        internal float Width;
        bool AutoSetWidthNeeded = true;
        // Variables

        // Methods

        public ColumnFormatter()
        {
        }

        internal Column NewColumn()
        {
            Column col = new Column();
            Columns.Add(col);
            return col;
        }

        internal Column NewColumn(string title)
        {
            Column col = NewColumn();
            col.Title = title;
            return col;
        }

        internal class Column
        {
            internal delegate void OnGUI(T itemToDraw);

            /// <summary>
            /// Fixed width for the header cell; 0 leaves the header cell without a fixed-width
            /// group.
            /// </summary>
            internal float Width;
            /// <summary>
            /// Header cell width measured on the last repaint, used as this column's fixed width in
            /// item rows; it is 0 until a header has been drawn.
            /// </summary>
            internal int LastWidth;
            internal TextAnchor Alignment;
            internal string Title;
            internal OnGUI OnGUIDelegate;
            
        }

        delegate void DrawColumnItem(Column c, T item);

        /// <summary>
        /// Runs before every header draw, so any Alignment set by hand is overwritten; the last
        /// line of the loop then sets every column to MiddleLeft whatever the branches chose.
        /// </summary>
        void AutoSetWidths()
        {
            AutoSetWidthNeeded = false;
            for (int i = 0; i < Columns.Count; i++)
            {
                if (Columns.Count - 1 == i)
                {
                    Columns[i].Alignment = TextAnchor.MiddleRight;
                }
                else
                {
                    if (i == 0)
                    {
                        Columns[i].Alignment = TextAnchor.MiddleLeft;
                    }
                    else
                    {
                        Columns[i].Alignment = TextAnchor.MiddleCenter;
                    }
                }

                Columns[i].Alignment = TextAnchor.MiddleLeft;
            }
        }

        /// <summary>
        /// A null item selects measuring mode, which is used for headers: each column gets its own
        /// horizontal group with flexible space between columns, and its drawn width is stored in
        /// LastWidth on repaint. For a real item, each column is a fixed-width group of LastWidth,
        /// with the first and last cells drawn plain and the middle cells centred. Each Begin call
        /// is matched by an End: the inner fixed group opens and closes under the same condition,
        /// which is Width != 0 in measuring mode and always for items.
        /// </summary>
        void DrawColumns(DrawColumnItem d, T item)
        {
            GUILayout.BeginHorizontal(GUILayout.MaxWidth(Width));
            bool PhantomMode = (object)item == null;
            for (int i = 0; i < Columns.Count; i++)
            {
                bool LastColumn = (i == Columns.Count - 1);

                if (PhantomMode)
                {
                    GUILayout.BeginHorizontal();
                }

                if ((i > 0) && (PhantomMode))
                    GUILayout.FlexibleSpace();

                if (!PhantomMode)
                {
                    GUILayout.BeginHorizontal(GUILayout.Width(Columns[i].LastWidth));
                }
                else
                {
                    if (Columns[i].Width != 0f)
                    {
                        GUILayout.BeginHorizontal(GUILayout.Width(Columns[i].Width));
                        if ((PhantomMode) && (LastColumn))
                            GUILayout.FlexibleSpace();
                    }
                }


                if (PhantomMode)
                {
                    d(Columns[i], item);
                }
                else if ((i == 0) || (LastColumn))
                {
                    d(Columns[i], item);

                }
                else
                {
                    Global.GUILayoutCenterHorizontal(delegate
                    {
                        d(Columns[i], item);
                    });
                }

                if ((Columns[i].Width != 0f) || (!PhantomMode))
                {
                    GUILayout.EndHorizontal();
                }


                // Flexible space after every column but the last, and before every column but the
                // first, spreads the header cells across Width.
                if ((i < Columns.Count - 1) && (PhantomMode))
                    GUILayout.FlexibleSpace();

                if (PhantomMode)
                {
                    GUILayout.EndHorizontal();

                    // Layout rects are only final during Repaint, so the width is captured only
                    // then.
                    if (Event.current.type == EventType.Repaint)
                        Columns[i].LastWidth = (int)GUILayoutUtility.GetLastRect().width;
                }
            }
            GUILayout.EndHorizontal();
        }

        internal void DrawHeaders()
        {
            AutoSetWidths();
            DrawColumns(delegate(Column c, T itemToDraw)
            {
                GUIStyle style = new GUIStyle(GUI.skin.label);

                style.alignment = c.Alignment;
                GUILayout.Label(c.Title, style);
            }, default(T));
        }

        internal void DrawColumns(T item)
        {
            DrawColumns(delegate(Column c, T itemToDraw)
            {
                c.OnGUIDelegate(itemToDraw);
            }, item);
        }
        /// <summary>
        /// Throws when no column has been added.
        /// </summary>
        internal Column LastColumn
        {
            get
            {
                return Columns[Columns.Count - 1];
            }
        }

        /// <summary>
        /// Row indices are shifted by one so that index 0 is the header. Example with 3 items: 0
        /// draws the headers, 1 to 3 draw list[0] to list[2], and 4 returns false to end the rows.
        /// With an empty list, 0 shows emptyText and 1 returns false, so no header is drawn. The
        /// header and empty-text rows are marked not selectable.
        /// </summary>
        internal GUIListHandler.OnGUICreateControlForList GUIListHandlerDelegate(List<T> list, string emptyText)
        {
            return delegate(int index, GUIListHandler handler)
            {
                Width = handler.ScrollViewDimensions.x;
                if (list.Count == 0 && index == 0)
                {
                    handler.CurrentEntrySelectable = false;
                    GUILayout.Label(emptyText);
                    return true;
                }
                else
                {
                    index--;

                    if (index >= list.Count)
                        return false;
                    else if (index == -1)
                    {
                        handler.CurrentEntrySelectable = false;
                        DrawHeaders();
                        return true;
                    }
                    else
                    {
                        T item = list[index];
                        DrawColumns(item);
                        return true;
                    }
                }
            };
        }
    }
} 
