using System;
using LandaVel;
using UnityEngine;

/// <summary>
/// Upgrade options for structures.
/// </summary>
[System.Serializable]
public class UpgradeInfo : BaseUpgradeInfo
{
    /// <summary>
    /// The tier scaling value to use for calculating upgrade costs.
    /// </summary>
    public EScaler CostScalerType;

    /// <summary>
    /// Indicates which tier we are at, starting at 0.
    /// </summary>
    [SerializeField]
    private int _CurrentUpgradeTier = 0;

    /// <summary>
    /// The sentinels wave latest time that we changed CurrentUpgradeTier.
    /// </summary>
    internal int LastWaveCurrentUpgradeTierChanged = -1;

    /// <summary>
    /// How much does the first LabWorks upgrade cost? (Min 1)
    /// </summary>
    public int BaseUpgradeCost = 100;

    /// <summary>
    /// Base cost of the LabWorks.
    /// </summary>
    [SerializeField]
    private int _InitialPurchasePrice = 50;
    
    /// <summary>
    /// Costs will increase based on this scaler.
    /// </summary>
    public override TierScaler CostScaler
    {
        get
        {
            // Only SentryCost and CreepPower read the shared GameManager scalers; Custom uses the
            // per-structure CustomScaler.
            switch (CostScalerType)
            {
                case EScaler.SentryCost:
                    return GameManager.Singleton.SentryCostTierScaler;
                case EScaler.CreepPower:
                    return GameManager.Singleton.CreepPowerScaler;
                case EScaler.Custom:
                    return CustomScaler;
            }

            // Any other scaler type yields null, so the prices built on CostScaler would then
            // throw.
            return null;
        }
    }

    /// <summary>
    /// Can the structure be upgraded again via money?
    /// </summary>
    public override bool IsUpgradeAvailable
    {
        get
        {
            // If we have infinite upgrades turned on (negative value), just return true.
            if (MaximumUpgradeTier < 0)
                return true;
            else
                return (CurrentUpgradeTier < MaximumUpgradeTier);
        }
    }

    /// <summary>
    /// Indicates which tier we are at, starting at 0.
    /// </summary>
    public override int CurrentUpgradeTier
    {
        get { return _CurrentUpgradeTier; }
        set
        {
            if (_CurrentUpgradeTier != value)
            {
                _CurrentUpgradeTier = value;
                // The wave is stamped only when the tier really changes, so assigning the same
                // tier keeps the older wave.
                LastWaveCurrentUpgradeTierChanged = SentinelsLevel.Running.CurrentWave;
            }
        }
    }

    /// <summary>
    /// The base cost of the labworks.
    /// </summary>
    public override int InitialPurchasePrice
    {
        get 
        { 
            // The stored base price is returned untouched unless ScaleInitialPrice is set.
            int result = _InitialPurchasePrice;
            if (ScaleInitialPrice)
                result = (int)CostScaler.Get(result, CurrentUpgradeTier);
            return result;
        }
    }

    /// <summary>
    /// How much will the next upgrade cost.
    /// </summary>
    public override int CurrentUpgradeCost
    {
        // Once the tier cap is reached the next upgrade is priced at 0 rather than at the next
        // tier's cost.
        get { return IsUpgradeAvailable ? UpgradeCost(CurrentUpgradeTier) : 0; }
    }

    /// <summary>
    /// How much would the tier cost?
    /// </summary>
    /// <param name="tier">The tier to price.</param>
    /// <returns>The cost of the tier.</returns>
    public override int UpgradeCost(int tier)
    {
        // The tier is passed straight to the scaler, so tier 0 prices the first upgrade from
        // BaseUpgradeCost.
        int result = (int)CostScaler.Get(BaseUpgradeCost, tier);
        result = Global.Beautify(result, 1f);
        return result;
    }

    /// <summary>
    /// How much you get if you sell it on this wave?
    /// </summary>
    /// <param name="isPristine">Is it an upgraded object?</param>
    /// <returns>The sale price.</returns>
    public override int SalePrice(bool isPristine)
    {
        // The refund is everything paid: the initial price plus each tier bought, 0 up to
        // CurrentUpgradeTier - 1. With a tier of 2 that is the initial price plus UpgradeCost(0)
        // plus UpgradeCost(1). isPristine does not change the result.
        int totalPrice = InitialPurchasePrice;
        for (int i = 0; i < CurrentUpgradeTier; i++)
            totalPrice += UpgradeCost(i);

        return totalPrice;
    }

    /// <summary>
    /// How much money do you currently have?
    /// </summary>
    public override int AvailableMoney
    {
        // Money lives on the running level, so reading or writing it needs a running level.
        get { return SentinelsLevel.Running.PlayerMoney; }
        set { SentinelsLevel.Running.PlayerMoney = value; }
    }

    /// <summary>
    /// Type of scaling for the upgrades.
    /// </summary>
    public enum EScaler
    {
        /// <summary>
        /// Initial money * some math.
        /// </summary>
        SentryCost,

        /// <summary>
        /// Uses the creep power scaler.
        /// </summary>
        CreepPower,

        /// <summary>
        /// Custom scaler.
        /// </summary>
        Custom = 1000,
    }
}
