using System.Collections.Generic;
using UnityEngine;

namespace LandaVel
{
	public class ListSelectionHandler<T>
	{
		protected List<T> _ObjectList;
		protected List<T> _SelectedList = new List<T>();

		int LastFrameCheck;
		/// <summary>
		/// If selectiondisabled is true, then items can't be selected, but the items will still be added to the object list
		/// </summary>
		public bool SelectionDisabled;
		bool FillObjectsUnderMouseOnPress;
		List<T> ObjectsUnderMouseOnPress = new List<T>();

		public List<T> ObjectList
		{
			get
			{
				AttemptCleanLists();
				return _ObjectList;
			}
			set
			{
				_ObjectList = value;
			}
		}
		public List<T> SelectedList
		{
			get
			{
				AttemptCleanLists();
				return _SelectedList;
			}
		}

		/// <summary>
		/// The nested null check repeats the outer one.
		/// </summary>
		public void CleanLists()
		{
			if (CleanListDelegate != null)
			{
				if (CleanListDelegate != null)
				{
					CleanListDelegate(_ObjectList);
					CleanListDelegate(_SelectedList);
				}
			}
		}
		public delegate void CleanListDelegateMethod(List<T> listToClean);
		/// <summary>
		/// This will not be called a second time for T until the LastCleanCheck is different
		/// </summary>
		public CleanListDelegateMethod CleanListDelegate;

		public static void CleanComponentList<T0>(List<T0> listToClean) where T0 : Component
		{
			Global.RemoveNullComponent(listToClean);
		}

		public enum EEvent
		{
			SelectionChanged,
			Select,
			Deselect,
			Cleared
		}

		public delegate void OnEventDelegate(EEvent e, T obj);
		public OnEventDelegate EventDelegate;

		void InternalEvent(EEvent e, T obj)
		{
			if (EventDelegate != null) { EventDelegate(e, obj); }
		}

		int LastCleanCheck;
		void AttemptCleanLists()
		{
			// Cleans the lists at most once per frame, however many times they are read.
			if (LastCleanCheck != Time.frameCount)
			{
				LastCleanCheck = Time.frameCount;
				CleanLists();
			}
		}

		/// <summary>
		/// Indexing is required to be done along with list selection.  When the outside world sets various items as selected, this handler needs to know where to put the
		/// focus box (directing alpha to compensate for higher familiarity).  
		/// </summary>
		public int FocusSelectionIndex;
		/// <summary>
		/// True when the right click was held down the previous frame.  When this is true and the mouse click was not over a selected item, then the selection should
		/// be removed as a convience.  This cannot be set until after the selections are determined and the update method is called this frame.
		/// </summary>
		public bool RightClickedLastFrame;
		/// <summary>
		/// Clicking on nothing.  If this is true and you have RequireSelection true, then the selection handler will implode, therfore the other requirement
		/// </summary>
		public bool MouseAboveNoSelectionLastFrame;
		/// <summary>
		/// Will force a selection of index 0 if there are no selections made when the outside Update method is run.
		/// </summary>
		public bool IsRequireSelection;
		/// <summary>
		/// Default = true.  Will allow multi select with left and right ally with shift and ctrl
		/// </summary>
		public bool IsMultiselectActive = true;

		internal void Update()
		{
			// Runs once per frame; the first CheckForClick call each frame triggers it.
			if (LastFrameCheck != Time.frameCount)
			{
				FillObjectsUnderMouseOnPress = false;
				if (IsRequireSelection && SelectedList.Count == 0 && ObjectList.Count > 0)
				{
					// Runs before the right-click clearing below, so with IsRequireSelection set
					// that clearing is skipped and a selection is never lost.
					SetSelected(0, true);
				}
				if (RightClickedLastFrame && MouseAboveNoSelectionLastFrame && !IsRequireSelection)
				{
					SelectedList.Clear();
					InternalEvent(EEvent.Cleared, default(T));
				}
				// Both values are recorded for the next frame; CheckForClick sets
				// MouseAboveNoSelectionLastFrame back to false when the mouse is over an item.
				RightClickedLastFrame = Global.IsKeyPressed(KeyCode.Mouse1);
				MouseAboveNoSelectionLastFrame = true;
				LastFrameCheck = Time.frameCount;
				if (Global.IsKeyPressed(KeyCode.Mouse0))
				{
					// On the press frame, records every item under the mouse, so a release only
					// counts as a click on an item that was also under the mouse at the press.
					FillObjectsUnderMouseOnPress = true;
					ObjectsUnderMouseOnPress.Clear();
				}
			}
		}

		public void CheckForClick(T o, bool isMouseAbove)
		{
			Update();
			if (isMouseAbove && SelectionDisabled == false)
			{
				if (FillObjectsUnderMouseOnPress)
				{
					ObjectsUnderMouseOnPress.Add(o);
					Debug.Log("ObjectsUnderMouseOnPress added " + o);
				}
				// Any item under the mouse marks it as not over empty space. When the button is
				// released, a click registers only for items recorded at the press.
				if (!Global.IsKeyReleased(KeyCode.Mouse0) || ObjectsUnderMouseOnPress.Contains(o))
				{
					if (Global.IsKeyReleased(KeyCode.Mouse0))
					{
						Clicked(o);
					}
					MouseAboveNoSelectionLastFrame = false;
				}
			}
		}
		public void Clicked(T o)
		{
			int index = ObjectList.IndexOf(o);
			if (index >= 0)
			{
				Clicked(index);
			}
			else
			{
				Debug.LogError(o + " is not in the object list and therefore can't be selected");
			}
		}
		public void Clicked(int currentIndex)
		{
			// Without Ctrl, or with multiselect off, each click replaces the whole selection.
			if (!Global.IsCtrlDown || !IsMultiselectActive)
			{
				SelectedList.Clear();
				InternalEvent(EEvent.Cleared, default(T));
			}
			if (Global.IsShiftDown && IsMultiselectActive)
			{
				// Shift selects the whole range from the focus to the clicked index, either way
				// round; for example, focus 5 and click 2 selects 2 to 5. The focus does not move.
				for (int n = System.Math.Min(FocusSelectionIndex, currentIndex); n <= System.Math.Max(FocusSelectionIndex, currentIndex); n++)
				{
					SetSelected(n, true);
				}
			}
			else
			{
				// Right click only deselects; a left click toggles the item.
				if (Global.IsKeyPressed(KeyCode.Mouse1))
				{
					SetSelected(currentIndex, false);
				}
				else
				{
					SetSelected(currentIndex, !IsSelected(currentIndex));
				}
				FocusSelectionIndex = currentIndex;
			}
		}
		public bool IsSelected(T o)
		{
			int index = ObjectList.IndexOf(o);
			if (index >= 0)
			{
				return IsSelected(index);
			}
			else
			{
				Debug.LogError(o + " is not in the object list and therefore can't be selected");
				return false;
			}
		}
		public bool IsSelected(int index)
		{
			// Throws if index is outside ObjectList.
			return SelectedList.Contains(ObjectList[index]);
		}
		public void SetSelected(int index, bool set)
		{
			if (IsSelected(index) != set)
			{
				if (set)
				{
					SelectedList.Add(ObjectList[index]);
					// Selecting raises Select with the item, then SelectionChanged with default(T).
					InternalEvent(EEvent.Select, ObjectList[index]);
				}
				else
				{
					SelectedList.Remove(ObjectList[index]);
					InternalEvent(EEvent.Deselect, ObjectList[index]);
				}
				InternalEvent(EEvent.SelectionChanged, default(T));
			}
		}
	}
}
