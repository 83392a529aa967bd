/*
 * Tracks press, drag, drop and cancel for one mouse button, with shared instances for the left and
 * right buttons. Update runs its work once per frame however many callers invoke it. It records
 * where the button went down and messages each registered drag source every frame, and again on
 * release or when the cancel button is pressed. The query properties compare the mouse position
 * with the recorded press point, so Update must run in the frame of the press for them to measure
 * from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandaVel
{
	public class DragDrop
	{
		//
		// Attributes
		//

        public static DragDrop Right = new DragDrop(1);
        public static DragDrop Left = new DragDrop(0);


		private Vector3 ClickMousePosition;
		internal int ButtonIndex;
		internal int CancelButtonIndex = -1;
		internal float DefaultDragThreshold = 15f;
		int LastFrameUpdate;
		/// <summary>
		/// Components messaged during a drag; callers add to it, and it is emptied on release or
		/// cancel.
		/// </summary>
		internal List<Component> DragSourceObjects = new List<Component>();

		//
		// Methods
		//
		public DragDrop(int buttonIndex)
		{
			ButtonIndex = buttonIndex;
			// The left button can be cancelled by the right one; other buttons have no cancel
			// button.
			if (buttonIndex == 0)
				CancelButtonIndex = 1;
		}
		public void Update()
		{
			if (LastFrameUpdate == Time.frameCount)
				return;

			LastFrameUpdate = Time.frameCount;
			if (Input.GetMouseButtonDown(ButtonIndex))
				ClickMousePosition = Input.mousePosition;

			foreach(Component c in DragSourceObjects)
				c.SendMessage("OnDragDropDragging", this, SendMessageOptions.DontRequireReceiver);

			// Release is handled before cancel and clears the list, so if both happen in one frame
			// only the release message is sent. Unlike the dragging message, this message and the
			// cancel message require a receiver.
			if (Input.GetMouseButtonUp(ButtonIndex))
			{
				foreach (Component c in DragSourceObjects)
					c.SendMessage("OnDragDropReleased", this, SendMessageOptions.RequireReceiver);
				DragSourceObjects.Clear();
			}

			if ((CancelButtonIndex >= 0) && (Input.GetMouseButtonDown(CancelButtonIndex)))
			{
				foreach (Component c in DragSourceObjects)
					c.SendMessage("OnDragDropCancelled", this, SendMessageOptions.RequireReceiver);
				DragSourceObjects.Clear();
			}

		}
		public bool Clicked { get { return Input.GetMouseButtonDown(ButtonIndex); } }

		/// <summary>
		/// Only a distance strictly below the threshold counts as within: with 15, a move of 10
		/// pixels is within and a move of 15 is not.
		/// </summary>
		public bool IsWithinThreshold(float pixelThreshold)
		{
			if ((Input.mousePosition - ClickMousePosition).magnitude < pixelThreshold)
				return true;
			else
				return false;
		}
		public bool IsDragging(float pixelThreshold)
		{
			if (Input.GetMouseButton(ButtonIndex))
				return !IsWithinThreshold(pixelThreshold);
			else
				return false;
		}
		public bool Dragging
		{
			get
			{
				return IsDragging(DefaultDragThreshold);
			}
		}
		public bool IsDropped(float pixelThreshold)
		{
			if (Input.GetMouseButtonUp(ButtonIndex))
				return !IsWithinThreshold(pixelThreshold);
			else
				return false;
		}
		public bool Dropped
		{
			get
			{
				return IsDropped(DefaultDragThreshold);
			}
		}

	}
}
