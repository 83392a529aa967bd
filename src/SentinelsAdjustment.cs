/*
 * Runs one of three effects on the running level when the player buys this adjustment, and hides
 * the offer until enough waves have passed. Purchase takes the initial price from UpgradeInfo's
 * money, runs the base purchase, then hands UpgradeInfo to the instance's Apply, which acts on the
 * effect picked by Type. IsAvailableForPurchase adds a wave check in front of the base rule. The
 * tooltip draws the price, coloured by whether it is affordable. All effects change
 * SentinelsLevel.Running, so a level must be running when Purchase is called.
 */
using UnityEngine;
using System;
using LandaVel;

/// <summary>
/// Extended specialization of the Adjustment mechanism to allow pre-built
/// rules in LevelInfo frameworks.
/// </summary>
[AddComponentMenu("Sentinels/Sentinels Adjustment")]
public class SentinelsAdjustment : Adjustment
{
	[Serializable]
	public class SentinelsAdjustmentInstance : Adjustment.Instance
	{
		public EType Type;
		public enum EType
		{
			ShieldRecharge,
			CreepBait,
			AmmoResupply
		}
		internal void Apply(UpgradeInfo upgradeInfo)
		{
			switch (Type)
			{
				case EType.CreepBait:
					// The score multiplier doubles with each tier: tier 0 gives 1, tier 2 gives 4.
					// The creep power multiplier grows by half of each step above 1, so tier 2
					// gives 1 + 3 * 0.5 = 2.5. The bounty multiplier is multiplied rather than
					// set, so each purchase adds another 10% on top of the last.
					int score = (int)Math.Pow(2, upgradeInfo.CurrentUpgradeTier);
					SentinelsLevel.Running.ScoreMultiplier = score;
					SentinelsLevel.Running.CreepPowerMultiplierFromBait = 1f + (score - 1) * 0.5f;
					SentinelsLevel.Running.BountyMultiplier *= 1.1f;
					Debug.Log("Modified ScoreMultiplier to " + SentinelsLevel.Running.ScoreMultiplier + ", power multiplier=" + 
					          SentinelsLevel.Running.CreepPowerMultiplierFromBait + ", current tier " + upgradeInfo.CurrentUpgradeTier);
					break;
				case EType.AmmoResupply:
					foreach (Commander com in SentinelsLevel.Running.Commanders)
					{
						// Each commander is refilled by its own ammo maximum.
						com.ResupplyAmmo(com.Ammo.ValueMax);
					}
					break;
				case EType.ShieldRecharge:
					// City health is set straight to 100, not increased.
					SentinelsLevel.Running.CityHealth = 100;
					break;
			}
		}
	}

	/// <summary>
	/// Number of waves that need to pass before this upgrade can be offered to the player again
	/// </summary>
	public int WaveCooldown;

	public SentinelsAdjustmentInstance Instance = new SentinelsAdjustmentInstance();


    public override void Purchase()
    {
        UpgradeInfo.AvailableMoney -= UpgradeInfo.InitialPurchasePrice;
        base.Purchase();
        Debug.Log(ToString() + " purchased");

        // Apply runs after base.Purchase, so CreepBait reads the tier UpgradeInfo holds once the
        // base purchase has finished.
        this.Instance.Apply(UpgradeInfo);
    }

    public void OnGUIObjectInfoTooltip()
    {
        GUILayout.BeginHorizontal();
        Global.GUIColorize(BaseGameManager.ColorOfGUICast("Number"), delegate
        {
            GUILayout.Label("Price:", Global.Sized(GameManager.FontSizeNormal, GUI.skin.label));
        });
		Global.GUIColorize((UpgradeInfo.IsPurchaseAffordable ? BaseGameManager.ColorOfGUICast("UpgradeNumber") : BaseGameManager.ColorOfGUICast("UpgradeUnaffordable")), delegate
        {
            GUILayout.Label(" $" + Global.FormatForScore(UpgradeInfo.InitialPurchasePrice), Global.Sized(GameManager.FontSizeNormal, GUI.skin.label));
        });
        GUILayout.EndHorizontal();
        if (WaveCooldown > 0)
        {
            Global.GUIColorize(BaseGameManager.ColorOfGUICast("Description"), delegate
            {
                GUILayout.Label("Limit " + WaveCooldown + " per Wave", Global.Sized(GameManager.FontSizeSmall, GUI.skin.label));
            });
        }
    }

	public override bool IsAvailableForPurchase
	{
		get 
		{
			// With WaveCooldown 3 and a tier change in wave 5, waves 5, 6 and 7 give differences
			// of 0, 1 and 2 and are blocked. Wave 8 falls back to the base rule. A cooldown of
			// zero or less skips this check.
			if (WaveCooldown > 0 && SentinelsLevel.Running.CurrentWave - UpgradeInfo.LastWaveCurrentUpgradeTierChanged < WaveCooldown)
				return false;
			return base.IsAvailableForPurchase;
		}
	}
}
