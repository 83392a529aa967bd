/*
 * A purchasable adjustment: available while its UpgradeInfo is affordable, and each purchase
 * raises that UpgradeInfo's tier by one.
 */
using UnityEngine;
using LandaVel;

public class Adjustment : AdvancedMonoBehavior
{
	[System.Serializable]
	public class Instance { }

	public UpgradeInfo UpgradeInfo;

	public virtual bool IsAvailableForPurchase { get { return UpgradeInfo.IsPurchaseAffordable; } }

	public virtual void Purchase() { UpgradeInfo.CurrentUpgradeTier++; }
}
