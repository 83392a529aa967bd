/*
 * Holds one set of damage numbers, used both for what a weapon deals and for what a unit has
 * taken. Each category is a MinMax range that points back to its owning model for display
 * settings. When a model receives damage through AddToThisAsDamage, each Minimum becomes a running
 * total while Maximum is left alone, and CumulativeDamage sums the impact, piercing and
 * uncategorized totals. Scaling, copying and tooltip drawing each walk the five categories in
 * turn.
 */
using System;
using UnityEngine;
using LandaVel;

[Serializable]
public class DamageModel 
{
    [Serializable]
    public class MinMax
    {
        /// <summary>
        /// Read only for DisplayNumbersAsPercentage when drawing tooltips.
        /// </summary>
        internal DamageModel Model;

        public float Minimum;
        public float Maximum;

        /// <summary>
        /// Keeps the source's owner; Copy re-points it to the new model.
        /// </summary>
        public MinMax(MinMax m)
        {
            Minimum = m.Minimum;
            Maximum = m.Maximum;
            Model = m.Model;
        }
        public MinMax(DamageModel m)
        {
            Minimum = 0;
            Maximum = 0;
            Model = m;
        }

        /// <summary>
        /// Rolls uniformly between the bounds when Maximum is larger; otherwise it returns Minimum.
        /// For example, 8..3 always yields 8.
        /// </summary>
        public float AsOutput
        {
            get
            {
                if (Maximum > Minimum)
                {
                    return UnityEngine.Random.Range(Minimum, Maximum);
                }
                else
                {
                    return this.Minimum;
                }

            }
        }

        public float Average
        {
            get
            {
                return (Minimum + Maximum) * 0.5f;
            }
        }

        public float AsNormalized
        {
            get
            {
                return Minimum / Maximum;
            }
        }

        /// <summary>
        /// Values above 20 are truncated to an integer and passed to Global.Beautify, while smaller
        /// values keep their fractions. For example, 3 × 2 stays 6.0, but 15 × 2 = 30 is
        /// beautified.
        /// </summary>
        public void ApplyScale(float value)
        {
            Minimum *= value;
            Maximum *= value;
            if (Minimum > 20)
            {
                Minimum = Global.Beautify((int)Minimum, 4f);
            }
            if (Maximum > 20)
            {
                Maximum = Global.Beautify((int)Maximum, 4f);
            }
        }


        private void OnGUIForTooltip(string name, MinMax upgradeDest, bool main)
        {

            // Categories that are zero on both ends are left out of the tooltip.
            if (Minimum == 0 && Maximum == 0)
            {
                return;
            }

            if (main)
            {
                GUILayout.BeginHorizontal(GUILayout.ExpandWidth(false));

            }

            string percent = null;

            float min = Minimum;
            float max = Maximum;
            if (Model.DisplayNumbersAsPercentage)
            {
                // Fractions become whole percentages; for example, 0.255 shows as 25.
                min *= 100;
                max *= 100;
                percent = "%";
            }
            BaseGameManager.OnGUINumberAndDescription(
                name,
                (int)(min),
                (int)(max),
                GameManager.FontSizeNormal, percent);

            // The next-level values are shown only if they differ.
            if (upgradeDest.Minimum != Minimum || upgradeDest.Maximum != Maximum)
            {
                Global.GUIColorize(Color.white * 1.35f, () =>
                    {
                        // The recursive call compares upgradeDest with itself, so it draws one
                        // value and stops. Passing false keeps it inside the current horizontal
                        // group.
                        upgradeDest.OnGUIForTooltip(", Next Level", upgradeDest, false);
                    });

            }

            if (main)
            {
                GUILayout.EndHorizontal();
            }
        }

        public void OnGUIForTooltip(string name, MinMax upgradeDest)
        {
            OnGUIForTooltip(name, upgradeDest, true);
        }
    }
    public MinMax Impact;
    public MinMax Piercing;
    public MinMax Stun;
    public MinMax Uncategorized;
    public MinMax Temperature;
    /// <summary>
    /// When set, Temperature is added negatively to the receiving model, which makes it cold.
    /// </summary>
    public bool ReverseTemperature;

    public DamageModel()
    {
        Impact = new MinMax(this);
        Piercing = new MinMax(this);
        Uncategorized = new MinMax(this);
        Stun = new MinMax(this);
        Temperature = new MinMax(this);

        MaximumCumulativeDamage = 0;
        DisplayNumbersAsPercentage = false;
    }

    internal bool DisplayNumbersAsPercentage;

    /// <summary>
    /// The damage capacity; CumulativeDamage reaching it means no health left.
    /// </summary>
    public float MaximumCumulativeDamage;

    /// <summary>
    /// Stun and temperature are tracked separately and do not count toward health.
    /// </summary>
    public float CumulativeDamage
    {
        get
        {
            return Impact.Minimum + Piercing.Minimum + Uncategorized.Minimum;
        }
    }

    public float AverageDamage
    {
        get
        {
            return Impact.Average + Piercing.Average + Uncategorized.Average;
        }
    }

    public float NormalizedMaximumCumulativeDamage
    {
        get
        {
            return CumulativeDamage / MaximumCumulativeDamage;
        }
    }


    /// <summary>
    /// Each category's Minimum accumulates a random roll from the source range. For example, a
    /// source Impact of 4..6 at scale 2 adds between 8 and 12.
    /// </summary>
    public void AddToThisAsDamage(DamageModel v, float scale)
    {
        Impact.Minimum += v.Impact.AsOutput * scale;
        Piercing.Minimum += v.Piercing.AsOutput * scale;
        Uncategorized.Minimum += v.Uncategorized.AsOutput * scale;
        Stun.Minimum += v.Stun.AsOutput * scale;
        Temperature.Minimum += v.Temperature.AsOutput * scale * (v.ReverseTemperature ? -1 : 1);
    }

    /// <summary>
    /// MaximumCumulativeDamage is scaled exactly and is never beautified.
    /// </summary>
    public void ApplyScale(float value)
    {
        Impact.ApplyScale(value);
        Piercing.ApplyScale(value);
        Uncategorized.ApplyScale(value);
        Stun.ApplyScale(value);
        Temperature.ApplyScale(value);
        MaximumCumulativeDamage *= value;
    }

    public void Copy(DamageModel m)
    {
        // These are fresh MinMax copies that belong to this model.
        // DisplayNumbersAsPercentage is not copied.
        Impact = new MinMax(m.Impact);
        Piercing = new MinMax(m.Piercing);
        Uncategorized = new MinMax(m.Uncategorized);
        Stun = new MinMax(m.Stun);
        Temperature = new MinMax(m.Temperature);
        Impact.Model = Piercing.Model = Uncategorized.Model = Stun.Model = Temperature.Model = this;
        ReverseTemperature = m.ReverseTemperature;

        MaximumCumulativeDamage = m.MaximumCumulativeDamage;
    }

    /// <summary>
    /// The labels follow the category; the temperature label reads Cold or Heat depending on
    /// ReverseTemperature.
    /// </summary>
    public void OnGUIForTooltip(DamageModel upgradeModel)
    {
        Impact.OnGUIForTooltip("Impact Damage", upgradeModel.Impact);
        Piercing.OnGUIForTooltip("Piercing Damage", upgradeModel.Piercing);
        Uncategorized.OnGUIForTooltip("Damage", upgradeModel.Uncategorized);
        Stun.OnGUIForTooltip("Stun", upgradeModel.Stun);
        Temperature.OnGUIForTooltip(ReverseTemperature ? "Cold" : "Heat", upgradeModel.Temperature);

    }

}
