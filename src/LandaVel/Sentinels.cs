/*
 * Holds string keys for score statistics and a gather property name, as static members that other
 * code reads.
 */
using System.Xml.Serialization;

namespace LandaVel
{
    public class Sentinels
    {
        /// <summary>
        /// Scoring related properties.
        /// </summary>
        public static string StatCreepsKilled = "CreepsKilled";
        public static string StatCreepsKilledWithCommanderGun = "CreepsKilledWithCommanderGun";
        public static string StatBountyEarned = "BountyEarned";
        /// <summary>
        /// Unlike the fields around it, this is get-only, so callers cannot reassign the prefix.
        /// </summary>
        public static string StatScorePrefix { get { return "Score"; } }

        public static string GatherPropertyNeighbors = "_Neighbors_";
    }
}
