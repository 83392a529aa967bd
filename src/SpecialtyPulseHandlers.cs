using UnityEngine;
using LandaVel;
using static Trigger;

/// <summary>
/// A component meant for users to configure what sort of pulse handling
/// they'd like to take place when something pulses this specialty's tower.
/// </summary>
[AddComponentMenu("Sentinels/SpecialtyPulseHandlers")]
public class SpecialtyPulseHandlers : AdvancedMonoBehavior, IPulse
{
	public enum EHandler
	{
		None,
		GatherMoneyFromTarget,
		GatherShieldPowerFromTarget
	}

	/// <summary>
	/// Optionally use the normalized creep power value for the player's
	/// level.  If this is checked, the normalized value will be used
	/// to increase the chance of the pulse happening.
	/// </summary>
	public bool ModifyChanceByNormalizedCreepPower;
	/// <summary>
	/// Optional time to wait before going back to being dictated by the
	/// animation component again.
	/// </summary>
	public float Cooldown;
	/// <summary>
	/// Selected Handler to use when this specialty is pulsed.
	/// </summary>
	public EHandler Handler;
	/// <summary>
	/// The the overlay text stays longer than its duration is only effected by this value
	/// </summary>
	public float TextOverlayTimeMultiplier = 2;
	/// <summary>
	/// When showing a 'flying text' message of the amount of money gained from such a pulse event,
	/// this is the amount to multiply the scale of the text by
	/// </summary>
	public float TextToDisplayScale = 1f;
	public float EffectMultiplier = 1f;
	public float NormalizedEffectRadom = 0.5f;
	/// <summary>
	/// Percentage chance that this event would take place when handling pulse.
	/// </summary>
	public float PercentageChanceToActivate = 100;

	/// <summary>
	/// objects[0] is expected to be the pulsed tower's component and objects[1] the Target; pulses
	/// are ignored unless idle.
	/// </summary>
	void IPulse.Pulse(string name, params object[] objects)
	{
		if (State != EState.Waiting)
			return;

		Target target = objects[1] as Target;
		Structure wasPulsed = Structure.Get(Global.GetGameObject(objects[0] as MonoBehaviour));

		//Check for percentage chance
		Creep creep = target.Get<Creep>();
		float percentageChanceToActivate = PercentageChanceToActivate;
		if (ModifyChanceByNormalizedCreepPower)
		{
			// Example: with DamageOnEscape returning 10 and a 40% base chance, the chance becomes
			// 40 * 10 / 5 = 80%.
			float power = SentinelsLevel.Running.DamageOnEscape(creep.Size);
			percentageChanceToActivate *= power / 5;
		}
		// Chances of 100 or more always fire; below that, a random integer from 0 to 99 is
		// compared.
		if (percentageChanceToActivate < 100 && Random.Range(0, 100) > percentageChanceToActivate)
			return;

		// Moves from Waiting to Firing so further pulses are ignored until the cooldown finishes.
		State = State + 1;

		string flyText = null;
		float textScale = TextToDisplayScale;
		GameObject flyTextCreationPosition = null;
		if (name == EHandler.GatherMoneyFromTarget.ToString())
		{
			float multiply = CalculateEffect();
			// At least 1 is always awarded. Example: an effect of 0.5 on a bounty of 7 gives 3.5,
			// paid as 3.
			multiply = Mathf.Max(1, multiply * target.Get<Creep>().Bounty);
			textScale *= wasPulsed.EffectScale;
			flyText = "$" + Global.FormatForScore((int)multiply);
			SentinelsLevel.Running.IncrementMoney((int)multiply);
			flyTextCreationPosition = wasPulsed.gameObject;
		}
		if (name == EHandler.GatherShieldPowerFromTarget.ToString())
		{
			float multiply = CalculateEffect();
			// The computed amount is not used; the shield always gains exactly one point of city
			// health.
			multiply = Mathf.Max(1, multiply * target.Get<Creep>().Bounty);
			textScale *= wasPulsed.EffectScale;
			flyText = null;
			SentinelsLevel.Running.CityHealth++;
			flyTextCreationPosition = wasPulsed.gameObject;
		}

		if (flyTextCreationPosition)
		{
			GameObject fly = GameManager.Singleton.DisplayPopupText(flyTextCreationPosition.transform.position,
			                                 Color.green,
			                                 flyText,
			                                 null).Scale(Vector3.one * textScale);
			// Slowing every animation clip by the multiplier keeps the text on screen longer; 2
			// doubles its time.
			foreach (AnimationState state in fly.animation)
				state.normalizedSpeed /= TextOverlayTimeMultiplier;
		}
		// Enters Cooldown; AdvanceState wraps back to Waiting after Cooldown seconds.
		State = State + 1;
		Invoke("AdvanceState", Cooldown);
	}

	string EffectDescriptionAsPercentage
	{
		get
		{
			if (NormalizedEffectRadom > 0)
			{				
				// Example: multiplier 1 with random 0.5 reads "50% to 100%", matching the
				// CalculateEffect range.
				string eff = ((int)(EffectMultiplier * ((1f - NormalizedEffectRadom)) * 100f)).ToString();
				eff += "% to " + ((int)(EffectMultiplier * 100f)).ToString() + "%";
				return eff;
			}
			else
			{
				return ((int)(EffectMultiplier * 100f)).ToString() + "%";
			}

		}
	}

	float CalculateEffect()
	{
		// Picks a value between EffectMultiplier reduced by the random fraction and the full
		// EffectMultiplier.
		return Random.RandomRange(EffectMultiplier * (1f - NormalizedEffectRadom), EffectMultiplier);
	}

	internal enum EState
	{
		Waiting,
		Firing,
		Cooldown
	}

	internal EState State
	{
		get { return _State; }
		set
		{
			if (value != _State)
			{
				_State = value;
				// Stepping past Cooldown wraps to Waiting, which closes the Waiting, Firing,
				// Cooldown cycle.
				if (_State > EState.Cooldown)
					_State = EState.Waiting;

				// Plays the animation whose name starts with the new state's name on every change.
				Global.PlayWithPrefix(animation, State.ToString());
			}
		}
	}
	EState _State;

	void AdvanceState()
	{
		State = State + 1;
	}

    public void OnGUIForPurchaseEvent()
    {
        // Adding a string to null yields just that string, so starting from null is fine here.
        string description = null;
        if (PercentageChanceToActivate < 100)
            description += "This has a " + PercentageChanceToActivate + "% chance to _Effect_.";
        else
            description += "This will _Effect_.";
        if (Cooldown > 0)
            description += "  This effect can only occur every " + Cooldown + " seconds.";

        if (ModifyChanceByNormalizedCreepPower)
            description += "  The chance is increased for tougher enemies.";

        switch (Handler)
        {
            case EHandler.GatherMoneyFromTarget:
                // The placeholder is replaced only for known handlers; None leaves "_Effect_" in
                // the text.
                description = description.Replace("_Effect_", " instantly gain " 
				                                  + EffectDescriptionAsPercentage + " of the target's bounty");
				break;
			case EHandler.GatherShieldPowerFromTarget:
				description = description.Replace("_Effect_", " instantly gain shield power");
                break;
        }
        BaseGameManager.GUILayoutLabelByGUICast(description, "SmallDescription");
    }
}
