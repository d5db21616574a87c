/*
 * Lists the ad currency kinds with fixed values from 0 to 3.
 */
#region

using UnityEngine;

#endregion

namespace Dratavex.Ads
{
    public enum AdCurrencyType
    {
        Gold = 0,
        Crystal = 1,
        Diamond = 2,
        SoulStone = 3,
        /// <summary>
        /// Set to -1, apart from the non-negative currency values.
        /// </summary>
        Unkown = -1,
    }
}
