/*
 * Runs a scrollable, selectable list inside a popup window. A delegate supplied by the caller
 * draws each entry by index and returns false past the end. OnGUIList wraps each of those calls
 * with selection highlighting and click capture. Scroll position and selected index are read from
 * PlayerPrefs when SettingsKey is assigned, and written back when the popup completes.
 */
using UnityEngine;
using System;

namespace LandaVel
{
	public class GUIListHandler
	{
		internal delegate bool OnGUICreateControlForList(int currentIndex, GUIListHandler handler);
		internal delegate void OnComplete(GUIListHandler handler);
		internal OnGUICreateControlForList DelegateListHandler;
		internal int ElementsPerLine;
		internal object UserContext;
		internal OnComplete DelegateOnComplete;
		internal bool HorizontalLine = true;
		internal bool CurrentEntrySelectable;
		internal int SelectedIndex = -1;
		private string _SettingsKey;
		private Vector2 ScrollPosition = new Vector2(0, 0);
		private Rect SelectionRect;

		internal Vector2 Dimensions, ScrollViewDimensions;

		//
		// Attribytes
		//
		UIPopupWindow _PopupWindow;
		/// <summary>
		/// The getter creates an Ok popup on first use, and both the getter and the setter hook the
		/// popup's body drawing and completion to this handler. Replacing a popup destroys the old
		/// one's GameObject. Assigning null makes the getter call inside SetPopupDefaultValues
		/// create a fresh popup at once.
		/// </summary>
		internal UIPopupWindow PopupWindow
		{
			get
			{
				if (!_PopupWindow)
				{
					_PopupWindow = UIPopupWindow.NewPopupWindow(UIPopupWindow.EBaseType.Ok);
					SetPopupDefaultValues();
				}
				return _PopupWindow;
			}
			set
			{
				if (_PopupWindow != value)
				{
					if (_PopupWindow)
						UnityEngine.Object.Destroy(_PopupWindow.gameObject);
					_PopupWindow = value;
					SetPopupDefaultValues();
				}
			}
		}
		internal string SettingsKey
		{
			set
			{
				_SettingsKey = value;
				// The settings key is part of each preference name, so each list keeps its own
				// scroll position and selection.
				ScrollPosition.x = PlayerPrefs.GetFloat("GUIListHandler." + _SettingsKey + ".ScrollPosX");
				ScrollPosition.y = PlayerPrefs.GetFloat("GUIListHandler." + _SettingsKey + ".ScrollPosY");
                // Missing preferences read as 0, so a new key starts scrolled to the top with
                // index 0 selected, not -1.
                SelectedIndex = PlayerPrefs.GetInt("GUIListHandler." + _SettingsKey + ".SelectedIndex");
			}
		}
		private void SaveToKey()
		{
			if (_SettingsKey != null)
			{
				PlayerPrefs.SetFloat("GUIListHandler." + _SettingsKey + ".ScrollPosX", ScrollPosition.x);
				PlayerPrefs.SetFloat("GUIListHandler." + _SettingsKey + ".ScrollPosY", ScrollPosition.y);
				PlayerPrefs.SetInt("GUIListHandler." + _SettingsKey + ".SelectedIndex", SelectedIndex);
			}
			

		}

		//
		// Methods
		//
		internal GUIListHandler()
		{
		}

		/// <summary>
		/// The underlay is drawn before the entry, at the rect saved on an earlier repaint, so the
		/// highlight sits beneath the content. CurrentEntrySelectable is reset to true before each
		/// entry so the delegate can opt out for headers or messages. For selectable entries, an
		/// invisible button over the entry's last rect records clicks.
		/// </summary>
		private bool OnGUIList(int currentIndex)
		{

			if (SelectedIndex == currentIndex)
				GUI.Label(SelectionRect, string.Empty, GUI.skin.GetStyle("ListSelectionUnderlay"));

			CurrentEntrySelectable = true;

			bool ret = DelegateListHandler(currentIndex, this);

			if (ret && CurrentEntrySelectable)
			{
				if (GUI.Button(GUILayoutUtility.GetLastRect(), "", new GUIStyle()))
				{
					SelectedIndex = currentIndex; 
                }

				if ((SelectedIndex == currentIndex) && (Event.current.type == EventType.Repaint))
				{
					SelectionRect = GUILayoutUtility.GetLastRect();
				}
			}

			return ret;
		}
		internal void OnGUIPopupWindowBody(UIPopupWindow window)
		{
			Global.GUILayoutCenterHorizontal(delegate
			{
				// The content area is the popup dimensions minus the scroll view's padding; at 400
				// wide with 4 pixels on each side, the width is 392. ColumnFormatter reads this
				// width as its row width.
				ScrollViewDimensions = Dimensions;
				ScrollViewDimensions.x-= GUI.skin.scrollView.padding.left + GUI.skin.scrollView.padding.right;
				ScrollViewDimensions.y-= GUI.skin.scrollView.padding.top + GUI.skin.scrollView.padding.bottom;

				ScrollPosition = GUILayout.BeginScrollView(ScrollPosition
					, GUILayout.Width(Dimensions.x),
					GUILayout.Height(Dimensions.y));


				Global.OnGUIList(OnGUIList, HorizontalLine,ElementsPerLine);
				GUILayout.EndScrollView();


				GUI.Label(GUILayoutUtility.GetLastRect(), "", GUI.skin.toggle);
			});
		}
		private void PopupOnComplete(UIPopupWindow w)
		{

			// Saving happens only here, so scroll and selection persist only when the popup
			// completes and a key has been set.
			SaveToKey();

			if (DelegateOnComplete != null)
				DelegateOnComplete(this);
		}
		private void SetPopupDefaultValues()
		{
			PopupWindow.DelegateOnGUIForBody = OnGUIPopupWindowBody;
			PopupWindow.OnCompleteDelegate = PopupOnComplete;
		}
	}   
}
