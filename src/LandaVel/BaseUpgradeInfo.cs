using UnityEngine;

namespace LandaVel
{
	[System.Serializable]
	public class BaseUpgradeInfo
	{
		public TierScaler CustomScaler;
		/// <summary>
		/// Subclasses may supply a shared scaler instead of CustomScaler.
		/// </summary>
		virtual public TierScaler CostScaler { get { return CustomScaler; } }

		/// <summary>
		/// if true, then the InitialPurchasePrice will scale as well, otherwise it will just be the upgrade cost at tier 0
		/// </summary>
		public bool ScaleInitialPrice = false;

		/// <summary>
		/// max = -1 is uncapped
		/// </summary>
		public int MaximumUpgradeTier = -1;

		/// <summary>
		/// This base has no upgrades and reports everything as free. Subclasses override the tier,
		/// the costs and the money.
		/// </summary>
		virtual public bool IsUpgradeAvailable { get { return false; } }

		virtual public int CurrentUpgradeTier
		{
			get
			{
				return 0;
			}
			set
			{
				Debug.LogError("Must override to set properly");
			}
		}

		virtual public int InitialPurchasePrice { get { return 0; } }

		virtual public int CurrentUpgradeCost { get { return 0; } }
		virtual public int UpgradeCost(int tier) { return 0; }
		virtual public int SalePrice(bool isPristine) { return 0; }

		virtual public int AvailableMoney
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		virtual public bool IsUpgradeAffordable
		{
			get
			{
				// The comparison includes equality, so money exactly equal to the cost is
				// affordable.
				return AvailableMoney >= CurrentUpgradeCost;
			}
		}
		virtual public bool IsPurchaseAffordable
		{
			get
			{
				return AvailableMoney >= InitialPurchasePrice;
			}
		}

	}
}
