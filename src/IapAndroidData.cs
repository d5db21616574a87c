/*
 * Loads the in-app purchase table once in Awake and keeps it in three shapes: an array in file
 * order, a dictionary keyed by each item's label string, and a dictionary that groups items by
 * page type. Each JSON row becomes an IpaAndroidItem through DeserializeData, and Awake then files
 * it into both dictionaries. Callers look up a single item through getIpaAndroidItem with an
 * IapAndroidLabel, whose member name must match a row's label, or read a whole page's list from
 * ipaInfos. Until Awake has run, the label dictionary is empty and ipaInfos is null.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartLocalization;

public class IapAndroidData : MonoBehaviour
{
    //礼包用途类型
    public enum pageTypeEnum
    {
        /// <summary>
        /// These numbers match the byte pageType read from the data, but Awake compares against the
        /// literals 1 to 5 directly, so renumbering a member here also requires changing those
        /// comparisons.
        /// </summary>
        giftPackagePage = 1,//礼包页面
        coinPage = 2,//金币页面
        chaozhiPage = 3,//超值页面
        wangzhePage = 4,//王者页面
        zhizunPage = 5,//至尊页面
        elsePage = 0,//其它
    }

    /// <summary>
    /// Holds every parsed item in the order its row appears in the data file.
    /// </summary>
    IpaAndroidItem[] ipaAndroidItems;
    /// <summary>
    /// Awake fills this with exactly six keys, one per pageTypeEnum member, each mapped to a list
    /// that may be empty.
    /// </summary>
    public Dictionary<IapAndroidData.pageTypeEnum, List<IpaAndroidItem>> ipaInfos;
    /// <summary>
    /// Keyed by the label string; a second row with the same label makes Dictionary.Add throw
    /// during Awake, which stops the load.
    /// </summary>
    public Dictionary<string, IpaAndroidItem> ipaAndroidItemDic = new Dictionary<string, IpaAndroidItem>();

    private void Awake()
    {
        JSONObject json = LoadManager.GetGamedata(DataType.IapAndroid);
        List<JSONObject> arry = json.GetListValue();
        ipaAndroidItems = new IpaAndroidItem[arry.Count];

        // Capacity 6 covers the six page types added at the end of Awake.
        ipaInfos = new Dictionary<pageTypeEnum, List<IpaAndroidItem>>(6);
        List<IpaAndroidItem> giftInfo = new List<IpaAndroidItem>(1);
        List<IpaAndroidItem> coinInfo = new List<IpaAndroidItem>(1);
        List<IpaAndroidItem> chaozhiInfo = new List<IpaAndroidItem>(1);
        List<IpaAndroidItem> wangzheInfo = new List<IpaAndroidItem>(1);
        List<IpaAndroidItem> zhizunInfo = new List<IpaAndroidItem>(1);
        List<IpaAndroidItem> elseInfo = new List<IpaAndroidItem>(1);

        for (int i = 0; i < arry.Count; ++i)
        {
            ipaAndroidItems[i] = new IpaAndroidItem();
            ipaAndroidItems[i].DeserializeData(arry[i]);

            ipaAndroidItemDic.Add(ipaAndroidItems[i].label, ipaAndroidItems[i]);

            // Any pageType outside 1 to 5 falls to the else branch. A row with no pageType key
            // keeps the default 0 and lands in elsePage, and so does a value such as 9.
            if (ipaAndroidItems[i].pageType == 1)
            {
                giftInfo.Add(ipaAndroidItems[i]);
            }
            else if (ipaAndroidItems[i].pageType == 2)
            {
                coinInfo.Add(ipaAndroidItems[i]);
            }
            else if (ipaAndroidItems[i].pageType == 3) 
            {
                chaozhiInfo.Add(ipaAndroidItems[i]);
            }
            else if (ipaAndroidItems[i].pageType == 4) 
            {
                wangzheInfo.Add(ipaAndroidItems[i]);
            }
            else if (ipaAndroidItems[i].pageType == 5)
            {
                zhizunInfo.Add(ipaAndroidItems[i]);
            }
            else
            {
                elseInfo.Add(ipaAndroidItems[i]);
            }
        }
        // All six lists are added even when they are empty, so ipaInfos[page] never throws
        // KeyNotFoundException for any pageTypeEnum member.
        ipaInfos.Add(pageTypeEnum.giftPackagePage, giftInfo);
        ipaInfos.Add(pageTypeEnum.coinPage, coinInfo);
        ipaInfos.Add(pageTypeEnum.chaozhiPage, chaozhiInfo);
        ipaInfos.Add(pageTypeEnum.wangzhePage, wangzheInfo);
        ipaInfos.Add(pageTypeEnum.zhizunPage, zhizunInfo);
        ipaInfos.Add(pageTypeEnum.elsePage,elseInfo);
    }

    /// <summary>
    /// 根据标识获取礼包，没有则为null
    /// </summary>
    /// <param name="label"></param>
    /// <returns></returns>
    public IpaAndroidItem getIpaAndroidItem(IapAndroidLabel label)
    {
        // The enum member name is the key, so IapAndroidLabel.coin_2000 looks up the row whose
        // label is exactly coin_2000, and the default comparer is case-sensitive.
        if (ipaAndroidItemDic.ContainsKey(label.ToString()))
        {
            return ipaAndroidItemDic[label.ToString()];
        }
        return null;
    }

    /// <summary>
    /// Member names serve as data labels through ToString in getIpaAndroidItem, so renaming a
    /// member breaks its lookup unless the data's label changes too.
    /// </summary>
    public enum IapAndroidLabel
    {
        /// <summary>
        ///  新手礼包
        /// </summary>
        xinshouGift,
        /// <summary>
        /// 超值礼包
        /// </summary>
        chaozhiGift,
        /// <summary>
        /// 感恩礼包
        /// </summary>
        ganenGift,
        /// <summary>
        /// 至尊礼包
        /// </summary>
        zhizunGift,
        /// <summary>
        /// 豪华礼包
        /// </summary>
        haohuaGift,
        /// <summary>
        /// 王者礼包
        /// </summary>
        wangzheGift,
        /// <summary>
        /// 每日礼包
        /// </summary>
        meiriGift,
        /// <summary>
        /// 金币礼包1
        /// </summary>
        coin_2000,
        /// <summary>
        /// 金币礼包2
        /// </summary>
        coin_6000,
        /// <summary>
        /// 金币礼包3
        /// </summary>
        coin_15000,
        /// <summary>
        /// 金币礼包4
        /// </summary>
        coin_30000,
        /// <summary>
        /// 金币礼包5
        /// </summary>
        coin_60000,

        /// <summary>
        /// 限时复活
        /// </summary>
        fuhuo,

        /// <summary>
        /// 首次开门翻倍
        /// </summary>
        shoucikaimenfanbei,

        /// <summary>
        /// 永久开门翻倍
        /// </summary>
        yongjiukaimenfanbei,

        /// <summary>
        /// 临时任务翻倍
        /// </summary>
        linshirenwufanbei,

        /// <summary>
        /// 永久任务翻倍
        /// </summary>
        yongjiurenwufabei,

        /// <summary>
        /// 任务无限
        /// </summary>
        renwuwuxian,

        /// <summary>
        /// 尊贵特权
        /// </summary>
        zunguitequan,

        /// <summary>
        /// 风舞九天
        /// </summary>
        fengwujiutian,
    }

    [System.Serializable]
    public class IpaAndroidItem
    {
        //ipa的标识
        public string label;

        //ipa的名字 
        public string name;

        //ipa的描述
        public string description;

        //ipa的价格
        public float price;

        //获得的金币数
        public int coin;

        //礼包中人物的数组
        public int[] characterArry;

        //礼包中火车数组
        public int[] trainArry;

        //类型
        public byte type;

        //礼包用途类型 （1：礼包页面 2：金币界面）
        public byte pageType;

        public byte repeat;

        //第三方支付代码
        public string payCode;

        /// <summary>
        /// Fills the fields from one JSON row. label, name and description default to an empty
        /// string. The optional keys below leave their fields at default values when absent: coin
        /// stays 0, the two arrays and payCode stay null, and type, pageType and repeat stay 0.
        /// </summary>
        public void DeserializeData(JSONObject json)
        {
            label = json.GetString("label", string.Empty);
            name = json.GetString("name", string.Empty);
            description = json.GetString("description", string.Empty);
            
            // price is required: a missing key yields an empty string, which float.Parse rejects
            // with a FormatException. The text is parsed with the current culture's number format.
            price = float.Parse(json.GetString("price", string.Empty));


            if (json.HasKey("coin"))
            {
                coin = int.Parse(json.GetString("coin", string.Empty));
            }
            if (json.HasKey("character"))
            {
                characterArry = json.GetValue("character").GetListInt().ToArray();
            }
            if (json.HasKey("train"))
            {
                trainArry = json.GetValue("train").GetListInt().ToArray();
            }

            if (json.HasKey("pageType"))
            {
                // byte.Parse accepts only 0 to 255, so a value such as 300 throws
                // OverflowException.
                pageType = byte.Parse(json.GetString("pageType", string.Empty));
            }
            if (json.HasKey("type"))
            {
                type = byte.Parse(json.GetString("type", string.Empty));
            }
            if (json.HasKey("repeat"))
            {
                repeat = byte.Parse(json.GetString("repeat", string.Empty));
            }
            if (json.HasKey("payCode"))
            {
                payCode = json.GetString("payCode", string.Empty);
            }
        }
    }
}
