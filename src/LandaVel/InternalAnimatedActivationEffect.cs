/*
 * Shows a prefab effect as a child of an owner while active, then winds it back before destroying
 * it. When the effect is created, its animation states whose names start with Active and
 * Normalized are played on layers 2 and 3. The Active state plays on, while the Normalized state
 * is frozen and driven by a linked AdvancedFloat through its change callbacks. Owner is the parent
 * of the effect and runs the wind-back coroutine, so it must be set before the effect is turned on
 * or off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LandaVel
{
	[Serializable]
	public class InternalAnimatedActivationEffect
	{
		// Variables

		public GameObject EffectPrefab;
		internal GameObject ActiveEffect;
		AnimationState ActiveEffectActivationState;
		AnimationState NormalizedEffectActivationState;

		[SerializeField]
		private float _Scale = 1f;
		public float Scale
		{
			get { return _Scale; }
			set
			{
				if (_Scale != value)
				{
					_Scale = value;
					ScaleChanged();
				}
			}

		}

		internal MonoBehaviour Owner;

		AdvancedFloat _NormalizedTime;
		/// <summary>
		/// Moves the change subscription from the old AdvancedFloat to the new one and pushes the
		/// new value to the animation at once.
		/// </summary>
		internal AdvancedFloat NormalizedTime
		{
			get { return _NormalizedTime; }
			set
			{
				if (_NormalizedTime!= value)
				{
					if (_NormalizedTime != null)
						_NormalizedTime.ChangedDelegates.Remove(NormalizedTimeChanged);

					_NormalizedTime = value;

					if (_NormalizedTime!=null)
						_NormalizedTime.ChangedDelegates.Add(NormalizedTimeChanged);

					NormalizedTimeChanged(_NormalizedTime);
				}
			}
		}
		void NormalizedTimeChanged(AdvancedValue value)
		{
			if ((NormalizedEffectActivationState != null) && (value != null))
				NormalizedEffectActivationState.normalizedTime = value.Normalized;
		}
		// Variables

		// Methods

		// Attributes
		public bool Active
		{
			get
			{
				return ActiveEffect;
			}
			// The getter is true while the effect object exists. Turning it off freezes the
			// activation state at its end and starts a coroutine that winds it back; the object is
			// destroyed when that finishes.
			set
			{
				if (ActiveEffect != value)
				{
					if (value)
						AssureEffect();
					else
					{
						if ((ActiveEffectActivationState != null) && (ActiveEffectActivationState.enabled))
						{
							ActiveEffectActivationState.normalizedSpeed = 0f;
							ActiveEffectActivationState.normalizedTime = 1f;
						}

						Owner.StartCoroutine(DisableEffectCoroutine());

					}
				}
			}
		}

		// Attributes

		internal IEnumerator DisableEffectCoroutine()
		{
			// Each frame takes deltaTime off the normalized time, so starting from 1 the wind-back
			// takes about one second, whatever the clip length. If there is no activation state,
			// or its speed is no longer 0, the loop ends and the effect is destroyed at once.
			while ((ActiveEffectActivationState != null)
				&& (ActiveEffectActivationState.normalizedTime > 0f)
				&& (ActiveEffectActivationState.normalizedSpeed == 0f)
				&& (ActiveEffect))
			{
				ActiveEffectActivationState.normalizedTime -= Time.deltaTime;
				yield return 1;
			}

			if (ActiveEffect)
				GameObject.Destroy(ActiveEffect);
		}

		/// <summary>
		/// Sets the local scale to the prefab's world scale multiplied by Scale; this runs when
		/// Scale changes and once right after the effect is created.
		/// </summary>
		void ScaleChanged()
		{
			// Multiplies the prefab's scale, which the effect takes when it is made, so changing
			// Scale from 1 to 2 and then 3 gives 3 times the original size.
			if (ActiveEffect)
				ActiveEffect.transform.localScale =
					AdvancedMonoBehavior.VectorMultiply(EffectPrefab.transform.lossyScale, new Vector3(Scale, Scale, Scale));

		}

		void AssureEffect()
		{
			if ((!ActiveEffect) && (EffectPrefab))
			{
				ActiveEffect = AdvancedMonoBehavior.InstantiateAsChild(Owner.gameObject, EffectPrefab);
				ActiveEffectActivationState = Global.GetStateStartingWith(ActiveEffect.animation, "Active");
				if (ActiveEffectActivationState)
				{
					ActiveEffectActivationState.layer = 2;
					ActiveEffect.animation.Play(ActiveEffectActivationState.name, AnimationPlayMode.Mix);
				}


				NormalizedEffectActivationState = Global.GetStateStartingWith(ActiveEffect.animation, "Normalized");
				if (NormalizedEffectActivationState)
				{
					NormalizedEffectActivationState.layer = 3;
					ActiveEffect.animation.Play(NormalizedEffectActivationState.name, AnimationPlayMode.Mix);
					// Speed 0 freezes this state so that only NormalizedTime moves it.
					NormalizedEffectActivationState.normalizedSpeed = 0f;
				}
				ScaleChanged();
			}
		}
	}
}
