using UnityEngine;

/// \ingroup MechWarriorEngine
/// Weapon Trigger.  Controls when a weapon should fire (or use other firing methods) based on the conditions of this trigger.
[AddComponentMenu("Sentry/Weapon Trigger")]
public class WeaponTrigger : Trigger
{
}
