/*
 * Maps a phase value onto a GameObject's local position. The smooth mover eases an offset out and
 * back over one cycle, and applies it either by adding to the local position or by replacing it.
 */
using UnityEngine;
namespace LandaVel
{
	abstract internal class PhaseHandlerDelegate
	{
		public abstract void SetPhase(float phase);
	}
	abstract internal class PhaseHandlerGameObjectMover : PhaseHandlerDelegate
	{
		public GameObject GameObjectToMove;
		public Vector3 StartingPosition;
		public GameObject GameObjectToMoveTo;
		public enum EBlendType
		{
			LocalAdditive,
			LocalAbsolute
		};
		public EBlendType BlendType = EBlendType.LocalAdditive;
		private Vector3 _EndingPosition;
		public virtual Vector3 EndingPosition
		{
			get
			{
				if (GameObjectToMoveTo != null)
					return GameObjectToMoveTo.transform.position;
				else
					return _EndingPosition;
			}
			set
			{
				_EndingPosition = value;
			}
		}
		internal void SetOffset( Vector3 offset)
		{

			// Additive mode adds on every call, so repeated SetPhase calls accumulate rather than
			// return to the start.
			if (BlendType == EBlendType.LocalAbsolute)
				GameObjectToMove.transform.localPosition=offset;
			else
				GameObjectToMove.transform.localPosition+=offset;
		}
	}


	internal class PhaseHandlerSmoothMoveToAndBack : PhaseHandlerGameObjectMover
	{
		public Vector3 Offset;
		public override void SetPhase(float phase)
		{
			Vector3 TempOffset = Offset;

			// Phase 0 to 0.5 eases from no offset to the full Offset, and 0.5 to 1 eases back; a
			// phase of 0.25 or 0.75 gives a SmoothStep of 0.5, which is half the Offset.
			if (phase < .5f)
			{
				TempOffset *= Mathf.SmoothStep(0f, 1f, phase * 2f);
			}
			else
			{
				TempOffset *= Mathf.SmoothStep(1f, 0f, (phase - .5f) * 2f);
			}
			SetOffset(TempOffset);
		}

	}
}
