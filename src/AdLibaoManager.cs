/*
 * Builds a randomized ad reward package from one of three reward slots configured on
 * AdsManager.Instance. The public GetLibao maps an index string to a slot's type, base value and
 * spread. The private overload turns these into an AdLibao with its currency type, display name
 * and a value jittered around the base.
 */
using Dratavex.Ads;
using UnityEngine;

public class AdLibaoManager
{
    public static AdLibao GetLibao(string libaoindex)
    {
        AdLibao libao = new AdLibao();
        // Only "1" and "2" are matched; any other string, including null, falls through to slot 3.
        if (libaoindex == "1")
        {
            libao = GetLibao(AdsManager.Instance.lbjl_type_1, AdsManager.Instance.lbjl_value_1, AdsManager.Instance.lbjl_probability_1);
        }
        else if (libaoindex == "2")
        {
            libao = GetLibao(AdsManager.Instance.lbjl_type_2, AdsManager.Instance.lbjl_value_2, AdsManager.Instance.lbjl_probability_2);
        }
        else
        {
            libao = GetLibao(AdsManager.Instance.lbjl_type_3, AdsManager.Instance.lbjl_value_3, AdsManager.Instance.lbjl_probability_3);
        }

        return libao;
    }

    /// <summary>
    /// 获取广告礼包
    /// </summary>
    /// <returns></returns>
    private static AdLibao GetLibao(string lbjl_type, int lbjl_value, int lbjl_probability)
    {
        AdLibao libao = new AdLibao();
        // Enum.Parse throws if the configured type string names no AdCurrencyType member.
        AdCurrencyType adCurrencyType = (AdCurrencyType)System.Enum.Parse(typeof(AdCurrencyType), lbjl_type);
        libao.type = adCurrencyType;
        libao.name = AdConfiguration.ChangeCurrency(adCurrencyType);

        //-随机范围[-lbjl_probability, lbjl_probability)
        int randomProbability = Random.Range(-lbjl_probability, lbjl_probability);
        double totalProbability = (randomProbability / 100f);
        // Example: value 100 and probability 20 give a roll in -20..19; a roll of -5 gives an
        // offset of -5 and a value of 95.
        int valueOffset = System.Convert.ToInt32(lbjl_value * totalProbability);
        libao.value = lbjl_value + valueOffset;

        return libao;
    }
}
