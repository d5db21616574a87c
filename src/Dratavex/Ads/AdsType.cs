/*
 * Names three ad kinds, numbered implicitly from 0 in declaration order.
 */
#region

using System;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

namespace Dratavex.Ads
{
    public enum AdsType
    {
        UnityAds,
        ChanceAds,
        AppLovinAds,
    }
}
