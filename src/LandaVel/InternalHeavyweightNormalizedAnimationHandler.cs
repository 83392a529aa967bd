/*
 * Shows an effect prefab under Owner while Active is true and drives one of its animations from an
 * AdvancedFloat. Turning Active on instantiates the prefab and plays its state whose name starts
 * with "Active" on layer 2. It also holds a "Normalized" state at speed 0 on layer 3, whose time
 * then follows NormalizedTime through a change delegate. Turning Active off freezes the Active
 * state at its end, and a coroutine on Owner plays it backwards before destroying the instance, so
 * Owner must be set before Active changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LandaVel
{
	[System.Serializable]
	public class InternalHeavyweightNormalizedAnimationHandler
	{
		public GameObject EffectPrefab;
		internal GameObject ActiveEffect;
		AnimationState ActiveEffectActivationState;
		AnimationState NormalizedEffectActivationState;
		internal MonoBehaviour Owner;
		public float Scale = 1f;

		AdvancedFloat _NormalizedTime;

		internal AdvancedFloat NormalizedTime
		{
			get
			{
				return _NormalizedTime;
			}
			set
			{
				// Swapping sources moves the change subscription from the old AdvancedFloat to the
				// new one and pushes the new value at once; assigning the same instance does
				// nothing.
				if (_NormalizedTime != value)
				{
					if (_NormalizedTime != null) { _NormalizedTime.ChangedDelegates.Remove(NormalizedTimeChanged); }
					_NormalizedTime = value;
					if (_NormalizedTime != null) { _NormalizedTime.ChangedDelegates.Add(NormalizedTimeChanged); }
					NormalizedTimeChanged(_NormalizedTime);
				}
			}
		}

		void NormalizedTimeChanged(AdvancedValue value)
		{
			if (NormalizedEffectActivationState != null && value != null) { NormalizedEffectActivationState.normalizedTime = value.Normalized; }
		}

		public bool Active
		{
			get
			{
				return ActiveEffect;
			}
			set
			{
				// Acts only on a real change: true with no effect creates one, and false with an
				// effect fades it out; e.g. setting true while a fade-out is still running finds
				// the effect present and does nothing.
				if ((!(ActiveEffect)) == value)
				{
					if (value)
					{
						AssureEffect();
					}
					else
					{
						if (ActiveEffectActivationState != null && ActiveEffectActivationState.enabled)
						{
							ActiveEffectActivationState.normalizedSpeed = 0;
							ActiveEffectActivationState.normalizedTime = 1;
						}
						Owner.StartCoroutine(DisableEffectCoroutine());
					}
				}
			}
		}

		internal IEnumerator DisableEffectCoroutine()
		{
			while (ActiveEffectActivationState != null && ActiveEffectActivationState.normalizedTime > 0f && ActiveEffectActivationState.normalizedSpeed == 0f && ActiveEffect)
			{
				// normalizedTime falls by one per second of frame time, so a full rewind from 1
				// takes about a second whatever the clip length; the loop also ends if the speed
				// is moved away from 0.
				ActiveEffectActivationState.normalizedTime -= Time.deltaTime;
				yield return 1;
			}
			if (ActiveEffect)
			{
				GameObject.Destroy(ActiveEffect);
			}
		}

		void AssureEffect()
		{
			if (!(ActiveEffect))
			{
				ActiveEffect = AdvancedMonoBehavior.InstantiateAsChild(Owner.gameObject, EffectPrefab);
				ActiveEffectActivationState = Global.GetStateStartingWith(ActiveEffect.animation, "Active");
				if (ActiveEffectActivationState)
				{
					ActiveEffectActivationState.layer = 2;
					ActiveEffect.animation.Play(ActiveEffectActivationState.name, AnimationPlayMode.Mix);
				}
				// The current NormalizedTime value is not applied here; the Normalized state takes
				// it on the next change notification.
				NormalizedEffectActivationState = Global.GetStateStartingWith(ActiveEffect.animation, "Normalized");
				if (NormalizedEffectActivationState)
				{
					NormalizedEffectActivationState.layer = 3;
					ActiveEffect.animation.Play(NormalizedEffectActivationState.name, AnimationPlayMode.Mix);
					NormalizedEffectActivationState.normalizedSpeed = 0f;
				}
				ActiveEffect.transform.localScale = AdvancedMonoBehavior.VectorMultiply(ActiveEffect.transform.localScale, new Vector3(Scale, Scale, Scale));
			}
		}
	}
}
